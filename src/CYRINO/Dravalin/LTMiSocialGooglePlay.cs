/*
 * Signs the player in through Google Play Games and turns that sign-in into a Google session in
 * LTUsersessionManager. Static state steers it: sFirst lets only the first instance activate the
 * platform and sign in. staleConnection marks a sign-in that a pause has made untrusted until the
 * next successful authentication. Two preference keys remember an explicit logout. Login needs an
 * earlier successful authentication, from the constructor or EnsureRead; it then maps the Google
 * user id to a zid through LTMiSocial.GetZids, takes a token from the platform and adds the
 * session. Achievements and pausing consult Connected, which reads the same session and flag.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.SocialPlatforms;

using GooglePlayGames;
using GooglePlayGames.BasicApi;
using GooglePlayGames.OurUtils;

using CYRINO.Dravalin.ZMiniJSON;

#pragma warning disable 618, 649
// Hide the following warnings (some of these relate to language features
// not available in old versions of Unity and were carried over from the
// GPGS plugin for unity;
//
// 618: 'symbol' is obsolete
// 649: Field is never assigned to, and will always have its default value null
#pragma warning disable 612, 618
#pragma warning disable 0162
#pragma warning disable 0219
#pragma warning disable 0414

namespace CYRINO.Dravalin
{
	public class LTMiSocialGooglePlay : LTMiSocial.IConnectChannel, LTMiSocial.IPauseChannel, LTMiSocial.IAchievementChannel
	{
		public delegate void GooglePlayAuthenticationHandler(bool authSuccess);
		public static event GooglePlayAuthenticationHandler OnGooglePlayAuthenticate;
		public static event Action OnGooglePlayAchievementsReset;
		/// <summary>
		/// Preference key that Logout sets to 1 and EnsureRead deletes. While it is 1, the
		/// constructor skips automatic sign-in and Login fails.
		/// </summary>
		private const string kDisableAutoLogin = "googlePlayDisableAutoLogin";
		private static Action<bool> authenticate;

		private static bool sFirst = true;
		/// <summary>
		/// Starts true, so nothing counts as connected until an authentication succeeds; Pause sets
		/// it back to true.
		/// </summary>
		private static bool staleConnection = true;
		
		public LTMiSocialGooglePlay()
		{
			if (Preferences.GetInt(kDisableAutoLogin, 0) != 1)
			{
				PlayGamesHelperObject.CreateObject();
				// On success the Google session, if there is one, is un-suspended and the
				// connection stops being stale.
				authenticate = result => {
					RaiseGooglePlayAuthenticateEvent(result);
					if (result)
					{
						var session = LTUsersessionManager.Singleton.GetSession(ZDKSNID.Google, true);
						if (session != null) session.Suspended = false;
						staleConnection = false;
					}
				};

		        // The flag is static, so activation and the automatic sign-in happen once per
		        // process even if the channel is built again.
		        if (sFirst)
				{
					sFirst = false;
					PlayGamesPlatform.DebugLogEnabled = true;
					PlayGamesPlatform.Activate ();
					Social.localUser.Authenticate(authenticate);
				}
			}

		}

		private IEnumerator CallLater(float seconds, Action callback)
		{
			yield return new WaitForSeconds(seconds);
			if(callback != null) { callback(); }
			yield break;
		}

		public static void RaiseGooglePlayAchievementsReset()
		{
			if (OnGooglePlayAchievementsReset != null)
			{
				OnGooglePlayAchievementsReset();
			}
		}

		public static void RaiseGooglePlayAuthenticateEvent(bool authSuccess)
		{
			if (OnGooglePlayAuthenticate != null)
			{
				OnGooglePlayAuthenticate(authSuccess);
			}
		}

		public static bool CouldConnect()
		{
			string storedUserId = Preferences.GetString("googlePlayLoggedOutId", string.Empty);
			// True only for an authenticated, non-stale local user whose id equals the one Logout
			// remembered.
			return (Social.localUser != null && Social.localUser.authenticated && !staleConnection && Social.localUser.id == storedUserId);
		}

		public void EnsureRead(string callbackId)
		{
			// An explicit read clears both logout markers, so automatic sign-in and Login work
			// again afterwards.
			Preferences.DeleteKey("googlePlayLoggedOutId");
			Preferences.DeleteKey(kDisableAutoLogin);
			Action<bool> completion = (result) => {
				RaiseGooglePlayAuthenticateEvent(result);
				if (!result)
				{
					DRAVALINComponent.Singleton.CallbackError(callbackId);
				}
				else
				{
					DRAVALINComponent.Singleton.CallbackComplete(callbackId);
					var session = LTUsersessionManager.Singleton.GetSession(ZDKSNID.Google, true);
					if (session != null) session.Suspended = false;
					staleConnection = false;
				}
			};
			authenticate = completion;
			Social.localUser.Authenticate(authenticate);
		}

		public void LoadAchievements(Action<SODictionary<float>> callback)
		{
			// Answers with an empty set at once when not connected, so the callback always runs.
			if (!Connected)
			{
				callback(new SODictionary<float>());
				return;
			}

			Social.LoadAchievements((remoteAchievements) =>
			{
				SODictionary<float> newAchievements = new SODictionary<float>();

				if (remoteAchievements.Length > 0)
				{
					foreach (IAchievement each in remoteAchievements)
					{
						// Each achievement maps its id to percentCompleted as a float; no remote
						// achievements gives an empty set.
						newAchievements[each.id] = (float)each.percentCompleted;
					}
				}

				callback(newAchievements);
			});
		}
			
		public void Login(string callbackId)
		{
			// Login does not authenticate by itself: it fails unless a fresh, non-stale
			// authentication has already succeeded.
			if (Social.localUser == null || staleConnection || !Social.localUser.authenticated)
			{
				DRAVALINComponent.Singleton.CallbackError(callbackId);
				return;
			}

			bool canConnect = false;
			canConnect = true;
			string storedUserId = Preferences.GetString("googlePlayLoggedOutId", string.Empty);

			string snuid = Social.localUser.id;

			if (canConnect && snuid == storedUserId)
			{
				// this is a connection recovery kind of thing
				// we lost connection before for that Google Play user
				// just update the session. If there is a difference in profile
				// between what we are currently connected with and the next connection
				// then we should deal with it
				// because we are blindly saying we logged in.
				// let's just try the old path if ensure read fails
			}

			// After an explicit logout, Login keeps failing until EnsureRead clears the flag.
			if (Preferences.GetInt(kDisableAutoLogin, 0) == 1)
			{
				DRAVALINComponent.Singleton.CallbackError(callbackId);
				return;
			}
				
			// A one-entry map for GetZids, keyed by the Google user id and marked as the player's
			// own entry.
			var ret = new Dictionary<string, Dictionary<string, string>>();
			ret[snuid] = new Dictionary<string, string>();
			ret[snuid]["me"] = "true";

			LTMiSocial.GetZids(ZDKSNID.Google, ret, () =>
			{
				string zid;
				ret[snuid].TryGetValue("zid", out zid);
				// A missing or non-numeric zid fails the login; "123" parses to 123 and the login
				// goes on.
				if (string.IsNullOrEmpty(zid))
				{
					DRAVALINComponent.Singleton.CallbackError(callbackId);
					return;
				}

				long z;
				if (!long.TryParse(zid, out z))
				{
					DRAVALINComponent.Singleton.CallbackError(callbackId);
					return;
				}
					
				GetToken((token) =>
				{
					// A null token from the platform fails the login before any session is added.
					if (token == null)
					{
						DRAVALINComponent.Singleton.CallbackError(callbackId);
						return;
					}

					// Expires stays null, so this session carries no expiry of its own.
					var session = new LTUsersession(ZDKSNID.Google, LTConstants.AppId)
					{
						Zid = z,
						UserId = snuid,
						SessionToken = token,
						Expires = null
					};
					LTUsersessionManager.Singleton.AddSession(session);

					if (!canConnect)
					{
						session.PlayerId = DapiClientV2.Singleton.CurrentSessionObject.PlayerId;
						session.New = false;
						session.Gated = false;
					}

					// The profile is fetched unless PictureURL already holds a Facebook graph
					// picture, so such a picture is never overwritten here. The login completes
					// without waiting for this fetch.
					if (string.IsNullOrEmpty(LTMiSocial.PictureURL) || !LTMiSocial.PictureURL.StartsWith("http://graph.facebook.com/"))
					{
						// if we need it
						var profilePicHttpCall = DRAVALINComponent.Singleton.gameObject.AddComponent<LTHttpCall>();
						const string url = @"http://127.0.0.1/";
						profilePicHttpCall.ZGCallEncodedPayload(url, "", "GET", (profilePicRequest) =>
						{
							// A response with an "error" object changes nothing. Otherwise
							// image.url and name.givenName joined with familyName replace the
							// shared picture and name, so givenName "A" and familyName "B" give "A
							// B".
							var picResults = Json.Deserialize(profilePicRequest.response.Text) as IDictionary;
							if (picResults != null)
							{
								var resultsError = picResults["error"] as IDictionary;
								if (resultsError != null)
								{
									var errMsg = resultsError["message"] as string;
								}
								else
								{
									string picUrl = string.Empty;
									string lastName = string.Empty;
									string firstName = string.Empty;
									string fullName = string.Empty;

									var image = picResults["image"] as IDictionary;
									if (image != null)
									{
										picUrl = image["url"] as string;
									}

									var name = picResults["name"] as IDictionary;
									if (name != null)
									{
										lastName = name["familyName"] as string;
										firstName = name["givenName"] as string;
										fullName = firstName + " " + lastName;
									}

									if (string.IsNullOrEmpty(LTMiSocial.PlayerName) || LTMiSocial.PlayerName != fullName)
									{
										LTMiSocial.PlayerName = fullName;
									}
									if (string.IsNullOrEmpty(LTMiSocial.PictureURL) || LTMiSocial.PictureURL != picUrl)
									{
										LTMiSocial.PictureURL = picUrl;
									}
								}
							}
							// The helper component is destroyed after every response, whatever its
							// content.
							GameObject.Destroy(profilePicHttpCall);
						}, false);
					}

					// good all done
					DRAVALINComponent.Singleton.CallbackComplete(callbackId);
				});
			}, () =>
			{
				//error
				DRAVALINComponent.Singleton.CallbackError(callbackId);
			});
		}

		private void GetToken(Action<string> callback)
		{
			// The token comes straight from the platform, synchronously.
			callback(PlayGamesPlatform.Instance.GetToken());
		}

		public void Logout(string callbackId)
		{
			var session = LTUsersessionManager.Singleton.GetSession(ZDKSNID.Google, true);
			// Remembers which Google user logged out and turns automatic sign-in off. This method
			// only completes the callback afterwards; it makes no Play Games sign-out call.
			if (session != null) Preferences.SetString("googlePlayLoggedOutId", session.UserId);
			Preferences.SetInt(kDisableAutoLogin, (1));

			DRAVALINComponent.Singleton.CallbackComplete(callbackId);
		}

		public void Pause(bool pause)
		{
			// Only pausing acts: resuming leaves the session suspended and the connection stale
			// until a new authentication succeeds.
			if (pause)
			{
				var session = LTUsersessionManager.Singleton.GetSession(ZDKSNID.Google, true);
				if (session != null) session.Suspended = true;
				staleConnection = true;
			}
		}

		public void ReportProgress(string id, float progress, bool showToaster)
		{
			// Progress is sent only when connected and never from the editor, and the result is
			// ignored.
			if (Connected && !Application.isEditor)
			{
				Social.ReportProgress(id, progress, success => {});
			}
		}

		public void ResetProgress(List<string> oldKeys, Action<bool> callback)
		{
			if (!Connected)
			{
				return;
			}
		}
			
		private IEnumerator WaitForRequest(HTTP.Request wwwRequest, Action<HTTP.Request> callback)
		{
			while (!wwwRequest.isDone)
			{
				yield return wwwRequest;
			}

			if (callback != null) callback(wwwRequest);
		}

		private static bool Connected
		{
			get
			{
				var session = LTUsersessionManager.Singleton.GetSession(ZDKSNID.Google, true);
				// Being connected needs a Google session that is not suspended and a connection
				// that is not stale.
				return (session != null && !session.Suspended && !staleConnection);
			}
		}
	}
}

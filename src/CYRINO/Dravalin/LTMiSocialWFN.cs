/*
 * Signs the player in with an email and password account through DAPI and adds the resulting
 * session to LTUsersessionManager. Each DAPI account call switches the client to its public
 * context and restores the saved user context first thing in the response callback. A call is
 * therefore refused when there is no current session to restore. A successful account login is
 * confirmed by CheckSession, which also fills the shared player name and picture, before the
 * session is added and the email saved.
 */
using System;
using System.Collections.Generic;

namespace CYRINO.Dravalin
{
#pragma warning disable 618
	public class LTMiSocialWFN : LTMiSocial.IConnectChannel
	{
		public delegate void SurfaceDialogDelegate (string callbackId);
		/// <summary>
		/// Set by the game to show its own login UI; it receives the caller's callback id, which
		/// CancelLogin can fail.
		/// </summary>
		public static SurfaceDialogDelegate SurfaceDialog;

		public static void CancelLogin(string callbackId)
		{
			DRAVALINComponent.Singleton.CallbackError(callbackId);
		}

		public static void CheckSession(string zid, string callbackId)
		{
			var zids = new List<string>() { zid };
			var argsDict = new Dictionary<string, object>();
			argsDict.Add("zids", zids);
			DapiClientV2.Singleton.CallImmediate("Profile.get", argsDict, response =>
			{
				if (response.Error)
				{
					DRAVALINComponent.Singleton.CallbackError(callbackId);
				}
				else
				{
					// The profile may come keyed by zid; when it is, the inner entry is used,
					// otherwise the data itself.
					var plr = (Dictionary<string, object>)response.Data;
					if (plr.ContainsKey(zid))
					{
						plr = (Dictionary<string, object>)plr[zid];
					}
					object firstName;
					if (plr.TryGetValue("firstName", out firstName))
					{
						// Name and picture are filled only when still empty, so a value already
						// set by another network wins; the name is HTML-decoded.
						if (string.IsNullOrEmpty(LTMiSocial.PlayerName))
						{
							LTMiSocial.PlayerName = LTMiSocial.DecodeHtmlChars(Convert.ToString(firstName));
						}
					}
					object image;
					if (plr.TryGetValue("image", out image))
					{
						if (string.IsNullOrEmpty(LTMiSocial.PictureURL))
						{
							LTMiSocial.PictureURL = Convert.ToString(image);
						}
					}
					// Completes even when the profile has neither field.
					DRAVALINComponent.Singleton.CallbackComplete(callbackId);
				}
			});
		}
		
		public static void CreateAccountAndLogin(string email, string password, string username, string callbackId)
		{
			// create the new account
			var backup = DapiClientV2.Singleton.CurrentSessionObject;
			// Without a current session there is no context to restore after the public call, so
			// it fails at once.
			if (backup == null)
			{
				DRAVALINComponent.Singleton.CallbackError(callbackId);
				return;
			}

			var dapi = DapiClientV2.Singleton;
			dapi.SetToPublic();

			var p = DapiClientV2.ParamsToHash("email", email, "password", password, "username", username, "gwfExists", true);
			// A null AppId is sent as an empty string.
			p.Add("appId", LTConstants.AppId != null ? LTConstants.AppId : string.Empty);
			dapi.CallImmediate("account.createAndLogin", p, response =>
			{
				// switch back to user profile
				dapi.SetToUserContext(backup);

				// The user context is already restored here, on success and error alike. On
				// success the same credentials go through Login, so a newly created account is
				// also signed in and its email saved.
				if (response.Error)
				{
					// error
					DRAVALINComponent.Singleton.CallbackError(callbackId);
				}
				else
				{
					// success - login
					Login(email, password, callbackId);
				}
			});
		}

		/// <summary>
		/// Wraps the stored login in a fresh callback id. Success completes the caller's id;
		/// failure passes that id to SurfaceDialog when one is set, otherwise it fails it.
		/// </summary>
		public void EnsureRead(string callbackId)
		{
			// try to login
			Login(DRAVALINComponent.RegisterCallback(() =>
			{
				DRAVALINComponent.Singleton.CallbackComplete(callbackId);
			}, () =>
			{
				if (SurfaceDialog != null)
				{
					SurfaceDialog(callbackId);
				}
				else
				{
					DRAVALINComponent.Singleton.CallbackError(callbackId);
				}
			}));
		}

		public void Login(string callbackId)
		{
			// Empty stored values make the static Login fail at once.
			string email = Preferences.GetString("wfnEmail", string.Empty);
			string password = Preferences.GetString("wfnPassword", string.Empty);
			LTMiSocialWFN.Login(email, password, callbackId);
		}

		public static void Login(string email, string password, string callbackId)
		{
			if (string.IsNullOrEmpty(email))
			{
				DRAVALINComponent.Singleton.CallbackError(callbackId);
				return;
			}

			if (string.IsNullOrEmpty(password))
			{
				DRAVALINComponent.Singleton.CallbackError(callbackId);
				return;
			}

			var p = DapiClientV2.ParamsToHash("appId", LTConstants.AppId, "password", password);
			p.Add("email", email);
			// Checked after the credentials, under the same context rule as account creation.
			var backup = DapiClientV2.Singleton.CurrentSessionObject;
			if (backup == null)
			{
				DRAVALINComponent.Singleton.CallbackError(callbackId);
				return;
			}

			var dapi = DapiClientV2.Singleton;
			dapi.SetToPublic();
			
			var method = "account.getOrMigrateAndLogin";
			
			dapi.CallImmediate(method, p, response =>
			{
				// switch back to user profile
				dapi.SetToUserContext(backup);

				if (response.Error)
				{
					// error
					DRAVALINComponent.Singleton.CallbackError(callbackId);
				}
				else
				{
					var r = (Dictionary<string, object>)response.Data;
					if (r == null)
					{
						DRAVALINComponent.Singleton.CallbackError(callbackId);
						return;
					}

					// The zid must parse as a long, so "987" gives 987 and anything else fails the
					// login.
					string zid = Convert.ToString(r["zid"]);
					long z;
					if (!long.TryParse(zid, out z))
					{
						// zid is invalid
						DRAVALINComponent.Singleton.CallbackError(callbackId);
						return;
					}

					// Need to check authentication and get profile
					CheckSession(zid, DRAVALINComponent.RegisterCallback(() =>
					{
						// success
						var session = new LTUsersession(ZDKSNID.LTWithFriends, LTConstants.AppId)
						{
							Zid = z,
							UserId = "Unknown",
							SessionToken = Convert.ToString(r["token"]),
							Expires = Convert.ToString(r["expires"])
						};
						// The session is added only after CheckSession succeeds, and its UserId is
						// the fixed text "Unknown".
						LTUsersessionManager.Singleton.AddSession(session);

						// Login success! Save the email; the password is not kept, and one kept by
						// an earlier version is removed.
						Preferences.SetString("wfnEmail", email);
						Preferences.DeleteKey("wfnPassword");
						Preferences.Save();

						DRAVALINComponent.Singleton.CallbackComplete(callbackId);
					}, () =>
					{
						DRAVALINComponent.Singleton.CallbackError(callbackId);
					}));
				}
			});
		}

		public void Logout(string callbackId)
		{
			// Logout only forgets the stored credentials; the session stays in
			// LTUsersessionManager, which LTMiSocial.Logout suspends when asked to invalidate
			// tokens.
			Preferences.DeleteKey("wfnEmail");
			Preferences.DeleteKey("wfnPassword");
			Preferences.Save();
			DRAVALINComponent.Singleton.CallbackComplete(callbackId);
		}
	}
}

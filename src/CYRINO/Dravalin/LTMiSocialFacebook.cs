/*
 * Connects the game to Facebook through a native Android bridge class and through Graph API HTTP
 * calls. Login asks the bridge to connect, stores the returned token and expiry in Preferences,
 * and then ReceivedFacebookToken reads them back, queries /me, maps the Facebook id to a zid with
 * LTMiSocial.GetZids, registers an LTUsersession and fills profile fields on LTMiSocial. Friends,
 * requests, stories and permission checks later use that session or the stored token to make Graph
 * requests. Each request goes through an LTHttpCall component added to the DRAVALINComponent game
 * object and destroyed in its completion handler. Results come back either as callback ids
 * resolved through DRAVALINComponent's CallbackComplete and CallbackError, or through delegates
 * the caller passes in.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Collections;
using HTTP;
using CYRINO.DRAVALIN.DataTypes;
using System.Diagnostics;
using CYRINO.Dravalin;
using UnityEngine;

namespace CYRINO.Dravalin
{
	/// <summary>
	/// The token cache, the app id and both events are static, so all instances share them. Each
	/// instance keeps only its own failed-login flag.
	/// </summary>
	public class LTMiSocialFacebook : LTMiSocial.IConnectChannel, LTMiSocial.IFriendChannel, LTMiSocial.IRequestChannel, LTMiSocial.IPostChannel, LTMiSocial.IStoryChannel
	{
		/*--------------*\
		 * Event/Delegates
		\*--------------*/
		#region EventDelegates
		public delegate void FacebookLoginErrorHandler(int errorCode);
		/// <summary>
		/// errorCode is the HTTP status of the failing friends page, or -1 when no response
		/// arrived. message is the response body or a fixed fallback text.
		/// </summary>
		public delegate void FacebookFriendsErrorHandler(int errorCode, string message);

		public static event FacebookLoginErrorHandler FacebookLoginError;
		public static event FacebookFriendsErrorHandler FacebookFriendsError;
		#endregion

		/// <summary>
		/// The null check means an error with no subscribers is dropped instead of throwing
		/// NullReferenceException.
		/// </summary>
		protected static void RaiseFacebookLoginError(int errorCode)
		{
			if (FacebookLoginError != null)
			{
				FacebookLoginError(errorCode);
			}
		}

		protected static void RaiseFacebookFriendsError(int errorCode, string message)
		{
			if (FacebookFriendsError != null)
			{
				FacebookFriendsError(errorCode, message);
			}
		}

		/// <summary>
		/// When true, the first successful EnsureRead also asks once for publish permission, and
		/// the "postGate" preference records that this was done.
		/// </summary>
		public static bool AskForPublish = false;

		/// <summary>
		/// Set by any failed Login so that the "attempted(false)" notification fires only on the
		/// first failure. Nothing in this class sets it back to false.
		/// </summary>
		private bool _attemptedAndFailed = false;
		/// <summary>
		/// Clears the shared static oldToken, so after a new instance is made the next login
		/// refetches the profile even if the token has not changed.
		/// </summary>
		public LTMiSocialFacebook ()
		{
			oldToken = string.Empty;
		}

		#region privates
		/// <summary>
		/// Sent unchanged to the native bridge on every connect and permission call. The bridge
		/// decides what it means.
		/// </summary>
		private static string defaultLoginBehavior { get { return "FBSessionLoginBehaviorUseSystemAccountIfPresent"; } }
		private static string oldToken = string.Empty;
		private static string facebookAppId = LTConstants.FacebookAppId;
		/// <summary>
		/// Falls back to the compile-time constant if SetAppId has not stored a value or has stored
		/// null.
		/// </summary>
		private static string FacebookAppId { get { return facebookAppId ?? LTConstants.FacebookAppId; } }

		/// <summary>
		/// Takes no token argument and reads the values Login has just saved in Preferences. It
		/// fails the callback if either the token or the expiry is empty.
		/// </summary>
		private static void ReceivedFacebookToken(string callbackId)
		{
			string token = Preferences.GetString("facebookToken", string.Empty);
			string expires = Preferences.GetString("facebookExpires", string.Empty);

			if (string.IsNullOrEmpty(token)) {
				DRAVALINComponent.Singleton.CallbackError(callbackId);
				return;
			}
			
			if (string.IsNullOrEmpty(expires)) {
				DRAVALINComponent.Singleton.CallbackError(callbackId);
				return;
			}

			// oldToken is assigned only at the very end of the success path. A matching token
			// therefore means the session and profile are already loaded, while a failed attempt
			// leaves oldToken unchanged so the next call tries the network again.
			if (oldToken == token) {
				DRAVALINComponent.Singleton.CallbackComplete(callbackId);
				return;
			}

			string url = "https://graph.facebook.com/me?fields=id,name,gender,age_range,location&access_token=" + token;
			string method = "GET";
			LTHttpCall w = DRAVALINComponent.Singleton.gameObject.AddComponent<LTHttpCall>();
			w.ZGCallExternalEncodedPayload(url, string.Empty, method, r =>
			{
				// The component is destroyed before any check, so every exit path from the
				// handler, including failures, removes it.
				GameObject.Destroy(w);
				// Any status of 400 or above counts as failure, for example a token that Graph
				// rejects.
				if ((r == null) || (r.response == null) || (r.response.status >= 400)) {
					DRAVALINComponent.Singleton.CallbackError(callbackId);
					return;
				}
				Dictionary<string, object> dict = CYRINO.Dravalin.ZMiniJSON.Json.Deserialize(r.response.Text) as Dictionary<string, object>;
				if ((dict == null) || (!dict.ContainsKey("id"))) {
					DRAVALINComponent.Singleton.CallbackError(callbackId);
					return;
				}
				string snuid = dict["id"] as string;
				if (snuid == null) {
					DRAVALINComponent.Singleton.CallbackError(callbackId);
					return;
				}
				// Maps the Facebook id to an empty attribute map. The success callback later reads
				// "zid" from ret[snuid], so GetZids is expected to write it there.
				Dictionary<string, Dictionary<string, string>> ret = new Dictionary<string, Dictionary<string, string>>();
				ret[snuid] = new Dictionary<string, string>();
				LTMiSocial.GetZids(ZDKSNID.Facebook, ret, 
					() 	=> {
							string zidstr = ret[snuid]["zid"];
							long zid;
							// The zid must parse as a long. For example, "12345" becomes 12345,
							// and any non-numeric text fails the login callback.
							if (!long.TryParse(zidstr, out zid))
							{
								DRAVALINComponent.Singleton.CallbackError(callbackId);
								return;
							}
							LTUsersession session = new LTUsersession(ZDKSNID.Facebook, LTConstants.AppId) { 
								Zid = zid,
								UserId = snuid,
								SessionToken = token,
								Expires = expires
							};
							// The session is registered and listeners are told the login succeeded
							// before the name, gender, city and age fields below are set.
							LTUsersessionManager.Singleton.AddSession(session);
							SVEngineNotifications.RaiseFacebookLoginAttempted(true);

							if (dict.ContainsKey("name"))
							{
								string name = dict["name"] as string;
								if (!string.IsNullOrEmpty(name))
								{
									LTMiSocial.PlayerName = LTMiSocial.DecodeHtmlChars(name);
								}
							}

							if (dict.ContainsKey("gender"))
							{
								string gender = dict["gender"] as string;
								if (!string.IsNullOrEmpty(gender))
								{
									LTMiSocial.Gender = LTMiSocial.DecodeHtmlChars(gender);
								}
							}


							if (dict.ContainsKey("location"))
							{
								var location = dict["location"] as Dictionary<string, object>;
								if (location.ContainsKey("name"))
								{
									// Only the part before the first comma is kept. For example,
									// "Austin, Texas" gives the city "Austin".
									string fullLocation = LTMiSocial.DecodeHtmlChars(location["name"] as string);
									var locations = fullLocation.Split(',');
									LTMiSocial.City = locations.Length > 0 ? locations[0] : string.Empty;
								}
							}

							//ageRange 
							if (dict.ContainsKey("age_range"))
							{
								var ageRange = dict["age_range"] as Dictionary<string, object>;
								if (ageRange.ContainsKey("min"))
								{
									// Convert.ToInt32 accepts whatever numeric type the JSON
									// parser produced. For example, a boxed long 18 becomes 18.
									LTMiSocial.MinAge = Convert.ToInt32(ageRange["min"]);
								}
								if (ageRange.ContainsKey("max"))
								{
									LTMiSocial.MaxAge = Convert.ToInt32(ageRange["max"]);
								}
							}

							LTMiSocial.PictureURL = "http://127.0.0.1/";
							TrackEventActivatedApp();

							//cache result
							oldToken = token;
							DRAVALINComponent.Singleton.CallbackComplete(callbackId);
						},
					() => {
							// If the zid lookup fails, the login fails and oldToken stays
							// unchanged, so the next call repeats the whole lookup.
							DRAVALINComponent.Singleton.CallbackError(callbackId);
						});
			});
		}

		/*------------*/
		#region Extern
		private static void _AddPermissions(string perms, string loginbehavior, string callbackKey)
		{
			// Each bridge call creates a new AndroidJavaClass and calls a static Java method by
			// name. The callbackKey strings come from LTCallbackHelper and identify the BFCallback
			// that was registered for the reply.
			new AndroidJavaClass("com.lv.supermaket.facebook.FacebookBridge").CallStatic("_AddPermissions", perms, loginbehavior, callbackKey);
		}
		private static void _ConnectToFacebook(bool allowLoginUI, string loginbehavior, string callbackKey)
		{
			new AndroidJavaClass("com.lv.supermaket.facebook.FacebookBridge").CallStatic("_ConnectToFacebook", allowLoginUI, loginbehavior, callbackKey);
		}
		private static void _DisconnectFromFacebook(string callbackKey)
		{
			new AndroidJavaClass("com.lv.supermaket.facebook.FacebookBridge").CallStatic("_DisconnectFromFacebook", callbackKey);
		}
		private static void _FacebookCheckSession(string callbackKey)
		{
			new AndroidJavaClass("com.lv.supermaket.facebook.FacebookBridge").CallStatic("_FacebookCheckSession", callbackKey);
		}
		private static void _InviteFriends(string to, string title, string body, string callbackKey)
		{
			// An invite is a plain request whose data payload is null.
			_SendRequestToFacebookFriends(to, title, body, null, callbackKey);
		}
		private static void _SendRequestToFacebookFriends(string to, string title, string body, string data, string callbackKey)
		{
			new AndroidJavaClass("com.lv.supermaket.facebook.FacebookBridge").CallStatic("_SendRequestToFacebookFriends", to, title, body, data, callbackKey);
		}

		private static void _SetAppId(string appId)
		{
			new AndroidJavaClass("com.lv.supermaket.facebook.FacebookBridge").CallStatic("_SetAppId", appId);
		}

		private static void _SilentConnect(string loginbehavior, string callbackKey)
		{
			new AndroidJavaClass("com.lv.supermaket.facebook.FacebookBridge").CallStatic("_SilentConnect", loginbehavior, callbackKey);
		}

		private static void _TestConnect(string callbackKey, int iTestUser, string sFBAppSecret)
		{
			// Reached only through the private Login overload with bTest true. It passes a test
			// user index and the app secret to the bridge.
			new AndroidJavaClass("com.lv.supermaket.facebook.FacebookBridge").CallStatic("_TestConnect", callbackKey, iTestUser, sFBAppSecret);
		}

		private static void _TrackEventActivatedApp()
		{
			new AndroidJavaClass("com.lv.supermaket.facebook.FacebookBridge").CallStatic("_TrackEventActivatedApp");
		}

		private static void _TrackEventCompletedTutorial(string tutorialId)
		{
			new AndroidJavaClass("com.lv.supermaket.facebook.FacebookBridge").CallStatic("_TrackEventCompletedTutorial", tutorialId);
		}

		private static void _TrackEventPurchased(string contentId, string contentType, int count, string currency, double price)
		{
			new AndroidJavaClass("com.lv.supermaket.facebook.FacebookBridge").CallStatic("_TrackEventPurchased", contentId, contentType, count, currency, price);
		}
		#endregion
		/*------------*/


		#endregion

		#region public

		public void Login(string callbackId)
		{
			// The public entry point always takes the non-test path.
			Login(callbackId, false, 0, string.Empty);
		}

		private void Login(string callbackId, bool bTest, int iTestUser, string sFBAppSecret)
		{
			// The three failure branches do the same thing: fail callbackId, notify listeners only
			// if no earlier failure has happened, and set the failure flag.
			BFCallback callback = (data, errorMessage) =>
			{
				if (data == null)
				{
					DRAVALINComponent.Singleton.CallbackError(callbackId);
					if (!_attemptedAndFailed)
					{
						SVEngineNotifications.RaiseFacebookLoginAttempted(false);
					}
					_attemptedAndFailed = true;
					return;
				}
				
				string token = data.GetOrDefault<string, string>("authToken", string.Empty);
				if (string.IsNullOrEmpty(token))
				{
					DRAVALINComponent.Singleton.CallbackError(callbackId);
					if (!_attemptedAndFailed)
					{
						SVEngineNotifications.RaiseFacebookLoginAttempted(false);
					}
					_attemptedAndFailed = true;
					return;
				}
				string expires = data.GetOrDefault<string, string>("authTokenExpiry", string.Empty);
				if (string.IsNullOrEmpty(expires))
				{
					DRAVALINComponent.Singleton.CallbackError(callbackId);
					if (!_attemptedAndFailed)
					{
						SVEngineNotifications.RaiseFacebookLoginAttempted(false);
					}
					_attemptedAndFailed = true;
					return;
				}
				// The values are saved before ReceivedFacebookToken runs because that method reads
				// them back from Preferences.
				Preferences.SetString("facebookToken", token);
				Preferences.SetString("facebookExpires", expires);
				Preferences.Save();

				ReceivedFacebookToken(callbackId);
			};

			if (bTest)
			{
				_TestConnect(LTCallbackHelper.AddCallbackObjectToCallbackDictionary(callback), iTestUser, sFBAppSecret);
				return;
			}

			// Unlike EnsureRead, which calls _ConnectToFacebook with allowLoginUI true, Login uses
			// the silent connect path.
			_SilentConnect(defaultLoginBehavior, LTCallbackHelper.AddCallbackObjectToCallbackDictionary(callback));
			return;
		}

		public void Logout(string callbackId)
		{
			// Clearing oldToken makes a later login with the same token reload the profile. The
			// registered LTUsersession is not touched here.
			oldToken = string.Empty;
			LTMiSocial.PlayerName = null;
			LTMiSocial.PictureURL = null;
			_DisconnectFromFacebook(MapCallbackId(callbackId, "Logout"));
			return;
		}

		public void EnsureRead(string callbackId)
		{
			BFCallback callback = (data, errorMessage) =>
			{
				if (data == null)
				{
					// The error code raised is whatever the "facebookError" preference holds, or 0
					// when it is unset.
					RaiseFacebookLoginError(Preferences.GetInt("facebookError", 0));
					DRAVALINComponent.Singleton.CallbackError(callbackId);
					return;
				}
				// "postGate" is written before EnsurePost runs, so the publish request is made at
				// most once for the stored preferences, whether or not it succeeds.
				if (AskForPublish && !Preferences.HasKey("postGate"))
				{
					Preferences.SetString("postGate", "true");
					Preferences.Save();
					Action ignore = () => { };
					// The permission result goes to no-op handlers, and EnsureRead completes right
					// away without waiting for it.
					EnsurePost(DRAVALINComponent.RegisterCallback(ignore, ignore));
				}
				DRAVALINComponent.Singleton.CallbackComplete(callbackId);
			};

			_ConnectToFacebook(true, defaultLoginBehavior, LTCallbackHelper.AddCallbackObjectToCallbackDictionary(callback));
		}

		public void EnsurePost(string callbackId)
		{
			string perms = "publish_actions";
			_AddPermissions(perms, defaultLoginBehavior, MapCallbackId(callbackId, "EnsurePost"));
		}

		/// <summary>
		/// Wraps a DRAVALIN callback id in a bridge callback key. data and errorMessage are checked
		/// separately: non-null data completes the id, and a non-null errorMessage fails it.
		/// </summary>
		private string MapCallbackId(string callbackId, string text)
		{
			BFCallback callback = (data, errorMessage) =>
			{
				if (data != null)
				{
					DRAVALINComponent.Singleton.CallbackComplete(callbackId);
				}
				if (errorMessage != null)
				{
					DRAVALINComponent.Singleton.CallbackError(callbackId);
				}
			};
			return LTCallbackHelper.AddCallbackObjectToCallbackDictionary(callback);
		}

		/// <summary>
		/// If the app id differs from the stored one, or from the current id when none is stored,
		/// the Facebook user is logged out first. internalCallback is passed as both the success
		/// and failure handler, so the new id is stored, sent to the bridge and reported through
		/// callback either way.
		/// </summary>
		public static void SetAppId(string appId, Action callback)
		{
			Action internalCallback = ()=>
			{
				Preferences.SetString("facebookAppId", appId);
				Preferences.Save();
				facebookAppId = appId;
				_SetAppId(appId);
				callback();
			};


			string existingAppIdInPlist = Preferences.GetString("facebookAppId", string.Empty);
			if (string.IsNullOrEmpty(existingAppIdInPlist))
			{
				existingAppIdInPlist = FacebookAppId;//the default value at compile time
			}
			if (existingAppIdInPlist != appId)
			{
				//if the appId changes, we want all existing tokens to be invalidated
				LTMiSocial.Logout(ZDKSNID.Facebook,
					 internalCallback,
					 internalCallback,
					 true);

			}
			else
			{
				internalCallback();
			}
		}

		public void Friends(LTMiSocial.CacheFriendsCallback cacheFriends)
		{
			Dictionary<string, Dictionary<string, string>> ret = new Dictionary<string, Dictionary<string, string>>();
			// Starts at offset 0 with 5 retries. ret collects friends from every page.
			CallFriends(ret, 5, 0, cacheFriends);
		}

		public void DeleteRequest(string requestId)
		{
			LTUsersession session = LTUsersessionManager.Singleton.GetSession(ZDKSNID.Facebook, false);
			// Without a usable session the request is quietly skipped. The DELETE response is
			// ignored apart from removing the component.
			if ((session == null) || (session.Zid == 0) || (string.IsNullOrEmpty(session.SessionToken)))
			{
				return;
			}

			string url = "https://graph.facebook.com/" + requestId + "?access_token=" + session.SessionToken;
			
			LTHttpCall w = DRAVALINComponent.Singleton.gameObject.AddComponent<LTHttpCall>();
			w.ZGCallExternalEncodedPayload(url, string.Empty, "DELETE", delegate (HTTP.Request _r) 
			{
				GameObject.Destroy(w);
			});
		}

		public void GetRequests(Action<List<object>> callback)
		{
			LTUsersession session = LTUsersessionManager.Singleton.GetSession(ZDKSNID.Facebook, false);
			// A null list is the single failure signal for a missing session, a bad status or an
			// unexpected body.
			if ((session == null) || (session.Zid == 0) || (string.IsNullOrEmpty(session.SessionToken)))
			{
				callback(null);
				return;
			}
			string url = "https://graph.facebook.com/" + session.UserId + "/apprequests?access_token=" + session.SessionToken;
			LTHttpCall w = DRAVALINComponent.Singleton.gameObject.AddComponent<LTHttpCall>();
			w.ZGCallExternalEncodedPayload(url, string.Empty, "GET", r =>
			{
				GameObject.Destroy(w);
				if ((r.response == null) || (r.response.status >= 400))
				{
					callback(null);
					return;
				}
				var dictObj = CYRINO.Dravalin.ZMiniJSON.Json.Deserialize(r.response.Text) as IDictionary;
				if ((dictObj == null) || (dictObj["data"] == null))
				{
					callback(null);
					return;
				}
				// Returns the "data" value only if it is a List<object>, and null otherwise.
				var dataValue = dictObj["data"] as List<object>;
				callback(dataValue);
			});
			return;
		}

		public void Request(string[] snuids, string title, string body, Dictionary<string, string> mapOfArgs, Action<List<string>> reqCb, Action errCb)
		{
			// A title and a body are required. Without either, errCb runs and the bridge is never
			// called.
			if (string.IsNullOrEmpty(title) || string.IsNullOrEmpty(body))
			{
				errCb();
				return;
			}

			BFCallback callback = (data, errorMessage) =>
			{
				if ((data == null))
				{
					errCb();
					return;
				}
				// "fbids" holds comma-separated request ids. For example, "111,222" gives
				// ["111","222"], and an empty value reports success with an empty list.
				var requestIdsStr = data.GetOrDefault<string, string>("fbids", string.Empty);
				if (string.IsNullOrEmpty(requestIdsStr))
				{
					reqCb(new List<string>());
					return;
				}
				var rids = new List<string>();
				foreach (string item in requestIdsStr.Split(','))
				{
					rids.Add(item);
				}
				reqCb(rids);
			};
			// A null snuids array is passed as null. Otherwise the ids are joined, for example
			// {"a","b"} becomes "a,b".
			string sn = snuids == null ? null : string.Join(",", snuids);
			string strOfArgs = MarshalUtils.EncodeToJson(mapOfArgs);
			_SendRequestToFacebookFriends(sn, title, body, strOfArgs, LTCallbackHelper.AddCallbackObjectToCallbackDictionary(callback));
		}

		void CallFriends(Dictionary<string, Dictionary<string, string>> ret, int retry, int offset, LTMiSocial.CacheFriendsCallback cacheFriends)
		{
			// The page size comes from the runtime config key "FacebookBatchLimitFriends" and
			// defaults to 50.
			int batch = LTUtil.GetOrDefault<string, int>(SVZRuntime.Current, "FacebookBatchLimitFriends", 50);
			// This local variable hides the static oldToken and holds the token stored by Login.
			string oldToken = Preferences.GetString("facebookToken", string.Empty);
			string url = "https://graph.facebook.com/me/friends?limit=" + batch + "&offset=" + offset + "&fields=id,name,installed&access_token=" + oldToken;
			string method = "GET";

			// oldOffset lets a retry request the same page again, while offset moves on to the
			// next page. For example, with batch 50 and offset 100, this call asks for offset 100,
			// a retry asks for 100 again, and the next page starts at 150.
			int oldOffset = offset;
			offset += batch;

			LTHttpCall w = DRAVALINComponent.Singleton.gameObject.AddComponent<LTHttpCall>();
			w.ZGCallExternalEncodedPayload(url, string.Empty, method, delegate(HTTP.Request r)
			{
				GameObject.Destroy(w);
				// While retries remain, the same page is requested again after 5 seconds with one
				// fewer retry. Once retries run out, the error is raised and the friends gathered
				// so far are still passed to cacheFriends.
				Action fail = ()=>
				{
					if (retry > 0)
					{
						// The delay runs as a coroutine hosted on DRAVALINComponent's
						// MonoBehaviour.
						DRAVALINComponent.Singleton.StartCoroutine(CallLater(5.0f, () => CallFriends(ret, retry - 1, oldOffset, cacheFriends)));
						return;
					}
					if (r != null && r.response != null)
					{
						RaiseFacebookFriendsError(r.response.status, r.response.Text ?? "Error getting friends");
					}
					else
					{
						RaiseFacebookFriendsError(-1, "Bad response from facebook");
					}

					if (cacheFriends != null)
					{
						cacheFriends(ZDKSNID.Facebook, ret);
					}
				};



				if ((r == null) || (r.response == null) || (r.response.status >= 400))
				{
					fail();
					return;
				}

				Dictionary<string, object> aDict = CYRINO.Dravalin.ZMiniJSON.Json.Deserialize(r.response.Text) as Dictionary<string, object>;
				if ((aDict == null) || (!aDict.ContainsKey("data")))
				{
					fail();
					return;
				}
				List<object> aArray = aDict["data"] as List<object>;
				if (aArray == null)
				{
					fail();
					return;
				}

				foreach (object aEntry in aArray)
				{
					Dictionary<string, object> e = aEntry as Dictionary<string, object>;
					if ((e != null) && (e.ContainsKey("id")))
					{
						string id = e["id"].ToString();
						Dictionary<string, string> valueMap = new Dictionary<string, string>();
						// Entries are keyed by Facebook id, so a repeated id replaces the earlier
						// entry. snUid prefixes the id with "1:".
						ret[id] = valueMap;
						valueMap["pic"] = "http://127.0.0.1/";
						valueMap["snUid"] = string.Format("1:{0}", id);
						if (e.ContainsKey("name"))
						{
							valueMap["name"] = e["name"].ToString();
						}
						if (e.ContainsKey("installed"))
						{
							// Only the presence of the "installed" key is recorded, as an empty
							// string, so readers test whether the key exists.
							valueMap["installed"] = string.Empty;
						}
					}
				}

				//paging/keys/next
				if (aDict.ContainsKey("paging"))
				{
					Dictionary<string, object> aPage = aDict["paging"] as Dictionary<string, object>;
					if ((aPage != null) && (aPage.ContainsKey("next")))
					{
						// Each new page starts again with 5 retries. Recursion goes on while Graph
						// returns a paging "next" entry.
						CallFriends(ret, 5, offset, cacheFriends);
						return;
					}
				}

				if (cacheFriends != null)
				{
					cacheFriends(ZDKSNID.Facebook, ret);
				}

			});
			return;
		}



		private void HasPublishPermission(Action<bool> callback)
		{
			// Being offline, or lacking a session, zid, token or user id, reports false without
			// making a network call.
			if (!SVNetStatus.IsOnline())
			{
				if (callback != null)
				{
					callback(false);
				}
				return;
			}

			LTUsersession session = LTUsersessionManager.Singleton.GetSession(ZDKSNID.Facebook, false);
			if ((session == null) || (session.Zid == 0) || (string.IsNullOrEmpty(session.SessionToken)) || (string.IsNullOrEmpty(session.UserId)))
			{
				if (callback != null)
				{
					callback(false);
				}
				return;
			}

			string url = "https://graph.facebook.com/" + session.UserId + "/permissions";
			string method = "GET";
			string payload = string.Empty;
			url += ("?access_token=" + session.SessionToken);

			LTHttpCall w = DRAVALINComponent.Singleton.gameObject.AddComponent<LTHttpCall>();
			w.ZGCallExternalEncodedPayload(url, payload, method, r =>
			{
				bool havePermission = (r != null) && (r.response != null) && (r.response.status < 400);

				Dictionary<string, object> aResponse = null;
				if ((r != null) && (r.response != null) && (!string.IsNullOrEmpty(r.response.Text)))
				{
					try
					{
						aResponse = CYRINO.Dravalin.ZMiniJSON.Json.Deserialize(r.response.Text) as Dictionary<string, object>;
					}
					catch
					{
						havePermission = false;
					}
				}
				if ((aResponse != null) && (aResponse.ContainsKey("data")))
				{
					var aData = aResponse["data"] as List<object>;
					if ((aData != null) && (aData.Count > 0))
					{
						// Looks only at the first element of "data". For example,
						// {"data":[{"publish_actions":1}]} narrows aResponse to that inner map.
						aResponse = aData[0] as Dictionary<string, object>;
					}
				}
				// The &= means an HTTP failure or a parse exception stays false even if the key is
				// present.
				havePermission &= ((aResponse != null) && (aResponse.ContainsKey("publish_actions")));

				if (callback != null)
				{
					callback(havePermission);
				}

				GameObject.Destroy(w);
				return;
			});
			return;
		}

		/// <summary>
		/// Collects the method, the URI, the payload decoded as UTF-8, any exception, the response
		/// text, the raw bytes in hex when the text is empty, and every header value.
		/// </summary>
		public static void DiagnoseRequestResponse(string title, HTTP.Request request, bool success)
		{
			if (request != null)
			{
				StringBuilder sb = new StringBuilder();
				if (request.bytes != null)
                {
					sb.AppendFormat(title + " >>> {0} {1}  Payload: {2}\n", request.method, request.uri, Encoding.UTF8.GetString(request.bytes));
				}
				else
				{
					sb.AppendFormat(title + " >>> {0} {1}\n", request.method, request.uri);
				}

				if (request != null && request.exception != null)
				{
					sb.AppendFormat("request.exception = {0}\n", request.exception);
				}

				Response r = ((request == null) ? null : request.response);
				if (r == null)
				{
					sb.AppendLine("request.response == null");
				}
				else
				{
					sb.AppendFormat("response.Text = {0}\n", r.Text);
					if (string.IsNullOrEmpty(r.Text))
					{
						sb.AppendFormat("response.Bytes = [{0}]\n", BitConverter.ToString(r.Bytes).Replace('-', ' '));
					}
					foreach (string key in r.headers.Keys)
					{
						foreach (string value in r.headers.GetAll(key))
						{
							sb.AppendFormat("response.header: {0} = {1}\n", key, value);
						}
					}
				}
			}
		}

		/// <summary>
		/// Calls are removed at compile time unless DIAG is defined. The format string is passed
		/// through string.Format only when arguments are given, so braces in a plain message are
		/// not parsed.
		/// </summary>
		[Conditional("DIAG")]
		private static void Log(string format, params object[] args)
		{
			if (args.Length > 0)
			{
				format = string.Format(format, args);
			}
		}

		IEnumerator CallLater(float seconds, Action callback)
		{
			// Runs as a coroutine, so the callback fires on a later frame, after at least the
			// given number of seconds.
			yield return new WaitForSeconds(seconds);
			if (callback != null)
			{
				callback();
			}
		}

		public void PostStory(string actionPath, string objectType, string objectPath, Action<bool> callback = null, Dictionary<string, string> optionalArgs = null)
		{
			// The three paths and network access are checked before the session and the permission
			// request, and any failure reports false.
			if ((string.IsNullOrEmpty(actionPath)) || (string.IsNullOrEmpty(objectType)) || (string.IsNullOrEmpty(objectPath)) || !SVNetStatus.IsOnline())
			{
				if (callback != null)
				{
					callback(false);
				}
				return;
			}

			LTUsersession session = LTUsersessionManager.Singleton.GetSession(ZDKSNID.Facebook, false);
			if ((session == null) || (session.Zid == 0) || (string.IsNullOrEmpty(session.SessionToken)))
			{
				if (callback != null)
				{
					callback(false);
				}
				return;
			}

			HasPublishPermission(
				permission =>
				{
					if (!permission)
					{
						if (callback != null)
						{
							callback(false);
						}
						return;
					}

					string url = "https://graph.facebook.com/" + actionPath;
					string method = "POST";
					// Builds a form body. For example, objectType "dish", objectPath "p" and
					// optionalArgs {x:"1"} give "dish=p&access_token=T&x=1", which is posted to
					// the Graph URL with actionPath appended.
					string payload = objectType + "=" + objectPath + "&access_token=" + session.SessionToken;
					if (optionalArgs != null)
                    {
						foreach (KeyValuePair<string, string> item in optionalArgs)
						{
							payload += ("&" + item.Key + "=" + item.Value);
						}
					}
					LTHttpCall w = DRAVALINComponent.Singleton.gameObject.AddComponent<LTHttpCall>();
					w.ZGCallExternalEncodedPayload(url, payload, method, r =>
					{
						// Success means a response with a status below 400. Failures are passed to
						// DiagnoseRequestResponse before the callback, and the component is
						// destroyed after the callback.
						bool retValue = (r != null) && (r.response != null) && (r.response.status < 400);
						if (!retValue)
						{
							DiagnoseRequestResponse("PostStory", r, false);
						}
						if (callback != null)
						{
							callback(retValue);
						}
						GameObject.Destroy(w);
						return;
					});
				}
			);
		}
		#endregion

		public static void FacebookAdsActivateApp()
        {
		}

        public static void TrackEventActivatedApp()
		{
			// Also called by ReceivedFacebookToken each time a profile loads successfully.
			_TrackEventActivatedApp();
		}

        public static void TrackEventCompletedTutorial(string contentId)
        {
			_TrackEventCompletedTutorial(contentId);
        }

        public static void TrackEventPurchased(string contentId, string contentType, int count, string currency, double price)
        {
			_TrackEventPurchased(contentId, contentType, count, currency, price);
        }
    }
}

/*
 * Builds push-notification requests for the batched dapi client and registers this device for
 * remote notifications on Android. Registration runs in two stages. RegisterForRemoteNotifications
 * stores the sender id, files a wrapped callback under a key and asks the native Java class to
 * register. The native side answers through that key with a device token, which
 * RegisterDeviceToken sends to the server. PushNotification turns its fields into a per-platform
 * payload, which SendPushNotificationToZid wraps with receiver and sender data.
 */
using System.Collections.Generic;

namespace CYRINO.Dravalin
{
	public class LTPushNotification
	{

		/// <summary>
		/// Each platform body holds only the fields that are set. Null or empty strings and empty
		/// dictionaries are left out rather than sent as blanks.
		/// </summary>
		public struct PushNotification
		{
			public string message;
			public bool sandbox;
			public Dictionary<string, string> appData;
			public string badgeCount;
			public string sound;
			public Dictionary<string, string> vars;

			private string platform;
			public string title;

			public Dictionary<string, object> ToDictionary()
			{
				// Two separate dictionaries are built so the sandbox flag can go into the iOS body
				// alone. For example, message "Hi" with sandbox true gives ios {message, sandbox}
				// and android {message}.
				var messageBodyIos = GetCommonMessageBody();
				var messageBodyAndroid = GetCommonMessageBody();


				if (sandbox)
				{
					messageBodyIos.Add(PushNotificationKeys.kSandbox, sandbox);
				}				

				var payload = new Dictionary<string, object>();
				payload.Add(PushNotificationKeys.kPlatformIOS,
							   messageBodyIos);
				payload.Add(PushNotificationKeys.kPlatformAndroid, messageBodyAndroid);
				
				// vars sit at the top level beside the platform bodies, not inside each one.
				if (vars != null && vars.Count > 0)
				{
					payload.Add(PushNotificationKeys.kVars, vars);
				}
				return payload;
			}

			private Dictionary<string, object> GetCommonMessageBody()
			{
				var commonNotificationSpec = new Dictionary<string, object>();
				if (!string.IsNullOrEmpty(message))
				{
					commonNotificationSpec.Add(PushNotificationKeys.kMessage, message);
				}
				if (!string.IsNullOrEmpty(badgeCount))
				{
					commonNotificationSpec.Add(PushNotificationKeys.kBadgeCount, badgeCount);
				}
				if (!string.IsNullOrEmpty(sound))
				{
					commonNotificationSpec.Add(PushNotificationKeys.kSound, sound);
				}
				// The title is folded into appData unless appData already has a title key, in
				// which case the existing entry is kept. ToDictionary calls this twice, and the
				// second call finds the key added by the first and skips it. When appData was
				// already set, the key goes into that same dictionary object, so a caller holding
				// it sees the title appear.
				if (!string.IsNullOrEmpty(title) && (appData == null || !appData.ContainsKey(PushNotificationKeys.kTitle)))
				{
					if (appData == null) appData = new Dictionary<string, string>();
					appData.Add(PushNotificationKeys.kTitle, title);
				}
				if (appData != null && appData.Count > 0)
				{
					commonNotificationSpec.Add(PushNotificationKeys.kAppData, appData);
				}

				return commonNotificationSpec;
			}
		}

		public static class PushNotificationKeys
		{
			public static readonly string kAppData = "appData";
			public static readonly string kBadgeCount = "badgeCount";
			public static readonly string kMessage = "message";
			public static readonly string kPlatformAndroid = "android";
			public static readonly string kPlatformIOS = "ios";
			public static readonly string kSandbox = "sandbox";
			public static readonly string kSound = "sound";
			public static readonly string kTitle = "title";
			public static readonly string kVars = "vars";
		}

		private static DapiClientV2 dapi = DapiClientV2.Singleton;
		private static readonly string kDeviceToken = "deviceToken";
		/// <summary>
		/// Written by RegisterForRemoteNotifications and read later by RegisterDeviceToken, which
		/// throws if it is null or empty by then.
		/// </summary>
		private static string androidSenderIdPassed = null;

		private static void _RegisterForADM(string senderId, string callbackKey)
		{
			new UnityEngine.AndroidJavaClass("com.lv.supermaket.pushnotification.PushNotification").CallStatic("_RegisterForADM", senderId, callbackKey);
		}

		private static void _RegisterForGCM(string senderId, string callbackKey)
		{
			new UnityEngine.AndroidJavaClass("com.lv.supermaket.pushnotification.PushNotification").CallStatic("_RegisterForGCM", senderId, callbackKey);
		}

		/// <summary>
		/// Prefers the Facebook session's zid, then the current dapi session's, and returns "0"
		/// when neither exists.
		/// </summary>
		public static string GetPushNotifZid()
		{
			long zid = 0L;
			LTUsersession fbsession = (LTUsersessionManager.Singleton != null ? LTUsersessionManager.Singleton.GetSession(ZDKSNID.Facebook, false) : null);
			if (fbsession != null)
			{
				zid = fbsession.Zid;
			}
			else
			{
				if (dapi != null && dapi.CurrentSessionObject != null)
				{
					zid = dapi.CurrentSessionObject.Zid;
				}
			}

			return zid.ToString();
		}

		/// <summary>
		/// A missing dapi or session is reported through the callback without throwing, and a null
		/// token does nothing at all. A missing user key is reported to the callback and then also
		/// thrown.
		/// </summary>
		private static void RegisterDeviceToken(string deviceToken, BFCallback callback, string transport = null)
		{
			if (dapi == null || dapi.CurrentSessionObject == null)
			{
				string error = "Failed: Registering for remote notifications, dapi/session is null";
				if (callback != null) callback(null, error);
			}
			else
			{
				if (deviceToken != null)
				{
					var id = deviceToken;
					string zid = GetPushNotifZid();

					// Generate id for contact

					var token = id;
					var udId = LTUserKeyStore.Singleton.Userkey;

					if (udId == null)
					{
						string error = "Failed: Registering for push notifications, userKey is empty";
						if (callback != null) callback(null, error);
						throw new System.Exception(error);
					}

					var clientId = ((int)LTConstants.ClientId).ToString();
					var packageName = LTConstants.BundleId;
					// The value sent as appId comes from the sender id stored earlier, so
					// registration must go through RegisterForRemoteNotifications first.
					packageName = androidSenderIdPassed != null && androidSenderIdPassed.Length > 0 ? androidSenderIdPassed : string.Empty;
					if (packageName.Length < 1)
					{
						throw new System.Exception("Android senderId cannot be empty. Probably was dropped from the previous method. Please check.");
					}

					var contact = DapiClientV2.ParamsToHash("skuId", LTConstants.AppId, "clientId", clientId, "token", token, "appId", packageName, "udId", udId);					
					var args = DapiClientV2.ParamsToHash("platform", LTConstants.Platform, "zid", zid, "contact", contact);
					// transport is added on its own line so the key is present even when the
					// provider is null.
					args.Add("transport", transport);
					dapi.CallBatched(
						"pushnotification.addToContactList", 
						args, (response) =>
						{
							// The callback is optional; it receives either a fixed success
							// dictionary or the server's error message.
							if (callback != null)
							{
								if (!response.Error)
								{
									var data = new Dictionary<string, object>();
									data.Add("result", "success");
									callback(data, null);
								}
								else
								{
									callback(null, response.ErrorMessage);
								}
							}
						});
				}
			}
		}

		/// <summary>
		/// Android OS Versions 2+ use GCM
		/// </summary>
		public static void RegisterForRemoteNotifications(string androidSenderId = "", BFCallback callback=null, bool isKindle = false)
		{
			androidSenderIdPassed = androidSenderId;
			// The native side calls back with either an error message or data holding the device
			// token and, optionally, a transport. The transport defaults to GCM when none is
			// given.
			BFCallback remotePushRegistrationOnComplete = (data, errorMessage) =>
			{
				
				if (errorMessage != null)
				{
					if (callback != null)
					{
						callback(data, errorMessage);
					}
				}
				else
				{
					string deviceToken = data.GetOrThrow<string>(kDeviceToken);
					string provider = null;
					provider = "GCM";
					if (data.ContainsKey("transport"))
					{
						provider = data.GetOrThrow<string>("transport");
					}
					RegisterDeviceToken(deviceToken, callback, provider);
				}
			};
			// The returned key is what the native class uses to find this wrapper again when
			// registration finishes.
			string callbackKey = LTCallbackHelper.AddCallbackObjectToCallbackDictionary(remotePushRegistrationOnComplete);
			// An empty sender id throws here, before any native call is made.
			if (androidSenderId != null && androidSenderId.Length < 1)
			{
				throw new System.Exception("Registering for Pushnotfications for Android requires the android senderId");
			}
			// isKindle selects the ADM registration path; every other device uses GCM.
			if (isKindle)
			{
				_RegisterForADM(androidSenderId, callbackKey);
			}
			else
			{
				_RegisterForGCM(androidSenderId, callbackKey);
			}

		}

		public static void RemoveDeviceContactForZid(DapiResponseCallback onSuccess)
		{

		}

		public static void SendPushNotificationToZid(long zid, int eventType, PushNotification pushNotification, DapiResponseCallback onSuccess)
		{
			// Sends only when a dapi session exists. Otherwise the method returns silently and
			// onSuccess is never invoked.
			if (dapi != null && dapi.CurrentSessionObject != null)
			{
				string clientId = ((int)LTConstants.ClientId).ToString();
				var receiver = DapiClientV2.ParamsToHash("zid", zid, "skuId", LTConstants.AppId);
				var sender = DapiClientV2.ParamsToHash("clientId", clientId);
				var payload = pushNotification.ToDictionary();
				// The notification's ToDictionary output is nested under messageBody, with
				// eventType sent as messageType.
				var message = DapiClientV2.ParamsToHash("messageType", eventType, "receiver", receiver, "messageBody", payload, "sender", sender);
				dapi.CallBatched("pushnotification.send", message, onSuccess);
			}
		}
	}
}

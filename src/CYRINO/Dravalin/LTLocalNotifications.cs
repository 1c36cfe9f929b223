/*
 * Describes local notifications as a struct, turns each into JSON holding only the fields that are
 * set, and passes it to a Java LocalNotification class through static JNI calls that also receive
 * the current Unity activity. Public static methods only forward to private ones. Each private
 * method that reaches Java first returns when GoogleSymble.isGoogle is true, and queueing also
 * stops when needLocalNotifications is false. The activity and bridge object are fetched once and
 * reused for every call.
 */
namespace CYRINO.Dravalin
{
	using System.Collections.Generic;
	using CYRINO.Dravalin;
	using CYRINO.Dravalin.DapiExtension;
	using UnityEngine;
		
	public class LTLocalNotifications
	{			
		public struct UILocalNotification
		{
			public string firedateunixts;
			public string timezone;
			public string repeatInterval;
			public string repeatCalendar;
			public string alertBody;
			public string alertTitle;
			public string alertAction;
			public bool hasAction;
			public string alertLaunchImage;
			public string applicationIconBadgeNumber;
			public string soundName;
			public string ticker;
			public string id;
			public Dictionary<string, string>userInfo;
			
			/// <summary>
			/// hasAction is always written, as "True" or "False"; each field checked below is
			/// written only when non-null and non-empty, and userInfo only when it has entries.
			/// Example: alertBody "Hi" with every other field left default gives {hasAction:
			/// "False", alertBody: "Hi"}.
			/// </summary>
			public Dictionary<string, object> ToDictionary()
			{
				Dictionary<string, object> dict;
				
				dict = new Dictionary<string, object>();
				
				dict.Add(LocalNotificationKeys.kHasAction, hasAction.ToString());
				
				if (!string.IsNullOrEmpty(firedateunixts))
				{
					dict.Add(LocalNotificationKeys.kFiredateunixts, firedateunixts);
				}
				
				if (!string.IsNullOrEmpty(alertBody))
				{
					dict.Add(LocalNotificationKeys.kAlertBody, alertBody);
				}
				
				if (!string.IsNullOrEmpty(alertLaunchImage))
				{
					dict.Add(LocalNotificationKeys.kAlertLaunchImage, alertLaunchImage);
				}
				
				if (!string.IsNullOrEmpty(soundName))
				{
					dict.Add(LocalNotificationKeys.kSoundName, soundName); 
				}
				
				if (userInfo != null && userInfo.Count > 0)
				{
					dict.Add(LocalNotificationKeys.kUserInfo, userInfo);
				}
				
				if (!string.IsNullOrEmpty(alertTitle))
				{
					dict.Add(LocalNotificationKeys.kAlertTitle, alertTitle);
				}
				
				if (!string.IsNullOrEmpty(ticker))
				{
					dict.Add(LocalNotificationKeys.kTicker, ticker);
				}

				if (!string.IsNullOrEmpty(id))
				{
					dict.Add(LocalNotificationKeys.kId, id);
				}
				
				return dict;
			}
			
			public string ToJson()
			{
				return CYRINO.Dravalin.ZMiniJSON.Json.Serialize(this.ToDictionary());
			}
		}

		public static class LocalNotificationKeys
		{

			public static readonly string kAlertAction = "alertAction";
			public static readonly string kAlertBody = "alertBody";
			public static readonly string kAlertLaunchImage = "alertLaunchImage";
			public static readonly string kAlertTitle = "alertTitle";
			public static readonly string kApplicationIconBadgeNumber = "applicationIconBadgeNumber";
			public static readonly string kFiredateunixts = "firedateunixts";
			public static readonly string kHasAction = "hasAction";
			public static readonly string kRepeatCalendar = "repeatCalendar";
			public static readonly string kRepeatInterval = "repeatInterval";
			public static readonly string kSoundName = "soundName";
			public static readonly string kTicker = "ticker";
			public static readonly string kTimezone = "timezone";
			public static readonly string kUserInfo = "userInfo";
            public static readonly string kId = "id";
        }

		/// <summary>
		/// Static initializers run when the class is first used, so currentActivity is the activity
		/// at that moment and is passed to every bridge call.
		/// </summary>
		private static AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
		private static AndroidJavaObject currentActivity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");

		private static AndroidJavaObject localNotificationBridge;

		private static AndroidJavaObject LTLocalNotificationBridge 
		{
			get 
			{
				// The null returned here is never dereferenced by the private callers, since each
				// checks the same flag before using this property.
				if (GoogleSymble.isGoogle) return null;
				// One Java object is made on first use and kept; only static methods are called on it.
				return localNotificationBridge ?? (localNotificationBridge = new AndroidJavaObject("com.lv.supermaket.localnotification.LocalNotification"));
			}
		}

		/// <summary>
		/// Checked only by _QueueLocalNotification; cancelling, clearing and badging still reach
		/// Java when it is false.
		/// </summary>
		public static bool needLocalNotifications = true;

		/// <summary>
		/// Private so the type is used only through its static members.
		/// </summary>
		private LTLocalNotifications()
		{
		}

		private static void _CancelAllLocalNotifications()
		{
			if (GoogleSymble.isGoogle) return;
			// Attaches the calling thread to the Java VM so the JNI call can be made from a thread
			// Unity has not attached.
			JavaVM.AttachCurrentThread();
			LTLocalNotificationBridge.CallStatic("_CancelAllLocalNotifications", currentActivity);
		}

		private static void _ClearNotifications()
		{
			if (GoogleSymble.isGoogle) return;
			JavaVM.AttachCurrentThread();
			LTLocalNotificationBridge.CallStatic("_ClearNotifications", currentActivity);
		}

		private static void _DonotDisturb(string startTime, string endTime)
		{
		}

		private static void _EnableBadging(bool enable)
		{
			if (GoogleSymble.isGoogle) return;
			JavaVM.AttachCurrentThread();
			LTLocalNotificationBridge.CallStatic("_EnableBadging", currentActivity, enable);
		}

		private static void _QueueLocalNotification(string localNotificationString)
		{
			if (GoogleSymble.isGoogle) return;
			if (!needLocalNotifications) return;
			JavaVM.AttachCurrentThread();
			LTLocalNotificationBridge.CallStatic("_QueueLocalNotification", currentActivity, localNotificationString);
		}


		private static void _ScheduleNotifications()
		{
		}

		public static void CancelAllLocalNotifications()
		{
			_CancelAllLocalNotifications();
		}

		public static void ClearNotifications()
		{
			_ClearNotifications();
		}

		public static void DonotDisturb(string startTime, string endTime)
		{
			_DonotDisturb(startTime, endTime);
		}

		public static void EnableBadging(bool enable)
		{
			_EnableBadging(enable);
		}

		/// <summary>
		/// The struct is serialized at this point, so later changes to the caller's copy do not
		/// affect the queued notification.
		/// </summary>
		public static void QueueNotification(UILocalNotification localnotification)
		{
			_QueueLocalNotification(localnotification.ToJson());
		}

		public static void ScheduleNotifications()
		{
			_ScheduleNotifications();
		}
		
	}
}

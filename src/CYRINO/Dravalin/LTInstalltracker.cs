/*
 * Reports install and engagement events to a server and reads a device id through an Android
 * native class. Each report goes through GetDefaultArgs, which builds base arguments (network id,
 * app and client ids, action name, tracker and app versions), merges in values from the native
 * InstallTracker class, and passes them to a callback that adds event fields and sends them with
 * PublicDapiInstance.CallImmediate. PlayerPrefs flags make first launch, FTUE completion and
 * download confirmation one-shot: each is set only after a reply without error, so a failed report
 * is sent again on a later call.
 */
using System;
using System.Collections.Generic;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Text;
using System.Linq;
using CYRINO.Dravalin;
using UnityEngine;

namespace CYRINO.Dravalin
{
	public class LTInstalltracker
	{
		public static string AndroidId { get; private set; }
		private const string kInstallPublish = "installtracker.publish";
		private const string kCasperSalt = "YOUR_SALT_HERE";
		private const string kCastper_zLive_App_Id = "YOUR_ZLIVE_APP_ID";
		private const string kCasper_SNID = "24";

		private const string kFirstLaunchPreference = "app_first_fire";
		/// <summary>
		/// Holds 0 while FTUE completion is unknown, 2 once it has finished locally but no report
		/// has succeeded, and 1 once the server has accepted it.
		/// </summary>
		private const string kFTUECompletePreference = "ftue_complete";
		private const string kAdNetworkConfirmDownload = "installTracker.adNetworkConfirmDownload";
		private const string kAdNetworkOptimize = "installTracker.adNetworkOptimize";
		private const string INSTALL_TRACKER_VERSION = "Unity-1.0";

		private DapiClientV2 publicDapiInstance;
		private static LTInstalltracker instance;
		/// <summary>
		/// When not null, GetDefaultArgs reuses this same dictionary for every event instead of
		/// asking the native side, changing only its userAction entry.
		/// </summary>
		private static Dictionary<string, object> argumentsFromNativeCode;
		public DapiClientV2 PublicDapiInstance {
			get { return publicDapiInstance; }
		}

		public static LTInstalltracker Singleton {
			get {
				if (instance == null)
				{
					instance = new LTInstalltracker();
				}
				return instance;
			}
		}

		private LTInstalltracker ()
		{ 
			MobileAppTracker.InitHasOffersAPI(LTConstants.HasOffersAdvertisementId, LTConstants.HasOffersConversionKey);

			if (publicDapiInstance == null)
			{
				publicDapiInstance = new DapiClientV2();
			}
		}

		#region Native Calls
		/// <summary>
		/// Both native calls pass the key from LTCallbackHelper, so the matching BFCallback can be
		/// found when the result comes back; the result arrives through that callback, not as a
		/// return value.
		/// </summary>
		private static void _FetchAndroidId(string callbackKey)
		{
			new AndroidJavaClass("com.lv.supermaket.installtracker.InstallTracker").CallStatic("_FetchAndroidId", callbackKey);
		}

		private static void _GetDefaultArgsFromNativeCode(string callbackKey)
		{
			new AndroidJavaClass("com.lv.supermaket.installtracker.InstallTracker").CallStatic("_GetDefaultArgsFromNativeCode", callbackKey);
		}
		#endregion

		public void NetworkMapForUser(string networkUserId, ZDKSNID networkId)
		{
			try {
				// Event fields are added and the publish is sent inside the lambda because
				// GetDefaultArgs delivers its arguments through the callback; gameNetworkId goes
				// out as an int here, while FTUEComplete sends it as a string.
				GetDefaultArgs("networkMap", (arguments, errorMessage) =>
				{
					if (arguments != null && errorMessage==null)
					{
						arguments.Add("gameNetworkId", (int)networkId);
						arguments.Add("gameNetworkUserId", networkUserId);
						
						PublicDapiInstance.CallImmediate(kInstallPublish, arguments, (response) =>
						{
							if (response.Error)
							{
							}
						});
					}
				});
			}
			catch {
			}
		}

		public void ReportAdClick(int targetGameId, string targetGame, string source, string affiliate, string creative, string campaign)
		{
			GetDefaultArgs("AdClick", (arguments, errorMessage) =>
			{
				if (arguments != null && errorMessage==null)
				{
					arguments["targetGameId"] = targetGameId;
					arguments["targetGame"] = targetGame;
					arguments["source"] = source;
					arguments["affiliate"] = affiliate;
					arguments["creative"] = creative;
					arguments["campaign"] = campaign;
					
					PublicDapiInstance.CallImmediate(kInstallPublish, arguments, (response) =>
					{
						if (response.Error)
						{
						}
					});
				}
			});
		}

		/// <summary>
		/// A null data leaves the stored AndroidId unchanged, a non-string "data" value stores
		/// null, and a dictionary without "data" throws KeyNotFoundException.
		/// </summary>
		public static string DecodeAndroidId(Dictionary<string, object> data , string errorMessage)
		{
			if (data != null) 
			{
				AndroidId = data["data"] as string;
			} 

			if (errorMessage != null)
			{
			}

			return AndroidId;
		}

		/// <summary>
		/// Without a callback, the result is stored through DecodeAndroidId so GetDeviceId can
		/// return it; a caller-supplied callback replaces that, and this call then does not set
		/// AndroidId.
		/// </summary>
		public static void FetchAndroidId(BFCallback callback = null)
		{
			if (callback == null)
			{
				callback = (data, errorMessage) =>
				{
					DecodeAndroidId(data, errorMessage);
				};
			}

			_FetchAndroidId(LTCallbackHelper.AddCallbackObjectToCallbackDictionary(callback));
		}

		/// <summary>
		/// Callers send only when arguments is not null and errorMessage is null, since the
		/// callback also carries the native side's error.
		/// </summary>
		private void GetDefaultArgs(string userAction, BFCallback callback)
		{
			if (argumentsFromNativeCode != null)
			{
				argumentsFromNativeCode["userAction"] = userAction;
				callback(argumentsFromNativeCode, null);
			}
			else
			{
				Dictionary<string, object> arguments = new Dictionary<string, object>();
				arguments["snId"] = kCasper_SNID;
				arguments["sourceGameId"] = LTConstants.AppId;
				arguments["clientId"] = (int)LTConstants.ClientId;
				arguments["userAction"] = userAction;
				arguments["itVersion"] = INSTALL_TRACKER_VERSION;
				arguments["appVersion"] = LTConstants.GameSkuVersion;

				_GetDefaultArgsFromNativeCode(LTCallbackHelper.AddCallbackObjectToCallbackDictionary((data, errorMessage) =>
				{
					if (data != null)
					{
						try {
							Dictionary<string, object> argsData = data;
							// The native reply may wrap its fields under "data"; if so that inner
							// dictionary is merged, otherwise the top level. Base values are set
							// first, so native entries with the same keys win; if the cast fails,
							// only the base values remain.
							if (data.ContainsKey("data")) {
								argsData = (Dictionary<string, object>) data["data"];
							}

							foreach(KeyValuePair<string, object> entry in argsData)
							{
								arguments[entry.Key] = entry.Value;
							}
						}
						catch {
						}
					}
					// Called even when the native side returned null or an error.
					callback(arguments, errorMessage);
				}));
			}
		}

		/// <summary>
		/// Runs FTUEComplete(false) first, which sends again an FTUE report that finished locally
		/// but never reached the server. Until a publish succeeds, every call sends
		/// AppFireFirstTime again.
		/// </summary>
		public void FirstLaunch()
		{
			FTUEComplete(false);

			if (PlayerPrefs.GetInt(kFirstLaunchPreference, 0) == 0)
			{
				GetDefaultArgs("AppFireFirstTime", (arguments, errorMessage) =>
				{
					if (arguments != null && errorMessage==null)
					{
						PublicDapiInstance.CallImmediate(kInstallPublish, arguments, (response) =>
						{
							if (!response.Error)
							{
								PlayerPrefs.SetInt(kFirstLaunchPreference, 1);
								PlayerPrefs.Save();
							}
						});
					}
				});
			}
		}

		public void MobileAppTrackerTrackNonRevenueAction(string action)
		{
		}

		public void FTUEComplete()
		{
			FTUEComplete(true);
		}

		/// <summary>
		/// Example: called with true at preference 0, it stores 2 and sends. If that send fails,
		/// the next FirstLaunch finds 2, leaves the switch and sends again. Once a send succeeds
		/// the preference becomes 1 and both paths return at case 1. Called with false at 0,
		/// nothing is sent. Any value other than 0 or 1 is handled like 2.
		/// </summary>
		private void FTUEComplete(bool bFTUECompleted)
		{
			switch (PlayerPrefs.GetInt(kFTUECompletePreference, 0))
			{
				case 0:
					if (bFTUECompleted == true)
					{
						PlayerPrefs.SetInt(kFTUECompletePreference, 2);
						PlayerPrefs.Save();
						break;
					}
					else
						return;
				case 1:
					return;
			}
			if (PlayerPrefs.GetInt(kFTUECompletePreference, 0) != 1)
			{
				GetDefaultArgs("FTUEComplete", (arguments, errorMessage) =>
				{
					if (arguments != null && errorMessage==null)
					{
						// Network ids come from DapiClientV2.Singleton's session, not from
						// PublicDapiInstance; with no session both are sent as empty strings.
						arguments["gameNetworkId"] = DapiClientV2.Singleton.CurrentSessionObject == null ?
							string.Empty :
							string.Format("{0}", ((int)DapiClientV2.Singleton.CurrentSessionObject.SnId));
						arguments["gameNetworkUserId"] = DapiClientV2.Singleton.CurrentSessionObject == null || 
							DapiClientV2.Singleton.CurrentSessionObject.UserId.Length <= 0 ?
							string.Empty :
								DapiClientV2.Singleton.CurrentSessionObject.UserId;

						PublicDapiInstance.CallImmediate(kInstallPublish, arguments, (response) =>
						{
							if (!response.Error)
							{
								PlayerPrefs.SetInt(kFTUECompletePreference, 1);
								PlayerPrefs.Save();
							}
						});
					}
				});
				this.MobileAppTrackerTrackNonRevenueAction("FTUEComplete");
			}
		}

		/// <summary>
		/// Whatever userAction is, a successful reply sets the download-confirm flag.
		/// </summary>
		public void AdNetworkOptimize(string userAction)
		{
			GetDefaultArgs(userAction, (arguments, errorMessage) =>
				{
					if (arguments != null && errorMessage==null)
					{
						PublicDapiInstance.CallImmediate(kAdNetworkOptimize, arguments, (response) =>
							{
							if (!response.Error)
								{
									PlayerPrefs.SetInt(kAdNetworkConfirmDownload, 1);
									PlayerPrefs.Save();
								}
							});
					}
				});
		}

		/// <summary>
		/// The flag stays 0 after a failed send, so a later call sends "conversion" again.
		/// </summary>
		public void AdNetworkConfirmDownload()
		{
			try {
				if (PlayerPrefs.GetInt(kAdNetworkConfirmDownload, 0) == 0)
				{
					AdNetworkOptimize("conversion");
				}
			}
			catch {}
		}

		/// <summary>
		/// Takes the first interface whose address prints as 12 hex digits (six bytes, no
		/// separators), hashes it with kCasperSalt appended using SHA-1 and returns the 20-byte
		/// hash as 40 uppercase hex characters; null when no adapter matches or any step throws.
		/// </summary>
		private static string GetSaltedMac()
		{
			try
			{
				var adapter = NetworkInterface.GetAllNetworkInterfaces()
					.Where(a => a.GetPhysicalAddress().ToString().Length == 12)
					.FirstOrDefault();

				if (adapter != null)
				{
					string mac = adapter.GetPhysicalAddress().ToString();
					SHA1 sha1 = new SHA1CryptoServiceProvider();

					return BitConverter.ToString(sha1.ComputeHash(Encoding.UTF8.GetBytes(mac + kCasperSalt))).Replace("-", String.Empty);
				}
			}
			catch
			{
				// Swallow any problems fetching MAC address
			}
			return null;
		}

		public static string GetDeviceId ()
		{
			return AndroidId;
		}

		public static string GetIDFA()
		{
			return null;
		}

		public void SetMobileAppTrackerUserID(string userId)
		{
		}

		/// <summary>
		/// Entries in args overwrite same-named defaults; a successful reply here sets no
		/// PlayerPrefs flag.
		/// </summary>
		private void SendInstallTrackerCall (string userAction, string installTrackerCall = kAdNetworkOptimize, Dictionary<string, object> args = null)
		{
			GetDefaultArgs(userAction, (arguments, errorMessage) => {
				if (arguments != null && errorMessage == null) 
				{
					if (args != null) 
					{
						foreach(KeyValuePair<string, object> entry in args)
						{
							arguments[entry.Key] = entry.Value;
						}
					}
					
					PublicDapiInstance.CallImmediate(installTrackerCall, arguments, (response) => {
						if (response.Error) {
						}
					});
				}
			});
		}

		public void TrackAppOpen()
		{
			SendInstallTrackerCall ("open");
		}

		public void TrackAppClose()
		{
			SendInstallTrackerCall ("close");
		}

		public void TrackPaymentEventForAmount(float amount)
		{
			Dictionary<string, object> args = new Dictionary<string, object>();
			args.Add("paymentAmount", amount);
			SendInstallTrackerCall("payment", kAdNetworkOptimize, args);
		}
	}
}

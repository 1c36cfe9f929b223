/*
 * Keeps a static registry of sign-in channels keyed by social network id, filled by
 * InitializeWithZLiveAppId, and routes pause and logout calls to them. The profile properties are
 * shared state that the channels fill in as they sign in. GetZids is the DAPI lookup the channels
 * use to turn network user ids into zids before they build sessions. Initialization must come
 * first: until then every Logout reports an error and Pause does nothing.
 */
using System;
using System.Collections.Generic;
using System.Net;

namespace CYRINO.Dravalin
{
	/// <summary>
	/// The social hub: the channels each network signs in through, the player's profile as the
	/// networks tell it, and the mapping of network users to zids.
	/// </summary>
	public static class LTMiSocial
	{
		/// <summary>
		/// Every registered channel implements this sign-in contract. Optional abilities such as
		/// pausing come from the other interfaces, which Pause finds by casting a registered
		/// channel.
		/// </summary>
		public interface IConnectChannel
		{
			void Login(string callbackId);
			void Logout(string callbackId);
			void EnsureRead(string callbackId);
		}

		public interface IFriendChannel
		{
			void Friends(CacheFriendsCallback cacheFriends);
		}

		public interface IRequestChannel
		{
			void Request(string[] snuids, string title, string body, Dictionary<string, string> mapOfArgs, Action<List<string>> reqCb, Action errCb);
			void DeleteRequest(string requestId);
			void GetRequests(Action<List<object>> callback);
		}

		public interface IPostChannel
		{
			void EnsurePost(string callbackId);
		}

		public interface IStoryChannel
		{
			void PostStory(string actionPath, string objectType, string objectPath, Action<bool> callback, Dictionary<string, string> optionalArgs);
		}

		public interface IPauseChannel
		{
			void Pause(bool pause);
		}

		public interface IAchievementChannel
		{
			void LoadAchievements(Action<SODictionary<float>> callback);
			void ReportProgress(string id, float progress, bool showToaster);
			void ResetProgress(List<string> oldKeys, Action<bool> callback);
		}

		/// <summary>
		/// Hands over a network's friends keyed by network user id, each entry with its own map of
		/// string fields.
		/// </summary>
		public delegate void CacheFriendsCallback(ZDKSNID snid, Dictionary<string, Dictionary<string, string>> friends);

		private static readonly Dictionary<ZDKSNID, IConnectChannel> channels = new Dictionary<ZDKSNID, IConnectChannel>();

		public static string ZLiveAppId { get; private set; }
		public static string PlayerName { get; set; }
		public static string PictureURL { get; set; }
		public static string Gender { get; set; }
		public static string City { get; set; }
		public static int MinAge { get; set; }
		public static int MaxAge { get; set; }

		public static void InitializeWithZLiveAppId(string appId)
		{
			ZLiveAppId = appId;
			// A second call replaces the channel objects. The Google Play constructor's first-time
			// sign-in still runs only once, since it keys on a static flag.
			channels[ZDKSNID.LTWithFriends] = new LTMiSocialWFN();
			channels[ZDKSNID.Facebook] = new LTMiSocialFacebook();
			channels[ZDKSNID.GooglePlay] = new LTMiSocialGooglePlay();
		}

		public static void Pause(bool pause)
		{
			// Only channels that also implement IPauseChannel hear about pauses.
			foreach (var channel in channels.Values)
			{
				var pausable = channel as IPauseChannel;
				if (pausable != null)
					pausable.Pause(pause);
			}
		}

		/// <summary>
		/// Logs out of the network's channel; with invalidateTokens its session is no longer used.
		/// </summary>
		public static void Logout(ZDKSNID snid, Action callback, Action error, bool invalidateTokens)
		{
			IConnectChannel channel;
			if (!channels.TryGetValue(snid, out channel))
			{
				error();
				return;
			}
			var session = LTUsersessionManager.Singleton.GetSession(snid, true);
			// Suspending leaves the session in the manager but marks it suspended, which the
			// Google Play channel's Connected check treats as not connected. Without
			// invalidateTokens the session is left as it was.
			if (invalidateTokens && session != null)
				session.Suspended = true;
			// The channel reports back through a callback id that RegisterCallback ties to
			// callback and error.
			channel.Logout(DRAVALINComponent.RegisterCallback(callback, error));
		}

		/// <summary>
		/// Fills map[networkUserId]["zid"] with the zid of each network user, through DAPI.
		/// </summary>
		public static void GetZids(ZDKSNID snid, Dictionary<string, Dictionary<string, string>> map, Action callback, Action error)
		{
			// Every key of map is sent, so map must hold one entry per user to look up.
			var args = new Dictionary<string, object>
			{
				{ "snId", (int)snid },
				{ "userIds", new List<string>(map.Keys) }
			};
			DapiClientV2.Singleton.CallImmediate("Identities.getZids", args, response =>
			{
				var zids = response.Data as Dictionary<string, object>;
				if (response.Error || zids == null)
				{
					error();
					return;
				}
				// Results are written into map in place. Users the response leaves out get no
				// "zid" entry, and callback still runs, so callers must check each entry
				// themselves. For example, map {"u1":{}, "u2":{}} with a response {"u1": 42} sets
				// map["u1"]["zid"] to "42" and leaves u2 untouched.
				foreach (var entry in map)
				{
					object zid;
					if (zids.TryGetValue(entry.Key, out zid))
						entry.Value["zid"] = Convert.ToString(zid);
				}
				callback();
			});
		}

		public static string DecodeHtmlChars(string text)
		{
			// Turns HTML entities back into characters, so "&amp;" becomes "&".
			return WebUtility.HtmlDecode(text);
		}
	}
}

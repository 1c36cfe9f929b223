using System;
using System.Collections.Generic;
using CYRINO.Dravalin;
using CYRINO.Dravalin.GuildsModelV2;
using CYRINO.Dravalin.ZMiniJSON;

namespace CYRINO.Dravalin
{
public static partial class GuildsV2
{
	/// <summary>
	/// V2 Guilds APIs are scoped into distinct classes named after the resource, which is in some cases
	/// also broken up by sub-resources.
	/// 
	/// Player
	/// </summary>
	public static class Player
	{
		// /player

		
		/// <summary>
		/// [Classic] Give the current state of the player plus the url where updated pending invites and pending requests are available.
		/// </summary>
		public static void Get(string playerId, Callback<PlayerDataModel> callback)
		{
			if (playerId == null)
				playerId = PlayerId;

			ServiceCall("get", String.Format("player/{0}", playerId), null, (HTTP.Request request) => {
				// PLAYER_NOT_FOUND is marked non-fatal, but this has no effect on the result.
				CommonCallback(request, callback, GuildsModelV2.ResultCode.PLAYER_NOT_FOUND);
			});
		}
		
		/// <summary>
		/// [Classic] Gets the guild ID of the guild the player previously visited or is a member of.
		/// </summary>
		public static void GetGuildId(string playerId, Callback<GuildIdDataModel> callback)
		{
			if (playerId == null)
				playerId = PlayerId;

			ServiceCall("get", String.Format("player/{0}/guildid", playerId), null, (HTTP.Request request) => {
				// Both codes are passed as expected, but the callback still gets MethodFail for
				// them.
				CommonCallback(request, callback, GuildsModelV2.ResultCode.PLAYER_NOT_FOUND, GuildsModelV2.ResultCode.GUILD_NOT_FOUND);
			});
		}
		
		/// <summary>
		/// [Classic] GetV2 guild invites.
		/// </summary>
		public static void GetInvites(string playerId, Callback<GenericDataModel> callback)
		{
			if (playerId == null)
				playerId = PlayerId;

			ServiceCall("get", String.Format("player/{0}/invites", playerId), null, (HTTP.Request request) => {
				CommonCallback(request, callback);
			});
		}
		
		/// <summary>
		/// [Classic] GetV2 guild requests.
		/// </summary>
		public static void GetRequests(string playerId, Callback<StringDataModel> callback)
		{
			if (playerId == null)
				playerId = PlayerId;

			ServiceCall("get", String.Format("player/{0}/requests", playerId), null, (HTTP.Request request) => {
				CommonCallback(request, callback);
			});
		}
		
		/// <summary>
		/// [Classic] Get session information for guilds.
		/// </summary>
		public static void Start(string playerId, Callback<SessionStartDataModel> callback)
		{
			if (playerId == null)
				playerId = PlayerId;

			ServiceCall("get", String.Format("player/{0}/start", playerId), null, (HTTP.Request request) => {
				// The session start treats a missing player or guild membership as expected, yet
				// they still arrive as MethodFail.
				CommonCallback(request, callback, GuildsModelV2.ResultCode.PLAYER_NOT_FOUND, GuildsModelV2.ResultCode.PLAYER_NOT_IN_GUILD);
			});
		}
		
		/// <summary>
		/// [Classic] Adds a ban to block a player from all guild activities, both discovery and join/leave/ban/etc.
		/// </summary>
		public static void SystemBan(string playerId, Callback<GenericDataModel> callback)
		{
			// playerId is required here; there is no session default.
			ServiceCall("put", String.Format("player/{0}/systemban", playerId), null, (HTTP.Request request) => {
				CommonCallback(request, callback);
			});
		}

		/// <summary>
		/// [Classic] Removes a ban that blocks a player from all guild activities, both discovery and join/leave/ban/etc.
		/// </summary>
		public static void SystemUnban(string playerId, Callback<GenericDataModel> callback)
		{
			ServiceCall("delete", String.Format("player/{0}/systemban", playerId), null, (HTTP.Request request) => {
				CommonCallback(request, callback);
			});
		}

		
		public static class Attributes
		{
			// /player/{playerId}/attributes

			
			/// <summary>
			/// [Classic] Removes specified nested attributes within the top-level key "attributes".
			/// </summary>
			public static void Delete(string playerId, string guildId, string[] attributes, Callback<GenericDataModel> callback)
			{
				if (playerId == null)
					playerId = PlayerId;

				// A null guildId gives the global player path; otherwise the path is guild-scoped.
				// The same choice is made in every method below.
				string uri = guildId != null ?
					string.Format("player/{0}/guild/{1}/attributes/{2}", playerId, guildId, EncodeCSV(attributes)) :
					string.Format("player/{0}/attributes/{1}", playerId, EncodeCSV(attributes));
				ServiceCall("delete", uri, null, (HTTP.Request request) => {
					CommonCallback(request, callback);
				});
			}

			/// <summary>
			/// [Classic] Gets the complete set of key-value pairs in section "attributes".
			/// </summary>
			public static void Get(string playerId, string guildId, Callback<GenericDataModel> callback)
			{
				if (playerId == null)
					playerId = PlayerId;

				string uri = guildId != null ?
					string.Format("player/{0}/guild/{1}/attributes", playerId, guildId) :
					string.Format("player/{0}/attributes", playerId);
				ServiceCall("get", uri, null, (HTTP.Request request) => {
					CommonCallback(request, callback);
				});
			}
			
			/// <summary>
			/// [Classic] Gets a subset of key-value pairs in section "attributes".
			/// </summary>
			public static void GetSubset(string playerId, string guildId, string[] attributes, Callback<GenericDataModel> callback)
			{
				if (playerId == null)
					playerId = PlayerId;

				string uri = guildId != null ?
					string.Format("player/{0}/guild/{1}/attributes/{2}", playerId, guildId, EncodeCSV(attributes)) :
					string.Format("player/{0}/attributes/{1}", playerId, EncodeCSV(attributes));
				ServiceCall("get", uri, null, (HTTP.Request request) => {
					CommonCallback(request, callback);
				});
			}
			
			/// <summary>
			/// [Classic] Puts the complete set of key-value pairs in section "attributes".
			/// </summary>
			public static void Put(string playerId, string guildId, Dictionary<string, object> attributes, Callback<PlayerDataModel> callback)
			{
				if (playerId == null)
					playerId = PlayerId;

				string uri = guildId != null ?
					string.Format("player/{0}/guild/{1}/attributes", playerId, guildId) :
					string.Format("player/{0}/attributes", playerId);
				// Replaces the whole attribute set, not a merge.
				ServiceCallJson("put", uri, attributes, (HTTP.Request request) => {
					CommonCallback(request, callback);
				});
			}

		}
		
		/// <summary>
		/// These mirror Attributes but operate on the currencies section.
		/// </summary>
		public static class Currencies
		{
			// /player/{playerId}/currencies

			
			/// <summary>
			/// [Classic] Remove currencies.
			/// </summary>
			public static void Delete(string playerId, string guildId, string[] currencies, Callback<GenericDataModel> callback)
			{
				if (playerId == null)
					playerId = PlayerId;

				string uri = guildId != null ?
					string.Format("player/{0}/guild/{1}/currencies/{2}", playerId, guildId, EncodeCSV(currencies)) :
					string.Format("player/{0}/currencies/{1}", playerId, EncodeCSV(currencies));
				ServiceCall("delete", uri, null, (HTTP.Request request) => {
					CommonCallback(request, callback);
				});
			}

			/// <summary>
			/// [Classic] Returns a always up-to-date composition of currencies and their current amounts.
			/// </summary>
			public static void Get(string playerId, string guildId, Callback<GenericDataModel> callback)
			{
				if (playerId == null)
					playerId = PlayerId;

				string uri = guildId != null ?
					string.Format("player/{0}/guild/{1}/currencies", playerId, guildId) :
					string.Format("player/{0}/currencies", playerId);
				ServiceCall("get", uri, null, (HTTP.Request request) => {
					CommonCallback(request, callback);
				});
			}
			
			/// <summary>
			/// [Classic] Returns an always up-to-date composition of currencies and their current amounts.
			/// </summary>
			public static void GetSubset(string playerId, string guildId, string[] currencies, Callback<GenericDataModel> callback)
			{
				if (playerId == null)
					playerId = PlayerId;

				string uri = guildId != null ?
					string.Format("player/{0}/guild/{1}/currencies/{2}", playerId, guildId, EncodeCSV(currencies)) :
					string.Format("player/{0}/currencies/{1}", playerId, EncodeCSV(currencies));
				ServiceCall("get", uri, null, (HTTP.Request request) => {
					CommonCallback(request, callback);
				});
			}
			
			/// <summary>
			/// [Classic] Posts a collection of currency actions.
			/// </summary>
			public static void PostTransaction(string playerId, string guildId, IEnumerable<GuildsModelV2.CurrencyActionParameters> actions, Callback<GuildCurrencyTransactionDataModel> callback)
			{
				if (playerId == null)
					playerId = PlayerId;

				// Actions are enumerated eagerly into JSON objects before sending.
				var _actions = new List<object>();
				foreach (var a in actions)
				{
					GuildsModelV2.CurrencyActionParameters action = a;
					_actions.Add(action.ToJson());
				}

				string uri = guildId != null ?
					string.Format("player/{0}/guild/{1}/currencies/transaction", playerId, guildId) :
					string.Format("player/{0}/currencies/transaction", playerId);
				ServiceCallJson("post", uri, _actions, (HTTP.Request request) => {
					CommonCallback(request, callback);
				});
			}
			
			/// <summary>
			/// [Classic] Replace the complete set of player currencies with a new set of currencies and initial values.  If a currency with a particular name already exists, the current value of that currency is overridden and will be replaced by the given value.  If a currency with a particular name does not exist, it is created and set to the given value.  Any currency not named is returned unchanged.
			/// </summary>
			public static void Put(string playerId, string guildId, Dictionary<string, object> currencies, Callback<GenericDataModel> callback)
			{
				if (playerId == null)
					playerId = PlayerId;

				string uri = guildId != null ?
					string.Format("player/{0}/guild/{1}/currencies", playerId, guildId) :
					string.Format("player/{0}/currencies", playerId);
				// Values are object-typed here, unlike the long values used by the guild
				// currencies Put.
				ServiceCallJson("put", uri, currencies, (HTTP.Request request) => {
					CommonCallback(request, callback);
				});
			}

		}
		
		public static class Meta
		{
			// /player/{playerId}/meta

			
			/// <summary>
			/// [Classic] Remove player meta data.
			/// </summary>
			public static void Delete(string playerId, string guildId, string[] meta, Callback<PlayerDataModel> callback)
			{
				if (playerId == null)
					playerId = PlayerId;

				string uri = guildId != null ?
					string.Format("player/{0}/guild/{1}/meta/{2}", playerId, guildId, EncodeCSV(meta)) :
					string.Format("player/{0}/meta/{1}", playerId, EncodeCSV(meta));
				ServiceCall("delete", uri, null, (HTTP.Request request) => {
					CommonCallback(request, callback);
				});
			}

			/// <summary>
			/// [Classic] Gets the player's meta data.
			/// </summary>
			public static void Get(string playerId, string guildId, Callback<GenericDataModel> callback)
			{
				if (playerId == null)
					playerId = PlayerId;

				string uri = guildId != null ?
					string.Format("player/{0}/guild/{1}/meta", playerId, guildId) :
					string.Format("player/{0}/meta", playerId);
				ServiceCall("get", uri, null, (HTTP.Request request) => {
					CommonCallback(request, callback);
				});
			}
			
			/// <summary>
			/// [Classic] Returns a subset of a player's meta data per the name of the desired subset.
			/// </summary>
			public static void GetSubset(string playerId, string guildId, string[] meta, Callback<GenericDataModel> callback)
			{
				if (playerId == null)
					playerId = PlayerId;

				string uri = guildId != null ?
					string.Format("player/{0}/guild/{1}/meta/{2}", playerId, guildId, EncodeCSV(meta)) :
					string.Format("player/{0}/meta/{1}", playerId, EncodeCSV(meta));
				ServiceCall("get", uri, null, (HTTP.Request request) => {
					CommonCallback(request, callback);
				});
			}
			
			/// <summary>
			/// [Classic] Completely replace the contents of the set of player meta data.
			/// </summary>
			public static void Put(string playerId, string guildId, Dictionary<string, object> meta, Callback<PlayerDataModel> callback)
			{
				if (playerId == null)
					playerId = PlayerId;

				string uri = guildId != null ?
					string.Format("player/{0}/guild/{1}/meta", playerId, guildId) :
					string.Format("player/{0}/meta", playerId);
				// Replaces all player meta in the chosen scope.
				ServiceCallJson("put", uri, meta, (HTTP.Request request) => {
					CommonCallback(request, callback);
				});
			}
		}
	}
}
}

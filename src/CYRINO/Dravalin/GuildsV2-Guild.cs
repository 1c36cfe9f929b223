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
	/// Guild
	/// </summary>
	public static class Guild
	{
		// /guild

		
		/// <summary>
		/// [Classic] Create a new guild with a single founding member.
		/// </summary>
		public static void Create(GuildsModelV2.GuildCreateParameters createParameters, Callback<CreatedObject<FullGuildDataModel>> callback)
		{
			// Defaults the creator to the session player. This writes back into the caller's
			// parameters object.
			if (createParameters.CreatorPlayerId == null)
				createParameters.CreatorPlayerId = PlayerId;

			ServiceCallJson("post", "guild", (System.Collections.IDictionary)createParameters.ToJson(), (HTTP.Request request) => {
				CommonCallback(request, callback);
			});
		}

		
		/// <summary>
		/// [Classic] Delete a guild.
		/// </summary>
		public static void Delete(string guildId, Callback<GenericDataModel> callback)
		{
			// guildId is formatted into the path without encoding. A null value gives the path
			// "guild/".
			ServiceCall("delete", String.Format("guild/{0}", guildId), null, (HTTP.Request request) => {
				CommonCallback(request, callback);
			});
		}

		
		/// <summary>
		/// [Classic] Get details of a guild, optionally specifying a guild ID other than the player's current guild.
		/// </summary>
		public static void Get(string guildId, Callback<GuildDataModel> callback)
		{
			// A null guildId gives "guild/", with no guild segment. That is the form the summary
			// describes for the player's current guild.
			ServiceCall("get", String.Format("guild/{0}", guildId), null, (HTTP.Request request) => {
				CommonCallback(request, callback);
			});
		}

		
		/// <summary>
		/// [Classic] Get all details of a guild including attributes, currencies, metadata and members.
		/// </summary>
		public static void GetWithFullInformation(string guildId, Callback<FullGuildDataModel> callback)
		{
			ServiceCall("get", String.Format("guild/{0}/full", guildId), null, (HTTP.Request request) => {
				CommonCallback(request, callback);
			});
		}
		
		public static class Attributes
		{
			// /guild/{guildId}/attributes

			
			/// <summary>
			/// [Classic] GetV2 guild attributes and the guild name.
			/// </summary>
			public static void Get(string guildId, Callback<GenericDataModel> callback)
			{
				ServiceCall("get", String.Format("guild/{0}/attributes", guildId), null, (HTTP.Request request) => {
					CommonCallback(request, callback);
				});
			}
			
			/// <summary>
			/// [Classic] GetV2 selected guild attributes and the guild name.
			/// </summary>
			public static void GetSubset(string guildId, string[] attributeKeysToGet, Callback<GenericDataModel> callback)
			{
				// Keys go out as a single encoded comma list in the path segment.
				ServiceCall("get", String.Format("guild/{0}/attributes/{1}", guildId, EncodeCSV(attributeKeysToGet)), null, (HTTP.Request request) => {
					CommonCallback(request, callback);
				});
			}
			
			/// <summary>
			/// [Classic] PutV2 (add or update) guild attributes.
			/// </summary>
			public static void Put(string guildId, Dictionary<string, object> attributes, Callback<GuildDataModel> callback)
			{
				// The response type is GuildDataModel, not the attribute map that Get returns.
				ServiceCallJson("put", String.Format("guild/{0}/attributes", guildId), attributes, (HTTP.Request request) => {
					CommonCallback(request, callback);
				});
			}

		}
		
		public static class Currencies
		{
			// /guild/{guildId}/currencies

			
			/// <summary>
			/// [Classic] Get the current balance of a guild currency.
			/// </summary>
			public static void GetAmount(string guildId, string currencyName, Callback<GenericDataModel> callback)
			{
				// currencyName is not encoded, unlike the array overload.
				ServiceCall("get", String.Format("guild/{0}/currencies/{1}", guildId, currencyName), null, (HTTP.Request request) => {
					CommonCallback(request, callback);
				});
			}
			
			/// <summary>
			/// [Classic] Get the balance of a group of guild currencies.
			/// </summary>
			public static void GetAmounts(string guildId, string[] currencyNames, Callback<GenericDataModel> callback)
			{
				ServiceCall("get", String.Format("guild/{0}/currencies/{1}", guildId, EncodeCSV(currencyNames)), null, (HTTP.Request request) => {
					CommonCallback(request, callback);
				});
			}
			
			/// <summary>
			/// [Classic] Post a transaction to change the value of a guild currency by increasing or decreasing the current balance.
			/// </summary>
			public static void PostTransaction(string guildId, GuildsModelV2.CurrencyActionParameters action, Callback<GuildCurrencyTransactionDataModel> callback)
			{
				// A single action is still sent as a one-element JSON list, the same body shape
				// PostTransactions uses.
				var actions = new List<object>{action.ToJson()};
				ServiceCallJson("post", String.Format("guild/{0}/currencies/transaction", guildId), actions, (HTTP.Request request) => {
					CommonCallback(request, callback);
				});
			}
			
			/// <summary>
			/// [Classic] Post transactions with multiple actions to change one or more guild currencies by decreasing or increasing the current balances.
			/// </summary>
			public static void PostTransactions(string guildId, IEnumerable<GuildsModelV2.CurrencyActionParameters> actions, Callback<GuildCurrencyTransactionDataModel> callback)
			{
				// The actions are enumerated once, right away, so later changes to the source do
				// not affect the request. An empty sequence sends "[]".
				var _actions = new List<object>();
				foreach (var a in actions)
					_actions.Add(a.ToJson());
				ServiceCallJson("post", String.Format("guild/{0}/currencies/transaction", guildId), _actions, (HTTP.Request request) => {
					CommonCallback(request, callback);
				});
			}
			
			/// <summary>
			/// [Classic] Replace the complete set of guild currencies with a new set of currencies and initial values. If a currency with a particular name already exists, the current value of that currency is overridden and will be replaced by the given value. If a currency with a particular name does not exist, it is created and set to the given value. Any currency not named is returned unchanged.
			/// </summary>
			public static void PutValues(string guildId, Dictionary<string, long> currencyValues, Callback<GenericDataModel> callback)
			{
				// The dictionary has long values and is cast to non-generic IDictionary for
				// serialization.
				ServiceCallJson("put", String.Format("guild/{0}/currencies", guildId), currencyValues, (HTTP.Request request) => {
					CommonCallback(request, callback);
				});
			}

		}
		
		public static class Meta
		{
			// /guild/{guildId}/meta

			
			/// <summary>
			/// [Classic] Remove a named key (and its value) in guild meta data.
			/// </summary>
			public static void Delete(string guildId, string metaKey, Callback<GuildDataModel> callback)
			{
				// This single key is not encoded. The array overload below encodes its keys.
				ServiceCall("delete", String.Format("guild/{0}/meta/{1}", guildId, metaKey), null, (HTTP.Request request) => {
					CommonCallback(request, callback);
				});
			}
			
			/// <summary>
			/// [Classic] Remove a set of keys (and their values) from guild meta data.
			/// </summary>
			public static void Delete(string guildId, string[] metaKeys, Callback<GuildDataModel> callback)
			{
				ServiceCall("delete", String.Format("guild/{0}/meta/{1}", guildId, EncodeCSV(metaKeys)), null, (HTTP.Request request) => {
					CommonCallback(request, callback);
				});
			}
			
			/// <summary>
			/// [Classic] Get guild meta data.
			/// </summary>
			public static void Get(string guildId, Callback<GenericDataModel> callback)
			{
				ServiceCall("get", String.Format("guild/{0}/meta", guildId), null, (HTTP.Request request) => {
					CommonCallback(request, callback);
				});
			}
			
			/// <summary>
			/// [Classic] Get a subset of guild meta data.
			/// </summary>
			public static void GetSubset(string guildId, string metaKey, Callback<GenericDataModel> callback)
			{
				// Uses the same path shape as MetaGroup's metaGroup segment; one key and one group
				// name look the same here.
				ServiceCall("get", String.Format("guild/{0}/meta/{1}", guildId, metaKey), null, (HTTP.Request request) => {
					CommonCallback(request, callback);
				});
			}
			
			/// <summary>
			/// [Classic] Get a subset of guild meta data.
			/// </summary>
			public static void GetSubset(string guildId, string[] metaKeys, Callback<GenericDataModel> callback)
			{
				
				ServiceCall("get", String.Format("guild/{0}/meta/{1}", guildId, EncodeCSV(metaKeys)), null, (HTTP.Request request) => {
					CommonCallback(request, callback);
				});
			}
			
			/// <summary>
			/// [Classic] Put (Add or replace) guild meta data.
			/// </summary>
			public static void Put(string guildId, Dictionary<string, object> meta, Callback<GuildDataModel> callback)
			{
				ServiceCallJson("put", String.Format("guild/{0}/meta", guildId), meta, (HTTP.Request request) => {
					CommonCallback(request, callback);
				});
			}

		}
		
		public static class MetaGroup
		{
			// /guild/{guildId}/meta/{metaGroup}

			
			/// <summary>
			/// [Classic] Remove a named key (and its value) in guild meta data.
			/// </summary>
			public static void Delete(string guildId, string metaGroup, string metaKey, Callback<GuildDataModel> callback)
			{
				// metaGroup and metaKey are formatted without encoding.
				ServiceCall("delete", String.Format("guild/{0}/meta/{1}/{2}", guildId, metaGroup, metaKey), null, (HTTP.Request request) => {
					CommonCallback(request, callback);
				});
			}
			
			/// <summary>
			/// [Classic] Remove a set of keys (and their values) from guild meta data.
			/// </summary>
			public static void Delete(string guildId, string metaGroup, string[] metaKeys, Callback<GuildDataModel> callback)
			{
				ServiceCall("delete", String.Format("guild/{0}/meta/{1}/{2}", guildId, metaGroup, EncodeCSV(metaKeys)), null, (HTTP.Request request) => {
					CommonCallback(request, callback);
				});
			}
			
			/// <summary>
			/// [Classic] Get guild meta data.
			/// </summary>
			public static void Get(string guildId, string metaGroup, string[] metaKeys, Callback<GenericDataModel> callback)
			{
				ServiceCall("get", String.Format("guild/{0}/meta/{1}/{2}", guildId, metaGroup, EncodeCSV(metaKeys)), null, (HTTP.Request request) => {
					CommonCallback(request, callback);
				});
			}
			
			/// <summary>
			/// [Classic] Create or update an object in meta data by replacing the subset of meta data keys with the given map.
			/// </summary>
			public static void Put(string guildId, string metaGroup, Dictionary<string, object> meta, Callback<GuildDataModel> callback)
			{
				// Replaces only the keys under metaGroup with the given map.
				ServiceCallJson("put", String.Format("guild/{0}/meta/{1}", guildId, metaGroup), meta, (HTTP.Request request) => {
					CommonCallback(request, callback);
				});
			}
		}
	}
}
}

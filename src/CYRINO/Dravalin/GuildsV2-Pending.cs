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
	/// Pending
	/// </summary>
	public static class Pending
	{
		// /guild/{guildId}/pending

		
		/// <summary>
		/// [Classic] Removes a pending invite or request for the specified guild.
		/// </summary>
		public static void DeleteRequestOrInvite(string guildId, string playerId, Callback<GenericDataModel> callback)
		{
			if (playerId == null)
				playerId = PlayerId;

			ServiceCall("delete", String.Format("guild/{0}/pending/player/{1}", guildId, playerId), null, (HTTP.Request request) => {
				CommonCallback(request, callback);
			});
		}

		
		/// <summary>
		/// [Classic] Gets a list of pending invites and requests to the specified guild.
		/// </summary>
		public static void Get(string guildId, int? offset, int? limit, bool? excludeOtherGuildMembers, Callback<GuildPendingUsersDataModel> callback)
		{
			// Only parameters that are supplied go into the query. If none are given, the URL ends
			// in "pending?".
			var query = new Dictionary<string, string>();
			if (offset.HasValue)
				query["offset"] = offset.Value.ToString();
			if (limit.HasValue)
				query["limit"] = limit.Value.ToString();
			if (excludeOtherGuildMembers.HasValue)
				query["excludeOtherGuildMembers"] = excludeOtherGuildMembers.Value ? "true" : "false";
			ServiceCall("get", String.Format("guild/{0}/pending?{1}", guildId, EncodeQuery(query)), null, (HTTP.Request request) => {
				CommonCallback(request, callback);
			});
		}
		
		
		/// <summary>
		/// [Classic] Adds a pending invite or request on behalf of the player to the specified guild.
		/// </summary>
		public static void PostRequestOrInvite(string guildId, string playerId, Callback<GuildMembersDataModel> callback)
		{
			if (playerId == null)
				playerId = PlayerId;

			ServiceCall("post", String.Format("guild/{0}/pending/player/{1}", guildId, playerId), null, (HTTP.Request request) => {
				// PLAYER_ALREADY_REQUESTED is passed as an expected code, but CommonCallback still
				// reports it as MethodFail.
				CommonCallback(request, callback, GuildsModelV2.ResultCode.PLAYER_ALREADY_REQUESTED);
			});
		}

	}
}
}

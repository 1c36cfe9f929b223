using System;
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
	/// Members
	/// </summary>
	public static class Members
	{
		// /guild/{guildId}/members

		
		/// <summary>
		/// [Classic] Add player to specified guild idempotently.
		/// </summary>
		public static void AddPlayerToGuild(string guildId, string playerId, Callback<GuildMembershipDataModel> callback)
		{
			// A null playerId means the session player, which requires an active session.
			if (playerId == null)
				playerId = PlayerId;

			ServiceCall("put", String.Format("guild/{0}/members/player/{1}", guildId, playerId), null, (HTTP.Request request) => {
				CommonCallback(request, callback);
			});
		}
		
		
		/// <summary>
		/// [Classic] Adds a role to a player in the given guild.
		/// </summary>
		public static void AddRole(string guildId, string playerId, string role, Callback<GuildMembersDataModel> callback)
		{
			if (playerId == null)
				playerId = PlayerId;

			ServiceCall("put", String.Format("guild/{0}/members/player/{1}/role/{2}", guildId, playerId, role), null, (HTTP.Request request) => {
				CommonCallback(request, callback);
			});
		}
		
		
		/// <summary>
		/// [Classic] Block player from (re)joining or banning the guild.
		/// </summary>
		public static void Ban(string guildId, string playerId, Callback<GuildBannedUsersDataModel> callback)
		{
			// There is no default for playerId here, so null gives an empty path segment.
			ServiceCall("put", String.Format("guild/{0}/members/player/{1}/banned", guildId, playerId), null, (HTTP.Request request) => {
				CommonCallback(request, callback);
			});
		}

		
		/// <summary>
		/// [Classic] Retrieves the members in the guild.
		/// </summary>
		public static void Get(string guildId, Callback<GuildMembersDataModel> callback)
		{
			ServiceCall("get", String.Format("guild/{0}/members", guildId), null, (HTTP.Request request) => {
				CommonCallback(request, callback);
			});
		}
		
		/// <summary>
		/// [Classic] Retrieves the banned users in the guild.
		/// </summary>
		public static void GetBannedPlayers(string guildId, Callback<GuildBannedUsersDataModel> callback)
		{
			ServiceCall("get", String.Format("guild/{0}/members/banned", guildId), null, (HTTP.Request request) => {
				CommonCallback(request, callback);
			});
		}

		
		/// <summary>
		/// [Classic] Get a guild member's data.
		/// </summary>
		public static void GetPlayerData(string guildId, string playerId, Callback<GuildMembershipDataModel> callback)
		{
			if (playerId == null)
				playerId = PlayerId;

			ServiceCall("get", String.Format("guild/{0}/members/player/{1}", guildId, playerId), null, (HTTP.Request request) => {
				CommonCallback(request, callback);
			});
		}
		
		/// <summary>
		/// [Classic] Retrieves a list of members in the guild that have the specified role.
		/// </summary>
		public static void GetPlayersWithRole(string guildId, string role, Callback<GuildMembersDataModel> callback)
		{
			// role is not encoded; the array overload encodes its list.
			ServiceCall("get", String.Format("guild/{0}/members/roles/{1}", guildId, role), null, (HTTP.Request request) => {
				CommonCallback(request, callback);
			});
		}
		
		/// <summary>
		/// [Classic] Retrieves a list of members in the guild that have any of the specified roles.
		/// </summary>
		public static void GetPlayersWithRoles(string guildId, string[] roles, Callback<GuildMembersDataModel> callback)
		{
			
			ServiceCall("get", String.Format("guild/{0}/members/roles/{1}", guildId, EncodeCSV(roles)), null, (HTTP.Request request) => {
				CommonCallback(request, callback);
			});
		}

		
		/// <summary>
		/// [Classic] Removes a player from a specified guild.
		/// </summary>
		public static void RemovePlayerFromGuild(string guildId, string playerId, Callback<GuildMembersDataModel> callback)
		{
			if (playerId == null)
				playerId = PlayerId;

			// A null playerId removes the session player, meaning the player leaves the guild.
			ServiceCall("delete", String.Format("guild/{0}/members/player/{1}", guildId, playerId), null, (HTTP.Request request) => {
				CommonCallback(request, callback);
			});
		}
		
		/// <summary>
		/// [Classic] Removes a role from a player in the given guild.
		/// </summary>
		public static void RemoveRole(string guildId, string playerId, string role, Callback<GuildMembersDataModel> callback)
		{
			if (playerId == null)
				playerId = PlayerId;

			ServiceCall("delete", String.Format("guild/{0}/members/player/{1}/role/{2}", guildId, playerId, role), null, (HTTP.Request request) => {
				CommonCallback(request, callback);
			});
		}
		
		/// <summary>
		/// [Classic] Allow player to join or ban the guild.
		/// </summary>
		public static void Unban(string guildId, string playerId, Callback<GuildBannedUsersDataModel> callback)
		{
			// As with Ban, playerId has no session default.
			ServiceCall("delete", String.Format("guild/{0}/members/player/{1}/banned", guildId, playerId), null, (HTTP.Request request) => {
				CommonCallback(request, callback);
			});
		}

	}
}
}

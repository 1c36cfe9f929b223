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
	/// Config
	/// </summary>
	public static class Config
	{
		// /config

		
		/// <summary>
		/// [Classic] Get details of the guild application configuration.
		/// </summary>
		public static void Get(Callback<GuildApplicationConfigDataModel> callback)
		{
			// The config endpoint takes no player or guild segment; it is scoped by the app ID in
			// the base URL.
			ServiceCall("get", "config", null, (HTTP.Request request) => {
				CommonCallback(request, callback);
			});
		}
		
		/// <summary>
		/// [Classic] Update guild application configuration.
		/// </summary>
		public static void Post(GuildsModelV2.GuildApplicationConfigDataModel config, Callback<GuildApplicationConfigDataModel> callback)
		{
			// ToJson is cast to IDictionary so the dictionary overload of ServiceCallJson is
			// chosen. A null config throws here.
			ServiceCallJson("post", "config", (System.Collections.IDictionary)config.ToJson(), (HTTP.Request request) => {
				CommonCallback(request, callback);
			});
		}

	}
}
}

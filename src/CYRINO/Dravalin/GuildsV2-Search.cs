/*
 * Builds guild search requests: each supplied option is put into a string dictionary, EncodeQuery
 * turns it into a query string, and ServiceCall or ServiceCallJson sends it, with CommonCallback
 * parsing the reply into a typed SearchResultSet. Name search is a GET whose criteria all travel
 * in the query string. Player-ID search POSTs the ID list as a JSON body and keeps the filters in
 * the query string. When queryMode is false, custom field values are escaped for Elasticsearch
 * before serialization.
 */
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
	/// Search
	/// </summary>
	public static class Search
	{
		// /guild/search

		
		/// <summary>
		/// [Classic] Searches for a guild with a given name.
		/// </summary>
		public static void SearchByGuildName(string search, bool queryMode, string resultFormat, int? offset, int? limit, Dictionary<string, string> customFields, Dictionary<string, CustomRange> customRanges, List<SortCriteria> sortCriteria, string flags, Callback<SearchResultSet<GuildDataModel>> callback)
		{
			// Only options that are non-null (and, for strings, non-empty) become keys, so an
			// omitted option adds nothing to the URL.
			var query = new Dictionary<string, string>();
			if (!String.IsNullOrEmpty(search))
				query["search"] = search;
			if (!String.IsNullOrEmpty(resultFormat))
				query["resultFormat"] = resultFormat;
			// ToString on a nullable int that has a value gives the plain number, e.g. an offset
			// of 20 becomes "20".
			if (offset.HasValue)
				query["offset"] = offset.ToString();
			if (limit.HasValue)
				query["limit"] = limit.ToString();
			// With queryMode false, FormatCustomFields backslash-escapes special characters in
			// each value, e.g. "a+b" becomes "a\+b". With queryMode true, values pass through
			// unchanged.
			if (customFields != null)
				query["customFields"] = FormatCustomFields(customFields, queryMode);
			if (customRanges != null)
				query["customRanges"] = FormatCustomRanges(customRanges);
			if (sortCriteria != null)
				query["sortFields"] = FormatSortCriteria(sortCriteria);
			if (!String.IsNullOrEmpty(flags))
				query["flags"] = flags;
			// Only this name search sends escape=true in literal mode; SearchByPlayerIds never
			// adds it.
			if (queryMode == false)
				query["escape"] = "true";
			// EncodeQuery URL-encodes each key and value; an empty dictionary leaves the path
			// ending in a bare "?".
			ServiceCall("get", String.Format("guild/search?{0}", EncodeQuery(query)), null, (HTTP.Request request) => {
				CommonCallback(request, callback);
			});
		}

		/// <summary>
		/// [Classic] Search guilds by player IDs.
		/// </summary>
		public static void SearchByPlayerIds(List<string> playerIds, bool queryMode, string resultFormat, int? offset, int? limit, Dictionary<string, string> customFields, Dictionary<string, CustomRange> customRanges, List<SortCriteria> sortCriteria, string flags, Callback<SearchResultSet<FullGuildDataModel>> callback)
		{
			var query = new Dictionary<string, string>();
			if (!String.IsNullOrEmpty(resultFormat))
				query["resultFormat"] = resultFormat;
			if (offset.HasValue)
				query["offset"] = offset.ToString();
			if (limit.HasValue)
				query["limit"] = limit.ToString();
			if (customFields != null)
				query["customFields"] = FormatCustomFields(customFields, queryMode);
			if (customRanges != null)
				query["customRanges"] = FormatCustomRanges(customRanges);
			if (sortCriteria != null)
				query["sortFields"] = FormatSortCriteria(sortCriteria);
			if (!String.IsNullOrEmpty(flags))
				query["flags"] = flags;
			// A null playerIds list serializes to no body at all rather than an empty JSON array.
			ServiceCallJson("post", String.Format("guild/search/byplayerid?{0}", EncodeQuery(query)), playerIds, (HTTP.Request request) => {
				CommonCallback(request, callback);
			});
		}
	}
}
}

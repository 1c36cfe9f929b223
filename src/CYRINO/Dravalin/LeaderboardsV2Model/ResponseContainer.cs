using System;
using System.Collections.Generic;
using CYRINO.Dravalin;
using System.Security.Cryptography;

using UnityEngine;
using CYRINO.Dravalin.LeaderboardsV2Model;

namespace CYRINO.Dravalin.LeaderboardsV2Model
{
	/// <summary>
	/// Wraps a server reply: the top-level status_code, the first complete error-data block found,
	/// and data loaded as T.
	/// </summary>
	public class ResponseContainer<T>
		where T : ILoadJson, new()
	{
		public T Data;
		public ErrorDataInfo ErrorData;
		//Status code reported at top level.
		public string StatusCode;
				
		public struct ErrorDataInfo
		{
			public string Category;
			public LeaderboardErrorCode Code;
			public string Msg;
			public override string ToString ()
			{
				return String.Format("{0} : {1} : {2}", Category, Code, Msg);
			}
		}

		public static ResponseContainer<T> FromJson(string json)
		{
			// Returns null for null or empty text, and also, through the overload, for text that
			// is not a JSON object.
			if (string.IsNullOrEmpty(json))
			{
				return null;
			}

			var deserializedJson = ZMiniJSON.Json.Deserialize(json) as Dictionary<string, object>;
			return ResponseContainer<T>.FromJson(deserializedJson);
		}

		public static ResponseContainer<T> FromJson(Dictionary<string, object> json)
		{
			if (json == null)
			{
				return null;
			}

			var container = new ResponseContainer<T> () {
				StatusCode = json.GetOrDefault("status_code", (string)null)
			};
			// ErrorData keeps its default fields when no map holds all of category, code and msg.
			// The error data is searched as the child of a map, so a list of error blocks is too.
			UnburyErrorData (new Dictionary<string, object> { { "error_data", json.GetOrDefault("error_data", (object)null) } }, ref container.ErrorData);

			object dataString;

			// When "data" is absent, Data stays default(T).
			if (json.TryGetValue ("data", out dataString))
			{
				T data;
				DataModelHelpers.LoadJsonOrDefault(dataString, out data);
				container.Data = data;
			}

			return container;
		}

		private static bool UnburyErrorData(Dictionary<string, object> dictionary, ref ErrorDataInfo errorData)
		{
			if (dictionary != null)
			{
				//NOTE: Error data can be an array of EDs or a just an ED
				//Check if this dict 'is' an error data by looking for the keys
				if (dictionary.ContainsKey("category") && dictionary.ContainsKey("code") && dictionary.ContainsKey("msg"))
				{

					errorData.Category = dictionary.GetOrDefault("category", (string)null);
					// The code is read as a long and cast straight to the enum. Unknown numbers
					// are kept as they are rather than rejected.
					errorData.Code = (LeaderboardErrorCode)dictionary.GetOrDefault("code", (long)0);
					errorData.Msg = dictionary.GetOrDefault("msg", (string)null);
					return true;
				}
				//Otherwise search the nested dictionaries
				else
				{
					// Object-valued children are searched, and the items of list-valued ones. The
					// first match in enumeration order wins.
					foreach (KeyValuePair<string, object> keyValuePair in dictionary)
					{
						foreach (object child in keyValuePair.Value as List<object> ?? new List<object> { keyValuePair.Value })
						{
							if(ResponseContainer<T>.UnburyErrorData(child as Dictionary<string, object>, ref errorData))
							{
								return true;
							}
						}
					}
				}
			}

			return false;
		}
	}
}

using System;
using System.Collections.Generic;
using CYRINO.Dravalin.ZMiniJSON;

namespace CYRINO.Dravalin.GuildsModelV2
{
	/// <summary>
	/// A guild service reply: {"status": "success" or "fail", "code": a ResultCode name, "message",
	/// "data"}.
	/// </summary>
	public class ResponseContainer<T> where T : ILoadJson, new()
	{
		public string Code;
		public ResultCode CodeAsEnum;
		public string Status;
		public string Message;
		public T Data;

		/// <summary>
		/// Null for text that is not a JSON object; a code that names no ResultCode is UNKNOWN.
		/// </summary>
		public static ResponseContainer<T> FromJson(string json)
		{
			var reply = Json.Deserialize(json) as Dictionary<string, object>;
			if (reply == null)
				return null;
			var container = new ResponseContainer<T>
			{
				Code = reply.GetOrDefault("code", (string)null),
				Status = reply.GetOrDefault("status", (string)null),
				Message = reply.GetOrDefault("message", (string)null)
			};
			container.CodeAsEnum = container.Code != null && Array.IndexOf(Enum.GetNames(typeof(ResultCode)), container.Code) >= 0
				? (ResultCode)Enum.Parse(typeof(ResultCode), container.Code)
				: ResultCode.UNKNOWN;
			object data;
			if (reply.TryGetValue("data", out data))
				DataModelHelpers.LoadJsonOrDefault(data, out container.Data);
			return container;
		}
	}
}

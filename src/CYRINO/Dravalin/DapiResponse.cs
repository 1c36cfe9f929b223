using System.Collections.Generic;

namespace CYRINO.Dravalin
{
	/// <summary>
	/// The answer to one DAPI call: an entry of the reply's "calls" list holds either "data", or
	/// "error" with the message and "code".
	/// </summary>
	public class DapiResponse
	{
		public DapiResponse(string errorMessage, string code, object data)
		{
			ErrorMessage = errorMessage;
			Code = code;
			Data = data;
		}

		public DapiResponse(Dictionary<string, object> callEntry)
			: this(callEntry.GetOrDefault("error", (string)null), callEntry.GetOrDefault("code", (string)null), callEntry.GetOrDefault("data", (object)null))
		{
		}

		public bool Error { get { return ErrorMessage != null; } }
		public string ErrorMessage { get; private set; }
		public string Code { get; private set; }
		public object Data { get; private set; }
	}
}

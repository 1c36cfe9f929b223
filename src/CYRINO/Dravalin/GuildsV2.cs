using System;
using System.Collections.Generic;
using CYRINO.Dravalin;
using CYRINO.Dravalin.GuildsModelV2;
using CYRINO.Dravalin.ZMiniJSON;

namespace CYRINO.Dravalin
{
/// <summary>
/// Static APIs for CYRINO Guilds Service V2.
/// 
/// <para>This class is auto-generated. The format of each method is:</para>
/// <para>* If the method has any URI parameters, they have to be specified in the order
/// they appear in the URI.</para>
/// <para>* If the request has a body, that comes next.</para>
/// <para>* A callback is always last.</para>
/// </summary>
public static partial class GuildsV2
{
	/// <summary>
	/// Read nowhere in the code shown.
	/// </summary>
	private const bool TrackOrigination = false;
	
	private const bool DiagnoseFailedCalls = false;
	
	private const bool DiagnoseAllCalls = false;
	
	private const bool DiagnoseResponseHeaders = false;

	/// <summary>
	/// If set to true, every request will return an artificial failure, without completing.
	/// </summary>
	public static bool FailEveryRequest = false;

	/// <summary>
	/// If set to true, the next request will fail artificially, without completing. This is
	/// a one-time setting and clears itself to false after failing a request.
	/// </summary>
	public static bool FailNextRequest = false;

	/// <summary>
	/// Simulates additional latency (in milliseconds) in all server responses.
	/// </summary>
	public static int SimulateLatencyMS = 0;

	/// <summary>
	/// Setting this to 'true' uses app token authentication rather than user authentication.
	/// 'false' is original behavior.
	/// </summary>
	public static bool UseAppAuthentication = false;

	/// <summary>
	/// Callback
	/// </summary>
	public delegate void Callback<T>(CallbackArgs<T> args) where T : ILoadJson, new();

	/// <summary>
	/// All API methods return one of these values indicating the success vs. failure of the call.
	/// </summary>
	public enum Result
	{
		/// <summary>
		/// The numeric values are fixed, so code that stores or compares them as integers stays
		/// valid.
		/// </summary>
		Success = 0,
		MethodFail = 1,
		NetworkFail = 2
	}

	/// <summary>
	/// Base class for callbacks.
	/// </summary>
	public abstract class CallbackArgs
	{
		/// <summary>
		/// The underlying instance of the HTTTP request
		/// </summary>
		public HTTP.Request HttpRequest { get; protected set; }

		/// <summary>
		/// The status code of the HTTP response
		/// </summary>
		public int HttpStatus { get; protected set; }
		
		/// <summary>
		/// Indicates success vs. failure. For API calls this is typically a match with ResponseCode="SUCCESS".
		/// </summary>
		public string ResponseCode { get; protected set; }
		
		/// <summary>
		/// Alternate enum representation of responseCode
		/// </summary>
		public ResultCode ResponseCodeAsEnum { get; protected set; }
		
		/// <summary>
		/// Human readable error message (generally only present during failures).
		/// </summary>
		public string ResponseMessage { get; protected set; }
		
		/// <summary>
		/// Indicates "success" or "fail".
		/// </summary>
		public string ResponseStatus { get; protected set; }
		
		/// <summary>
		/// Success, method failure or network failure of the call.
		/// </summary>
		public Result Result { get; protected set; }

        /// <summary>
        /// A null request or a request with no response gives status 0 rather than throwing.
        /// </summary>
        protected CallbackArgs(HTTP.Request request)
        {
            HttpRequest = request;
            HttpStatus = (HttpRequest == null || HttpRequest.response == null) ? 0 : HttpRequest.response.status;
        }
	}

	/// <summary>
	/// Wrapper around HTTP.Request, which includes it as a member, along with a ResponseContainer.
	/// </summary>
	public class CallbackArgs<T> : CallbackArgs where T : ILoadJson, new()
	{
		/// <summary>
		/// Generic container for an API response
		/// </summary>
		public readonly ResponseContainer<T> ResponseContainer;

        public CallbackArgs(HTTP.Request request, ResponseContainer<T> rc) : base(request)
        {
            ResponseContainer = rc;
            // A missing response, a missing container or an OFFLINE code all count as NetworkFail.
            // Any other status than exactly "success" is MethodFail. This line dereferences
            // request, so a null request throws here.
            Result = request.response != null && rc != null && rc.CodeAsEnum != ResultCode.OFFLINE ? rc.Status == "success" ? Result.Success : Result.MethodFail : Result.NetworkFail;
            // This repeats the base constructor's status calculation. Unlike the base, it assumes
            // HttpRequest is not null.
            HttpStatus = HttpRequest.response == null ? 0 : HttpRequest.response.status;
            ResponseStatus = ResponseContainer == null ? null : ResponseContainer.Status;
            ResponseCode = ResponseContainer == null ? null : ResponseContainer.Code;
            ResponseCodeAsEnum = ResponseContainer == null ? ResultCode.UNKNOWN : ResponseContainer.CodeAsEnum;
            ResponseMessage = ResponseContainer == null ? null : ResponseContainer.Message;
        }
		
		/// <summary>
		/// Debugging string
		/// </summary>
		public override string ToString()
		{
			// The checks run in this order so that the raw body is returned only when a response
			// exists and was parsed into a container.
			if (HttpRequest.response == null)
				return "(no response)";
			if (ResponseContainer == null)
				return "(no data; HTTP status: " + HttpRequest.response.status + ")";
			return HttpRequest.response.Text;
		}
	}

	/// <summary>
	/// Called by the various service call methods to handle common response logic. Construts the response
	/// container from the response, if there is any, and then invokes the callback.
	/// </summary>
	/// <param name="request">Request.</param>
	/// <param name="callback">Callback.</param>
	/// <param name="silentFailures">Response codes the caller expects as non-fatal.</param>
	private static void CommonCallback<T>(HTTP.Request request, Callback<T> callback, params GuildsModelV2.ResultCode[] silentFailures) where T : ILoadJson, new()
	{
		// Parsing always happens, even with no callback, so a response with no body still gives an
		// OFFLINE container instead of null.
		var responseContainer = ParseResponseContainer<T>(request);
		var response = new CallbackArgs<T>(request, responseContainer);
		
		// silentFailures is accepted here but never read. Listed codes reach the callback exactly
		// like any other failure.
		if (callback != null)
			callback(response);
	}

    /// <summary>
    /// Joins an array of strings with commas and returns them as a URL-encoded string
    /// </summary>
    /// <param name="values">Values.</param>
    private static string EncodeCSV(string[] values)
    {
        // Values are joined before encoding, so the commas are encoded along with each value. An
        // empty array gives an empty path segment, and a null array throws.
        return HTTP.URL.Encode(string.Join(",", values));
    }

    /// <summary>
    /// Serializes the key value pairs as a query string
    /// </summary>
    /// <param name="query">Query.</param>
    private static string EncodeQuery(Dictionary<string, string> query)
    {
        var qb = new System.Text.StringBuilder();
        foreach (var kvp in query)
        {
            // Pairs are separated with '&', and there is no leading separator. An empty dictionary
            // gives an empty string, so the URL ends in a bare '?'.
            if (qb.Length > 0) qb.Append('&');

            string key = HTTP.URL.Encode(kvp.Key);
            qb.AppendFormat("{0}={1}", key, HTTP.URL.Encode(kvp.Value));
        }
        return qb.ToString();
    }
    
    /// <summary>
    /// Puts a backslash before each character in the set below. For example, "a-b" becomes "a\-b".
    /// A null value throws.
    /// </summary>
    private static string EscapeStringForElasticSearch(string value)
    {
        var newString = new System.Text.StringBuilder(value.Length * 2);
        char c;
        
        foreach (char ch in value)
        {
            c = ch;
            switch (c)
            {
                case '+':
                case '-':
                case '!':
                case '(':
                case ')':
                case '[':
                case '\\':
                case ']':
                case '^':
                case '"':
                case '*':
                case '/':
                case '&':
                    newString.Append('\\');
                    break;
            }
            newString.Append(c);
        }
        return newString.ToString();
    }
    
    /// <summary>
    /// Formats the custom fields
    /// </summary>
    /// <returns>The custom fields.</returns>
    /// <param name="customFields">Custom fields.</param>
    /// <param name="queryMode">If set to <c>true</c> query mode.</param>
    private static string FormatCustomFields(Dictionary<string, string> customFields, bool queryMode)
    {
        // Only values are escaped when not in query mode; keys pass through unchanged. Query mode
        // sends the values raw.
        if(queryMode == false)
        {
            var escapedKeys = new Dictionary<string, string>();
            foreach(var pair in customFields)
            {
                escapedKeys[pair.Key] = EscapeStringForElasticSearch(pair.Value);
            }
            customFields = escapedKeys;
        }
        
        return Json.Serialize(customFields);
    }
    
    /// <summary>
    /// Formats the custom ranges
    /// </summary>
    /// <returns>The custom ranges.</returns>
    /// <param name="customRanges">Custom ranges.</param>
    private static string FormatCustomRanges(Dictionary<string, CustomRange> customRanges)
    {
        var dict = new Dictionary<string, List<int>>();
        
        foreach(var kvp in customRanges)
        {
            // Each range is serialized as a two-element array with the low value first, so {"lvl":
            // new CustomRange(5, 20)} becomes {"lvl":[5,20]}.
            var valueRange = new List<int>(2);
            dict[kvp.Key] = valueRange;
            valueRange.Add(kvp.Value.LowValue);
            valueRange.Add(kvp.Value.HighValue);
        }
        
        return Json.Serialize(dict);
    }
    
    /// <summary>
    /// Formats the sort criteria
    /// </summary>
    /// <returns>The sort criteria.</returns>
    /// <param name="sortCriteria">Sort criteria.</param>
    private static string FormatSortCriteria(List<SortCriteria> sortCriteria)
    {
        // Each criterion becomes its own single-key object inside a list, which keeps the sort
        // priority in order. For example, [{"level":"DESC"},{"name":"ASC"}].
        var list = new List<object>();
        foreach(var sc in sortCriteria)
        {
            var dict = new Dictionary<string, string>();
            dict.Add(sc.Key, sc.Descending ? "DESC" : "ASC");
            list.Add(dict);
        }
        
        return Json.Serialize(list);
    }
    
    /// <summary>
    /// Parses the response container
    /// </summary>
    /// <returns>The response container.</returns>
    /// <param name="request">Request.</param>
    private static ResponseContainer<T> ParseResponseContainer<T>(HTTP.Request request) where T : ILoadJson, new()
    {
        // A null response and an empty body are handled alike, as a synthetic OFFLINE failure. A
        // body that fails to parse is passed to FromJson unchanged.
        if (request.response != null && !string.IsNullOrEmpty(request.response.Text))
        {
            return ResponseContainer<T>.FromJson(request.response.Text);
        }
        else
        {
            // empty response
            return new ResponseContainer<T> {
                Code = "OFFLINE",
                CodeAsEnum = GuildsModelV2.ResultCode.OFFLINE,
                Status = "fail",
            };
        }
    }

	/// <summary>
	/// Handles service calls as a single place to hook.
	/// </summary>
	/// <param name="method">HTTP method</param>
	/// <param name="pathAndQuery">URI to call, minus the base path (e.g. "/app/{id}")</param>
	/// <param name="payload">Payload (optional)</param>
	/// <param name="callback">Callback</param>
	private static void ServiceCall(string method, string pathAndQuery, string payload, Action<HTTP.Request> callback)
	{
		// pathAndQuery is inserted as given, so callers must encode their own segments. Only the
		// CSV and query helpers do this.
		string url = String.Format("{0}/app/{1}/{2}", LTConstants.GuildsUrlV2, LTConstants.AppId, pathAndQuery);
		HTTP.Request request = new HTTP.Request(method, url);

		// always need to add the player identifier
		var player = DapiClientV2.Singleton.CurrentSessionObject;
		// With no session, the callback runs at once on a request that was never sent, which has
		// no response. CommonCallback then reports NetworkFail/OFFLINE.
		if (player == null) {
			callback(request);
			return;
		}

        // This host uses token authorization. Every other host uses the auth-type header scheme
        // below.
        if (url.Contains("api.guildservice.example"))
        {
            request.headers.Add("Authorization", "Token " + player.SessionToken);
        }
        else
        {
		    if (UseAppAuthentication == true)
		    {
			    request.headers.Add("auth-type", "app");
			    request.headers.Add("app-id", LTConstants.AppId);
		    }
		    else
		    {
			    request.headers.Add("auth-type", "user");
			    request.headers.Add("app-id", LTConstants.AppId);
			    request.headers.Add("network-id", "24");
			    request.headers.Add("network-player-id", player.Zid.ToString());
			    // These duplicate the network-player-id value for consumers that still read them.
			    request.headers.Add("zid", player.Zid.ToString()); // so that historical users of this information don't break
			    request.headers.Add("player-id", player.PlayerId); // so that historical users of this information don't break
		    }
        }

		// post/put always include these two
		if (payload != null)
		{
			// The header and body are set only when there is a payload, so calls with a null
			// payload send no body.
			request.headers.Add("Content-Type", "application/json");
			request.bytes = System.Text.Encoding.UTF8.GetBytes(payload);
		}

		// load testing may want to simulate high latency
		if (SimulateLatencyMS > 0)
		{
			request.artificialLatencyMilliseconds = SimulateLatencyMS;
		}

		// unit testing may want to simulate artificial failure on the next request
		if (FailEveryRequest || FailNextRequest)
		{
			// The failure flag is cleared even when FailEveryRequest caused this failure, so a
			// one-shot request never carries over.
			request.artificialFailure = true;
			FailNextRequest = false;
		}

		// send the request
		request.Send(callback);
	}

	/// <summary>
	/// Handles service calls as a single place to hook. This version of the method applies JSON serialization to the payload.
	/// </summary>
	/// <param name="method">HTTP method</param>
	/// <param name="pathAndQuery">URI to call, minus the base path (e.g. "/app/{id}")</param>
	/// <param name="payload">Payload (optional)</param>
	/// <param name="callback">Callback</param>
	private static void ServiceCallJson(string method, string pathAndQuery, System.Collections.IDictionary payload, Action<HTTP.Request> callback)
	{
		// A null payload stays null, so no body or content type is set.
		var json = payload == null ? null : Json.Serialize(payload);
		ServiceCall(method, pathAndQuery, json, callback);
	}

	/// <summary>
	/// Handles service calls as a single place to hook. This version of the method applies JSON serialization to the payload.
	/// </summary>
	/// <param name="method">HTTP method</param>
	/// <param name="pathAndQuery">URI to call, minus the base path (e.g. "/app/{id}")</param>
	/// <param name="payload">Payload (optional)</param>
	/// <param name="callback">Callback</param>
	private static void ServiceCallJson(string method, string pathAndQuery, System.Collections.IList payload, Action<HTTP.Request> callback)
	{
		var json = payload == null ? null : Json.Serialize(payload);
		ServiceCall(method, pathAndQuery, json, callback);
	}

    /// <summary>
    /// Gets the current player ID
    /// </summary>
    /// <value>The player identifier.</value>
    private static string PlayerId
    {
        // Throws if there is no current session. Callers that default a null player ID through
        // this property therefore need a session.
        get { return DapiClientV2.Singleton.CurrentSessionObject.PlayerId; }
    }
}
}

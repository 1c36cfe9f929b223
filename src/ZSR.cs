/*
 * Builds HTTP requests for backend calls, adds authentication headers taken from the current
 * session, and assembles diagnostic text about a request and its response. Call picks its headers
 * by AuthMode. AcceptViral posts a viral id and reduces the reply to a success flag. Both pass the
 * request to DiagnoseRequestResponse: Call does so on redirect, AcceptViral on completion.
 */
using System;
using System.Text;
using System.Collections.Generic;
using CYRINO.Dravalin;

using ZSRRequest = HTTP.Request;
using ZSRResponse = HTTP.Response;
using ZSRHeaders = HTTP.Headers;
using ZSRCallbacks = System.Collections.Generic.Dictionary<HTTP.Request, string>;

public static class ZSR {
	public enum AuthMode {
		TokenUser,
		DirectApp,
		DirectUser,
	}

	public static void Call(string method, string fullUrl, string payload, AuthMode authMode, Action<ZSRRequest> callback) {
		var request = new ZSRRequest(method, fullUrl);
		var session = DapiClientV2.Singleton.CurrentSessionObject;
		// Without a session nothing is sent; the callback gets the request back at once with no
		// headers added.
		if (session == null) {
			callback(request);
			return;
		}
		// TokenUser sends only the session token, DirectApp identifies the app alone, and
		// DirectUser adds the app id plus the player's ids from the session.
		switch (authMode) {
		case AuthMode.TokenUser:
			request.headers.Add("Authorization", "Token " + session.SessionToken);
			break;
		case AuthMode.DirectApp:
			request.headers.Add("auth-type", "app");
			request.headers.Add("app-id", LTConstants.AppId);
			break;
		case AuthMode.DirectUser:
			request.headers.Add("auth-type", "user");
			request.headers.Add("app-id", LTConstants.AppId);
			request.headers.Add("network-id", "24");
			request.headers.Add("network-player-id", session.Zid.ToString());
			request.headers.Add("zid", session.Zid.ToString());
			request.headers.Add("player-id", session.PlayerId);
			break;
		}
		// A null payload sends no body and no Content-Type; an empty string still sends an empty
		// body typed as JSON.
		if (payload != null) {
			request.headers.Add("Content-Type", "application/json");
			request.bytes = Encoding.UTF8.GetBytes(payload);
		}
		// The handler ignores the redirect target and passes the original request with success
		// false and no trace.
		request.OnRedirect = (u) => DiagnoseRequestResponse(request, false, false, null);
		request.Send(callback);
	}

	public static void AcceptViral(string viralId, Action<bool> successCallback) {
		var session = LTUsersessionManager.Singleton.GetSession(ZDKSNID.Facebook, false);
		// This failure throws synchronously instead of reporting through successCallback, so
		// callers must catch it.
		if (session == null || session.Zid == 0)
			throw new Exception("No facebook session.");
		var url = SVZRuntime.Current.GetOrDefault("WebViralURL", (string) null);
		if (url == null) {
			successCallback(false);
			return;
		}
		var req = new ZSRRequest("POST", url);
		if (url.Contains("games.internal.example"))
			req.headers.Add("Client-Source", "internal");
		req.headers.Add("Facebook-Zid", session.Zid.ToString());
		req.headers.Add("Content-Type", "application/x-www-form-urlencoded");
		req.bytes = Encoding.UTF8.GetBytes("viralId=" + viralId);
		req.Send((r) => {
			DiagnoseRequestResponse(req, false, false, null);
			// A missing or empty response counts as a failure.
			if (r.response != null && !string.IsNullOrEmpty(r.response.Text)) {
				var json = ZMiniJSON.Json.Deserialize(r.response.Text) as Dictionary<string,object>;
				// The reply must be an object keyed by viralId whose resultCode equals SUCCESS
				// exactly: for viralId v1, {"v1":{"resultCode":"SUCCESS"}} gives true, and any
				// missing level gives false.
				var dict = json == null ? null : json.GetDictionary(viralId);
				var code = dict == null ? null : dict.GetOrDefault("resultCode", (string) null);
				if (successCallback != null)
					successCallback(code == "SUCCESS");
			} else if (successCallback != null) {
				successCallback(false);
			}
		});
	}

	public static void DiagnoseRequestResponse(ZSRRequest request, bool success, bool showResponseHeaders, ZSRCallbacks invokeTrace) {
		var sb = new System.Text.StringBuilder();
		if (request.bytes != null)
			sb.AppendFormat("ZSR Diag >>> {0} {1}  Payload: {2}\n", request.method, request.uri, System.Text.Encoding.UTF8.GetString(request.bytes));
		else
			sb.AppendFormat("ZSR Diag >>> {0} {1}\n", request.method, request.uri);
		foreach (var key in request.headers.Keys) {
			foreach (var val in request.headers.GetAll(key)) {
				sb.AppendFormat("request.header: {0} = {1}\n", key, val);
			}
		}
		if (request != null && request.exception != null)
			sb.AppendFormat("request.exception = {0}\n", request.exception);
		var response = request == null ? null : request.response;
		if (response == null) {
			sb.AppendLine("request.response == null");
		} else {
			sb.AppendFormat("response.Text = {0}\n", response.Text);
			// Raw bytes appear as space-separated hex only when the text is empty, so bytes 0x1F
			// 0x8B show as 1F 8B.
			if (string.IsNullOrEmpty(response.Text))
				sb.AppendFormat("response.Bytes = [{0}]\n", BitConverter.ToString(response.Bytes).Replace('-', ' '));
			if (showResponseHeaders) {
				foreach (var key in response.headers.Keys) {
					foreach (var val in response.headers.GetAll(key)) {
						sb.AppendFormat("response.header: {0} = {1}\n", key, val);
					}
				}
			}
		}
		string st;
		// invokeTrace maps a request to the call-site text recorded for it; requests missing from
		// it add nothing.
		if (invokeTrace != null && invokeTrace.TryGetValue(request, out st))
			sb.AppendFormat("\nOriginating call site (callback call stack is further down):\n{0}", st);
	}
}

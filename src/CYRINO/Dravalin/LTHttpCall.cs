/*
 * Sends one HTTP request per component instance and passes the finished request to a callback.
 * ZGCall sends a JSON body with identity headers taken from the current session.
 * ZGCallEncodedPayload sends a raw form-encoded string, optionally with a token Authorization
 * header. Every header goes through AddHeaderToWWWRequest, which also keeps a lowercase-keyed copy
 * that GetHeaderFromZGCall and wwwRequestDescription read back. A coroutine polls the request each
 * frame and sets finished once it completes; after that both send methods throw, so each further
 * call needs a new instance.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using CYRINO.Dravalin.ZMiniJSON;
using UnityEngine;

namespace CYRINO.Dravalin
{
	public class LTHttpCall : MonoBehaviour 
	{
		/// <summary>
		/// Receives the completed request, or null when there is no session or the network check
		/// reports offline.
		/// </summary>
		public delegate void LTHttpCallback (HTTP.Request wwwRequest);
		/// <summary>
		/// Copy of every header sent, keyed by lowercased name, with values kept in the order they
		/// were added.
		/// </summary>
		private Dictionary<string,List<String>> headersForDescription = new Dictionary<string, List<String>>();
		/// <summary>
		/// Set by WaitForRequest after the response arrives and never cleared, which makes this
		/// instance one-shot.
		/// </summary>
		private bool finished;

		// Use this for initialization
		void Start () {
		}
		
		// Update is called once per frame
		void Update () 
		{
		}

		/// <summary>
		/// Normalizes before storing: a name of " Content-Type " is stored and sent as
		/// "content-type", and the value is trimmed.
		/// </summary>
		private void AddHeaderToWWWRequest (String name, String value, HTTP.Request wwwRequest)
		{
			name = name.ToLower().Trim ();
			value = value.Trim();
			if(!headersForDescription.ContainsKey(name))
			{
				headersForDescription[name] = new List<string>();
			}
			
			headersForDescription[name].Add(value);
			wwwRequest.headers.Add (name, value);
		}

		public IEnumerator WaitForRequest(HTTP.Request wwwRequest, LTHttpCallback callback) 
		{
			// yield return null resumes the coroutine on the next frame, so isDone is checked once
			// per frame.
			while (!wwwRequest.isDone)
			{
				yield return null;
			}
			// Set before the callback runs, so a send attempted from inside the callback already
			// throws.
			finished = true;
			if (callback != null) 
			{
				callback(wwwRequest);
			}
		}

		public void CheckInternetConnection(LTHttpCallback callback)
		{
			// Only the offline case invokes the callback, passing null; when online, nothing is
			// called.
			if (!SVNetStatus.IsOnline()) {
				callback (null);
			} else {
			}
		}

		/// <summary>
		/// Builds a one-line text of the URL, method, recorded headers and body. Headers are looked
		/// up through GetHeaderFromZGCall, which lowercases names, so mixed-case names like
		/// Authorization still match, and headers that were never sent appear empty. The body bytes
		/// are decoded with Encoding.Default.
		/// </summary>
		private string wwwRequestDescription(HTTP.Request wwwRequest)
		{
			String url = String.Empty;
			String method = String.Empty;
			String headers = String.Empty;
			String payloadString = String.Empty;
			url = wwwRequest.uri.AbsoluteUri;
			method = wwwRequest.method;
			headers += "x-authorization-appid: " + GetHeaderFromZGCall("x-authorization-appid")
								+ " x-authorization-zid: " + GetHeaderFromZGCall("x-authorization-zid")
								+ " x-authorization-token: " + GetHeaderFromZGCall("x-authorization-token")
								+ " x-authorization-snid: " + GetHeaderFromZGCall("x-authorization-snid")
								+ " Authorization: " + GetHeaderFromZGCall("Authorization") 
								+ " Content-Type: " + GetHeaderFromZGCall("Content-Type")
								+ " Accept: " + GetHeaderFromZGCall("Accept");
			payloadString = Encoding.Default.GetString(wwwRequest.bytes);
			
			return string.Format("url: {0} method: {1} headers: {2} payloadString: {3}", url, method, headers,payloadString);
		}

		public void ZGCall (string url, Dictionary<string,object> payload = null, string method = "GET", LTHttpCallback callback = null) 
		{
			// Checked first, so a finished instance throws even when there is no session.
			if(finished)
			{
				throw new Exception("Please initiate another LTHttpCall. The current call is already finished");
			}

			DapiClientV2 dapi = DapiClientV2.Singleton;
			LTUsersession sess = dapi.CurrentSessionObject;

			// A missing session is reported through the callback as null rather than thrown, and
			// it is checked before the url.
			if (sess == null) {
				if (callback != null) {
					callback(null);
				}

				return;
			}

			if(url.Length == 0)
			{
				throw new Exception ("Please add a url to call for LTGuilds.");
			}

			string payloadString = string.Empty;
			if (payload != null) 
			{
				payloadString = Json.Serialize(payload);
			}
			// A null payload leaves the string empty, so the request carries a zero-length body.
			byte[] tempBytes = new UTF8Encoding().GetBytes(payloadString);
			HTTP.Request wwwRequest = new HTTP.Request(method, url, tempBytes);
			// The network id enum is cast to int and formatted as decimal text.
			string sessionIdString = string.Format ("{0}", (int)sess.SnId);

			AddHeaderToWWWRequest("x-authorization-appid", LTConstants.AppId, wwwRequest);
			AddHeaderToWWWRequest("x-authorization-zid", sess.Zid.ToString(), wwwRequest);
			AddHeaderToWWWRequest("x-authorization-token", sess.SessionToken, wwwRequest);
			AddHeaderToWWWRequest("x-authorization-snid", sessionIdString, wwwRequest);
			AddHeaderToWWWRequest("Content-Type", "application/json", wwwRequest);
			AddHeaderToWWWRequest("Accept", "application/json", wwwRequest);

			wwwRequest.Send();

			StartCoroutine(WaitForRequest(wwwRequest, callback));
		}

		public void ZGCallEncodedPayload (string url, string payload = null, string method = "GET", LTHttpCallback callback = null, bool hasAuthorization = true) 
		{
			if(finished)
			{
				throw new Exception("Please initiate another LTHttpCall. The current call is already finished");
			}
			
			DapiClientV2 dapi = DapiClientV2.Singleton;
			LTUsersession sess = dapi.CurrentSessionObject;
			
			// With hasAuthorization false, the call proceeds without a session and skips the
			// Authorization header.
			if (hasAuthorization && sess == null) {
				if (callback != null) {
					callback(null);
				}
				
				return;
			}
			
			if(url.Length == 0)
			{
				throw new Exception ("Please add a url to call for LTGuilds.");
			}
			
			string payloadString = string.Empty;
			if (payload != null) 
			{
				payloadString = payload;
			}
			byte[] tempBytes = new UTF8Encoding().GetBytes(payloadString);
			HTTP.Request wwwRequest = new HTTP.Request(method, url, tempBytes);

			if (hasAuthorization) 
			{
				AddHeaderToWWWRequest("Authorization", "Token " + sess.SessionToken, wwwRequest);
			}
			AddHeaderToWWWRequest("Content-Type", "application/x-www-form-urlencoded", wwwRequest);
			AddHeaderToWWWRequest("Accept", "*/*", wwwRequest);
			
			wwwRequest.Send();
			
			StartCoroutine(WaitForRequest(wwwRequest, callback));
		}

		/// <summary>
		/// Same as ZGCallEncodedPayload with hasAuthorization set to false.
		/// </summary>
		public void ZGCallExternalEncodedPayload (string url, string payload = null, string method = "GET", LTHttpCallback callback = null) 
		{
			ZGCallEncodedPayload (url, payload, method, callback, false);
		}

		/// <summary>
		/// Returns the first value recorded for the lowercased, trimmed name, or an empty string if
		/// none was added.
		/// </summary>
		public string GetHeaderFromZGCall(string name)
		{
			name = name.ToLower().Trim();
			if(!headersForDescription.ContainsKey(name))
			{
				return string.Empty;
			}
			return headersForDescription[name][0];
		}
	}
}

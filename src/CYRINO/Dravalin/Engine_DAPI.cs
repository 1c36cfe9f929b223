/*
 * Queues remote API calls, groups them into batches and posts each batch as one JSON web request,
 * then passes each call its own result. Callers add calls to the DapiClientV2 singleton's queue.
 * Every DapiRequestFlushInterval seconds a net status check is forced, and the next connection
 * update runs CheckInternetConnectionAndFlush. When online, that reloads calls saved to disk, asks
 * each queued call through Update and CanSendNow whether it may go, merges track.logCount calls
 * into track.logMultiCount and sends the groups as DapiRequestV2 objects with a context token.
 * When offline, calls in two tracking categories are appended to text files and the rest are
 * failed at once; DAPICallV2_Track calls also wait for a player identity and requeue themselves
 * with a growing delay on error responses.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections.Generic;
using CYRINO.Dravalin;
using CYRINO.Dravalin.Notifications;
using CYRINO.Dravalin.ZLocalization;

namespace CYRINO.Dravalin
{
	/// <summary>
	/// A tracking call that fills in its zid before sending and holds back until the client has a
	/// player. On an error response it retries through the client's queue before the caller's
	/// callback sees anything.
	/// </summary>
	public class DAPICallV2_Track : DapiCallV2 
	{
		public string Zid = string.Empty;
		/// <summary>
		/// Defaults passed to LTUtil.GetOrDefault for the runtime keys StatsCallMaxRetries and
		/// StatsCallRetryIntervalInc.
		/// </summary>
		private static int MAX_RETRY = 5;
		private static int RETRY_INTERVAL_INC = 10;
		
		/// <summary>
		/// Set in Update; while it is null, CallbackInterceptor cannot requeue and passes errors
		/// straight to the caller.
		/// </summary>
		private DapiClientV2 client;
		/// <summary>
		/// The caller's callback; the base Callback property points at CallbackInterceptor instead,
		/// so every response passes the retry check first.
		/// </summary>
		private DapiResponseCallback callback;
		public DAPICallV2_Track( string methodName, Dictionary<string, object> arguments, string category, DapiResponseCallback callback)
			: base( methodName,  arguments,  category,  null)
		{
			this.Callback = CallbackInterceptor;
			this.callback = callback;
		}
		
		private void CallbackInterceptor(DapiResponse response)
		{
			int maxRetryCount = LTUtil.GetOrDefault(SVZRuntime.Current, "StatsCallMaxRetries", MAX_RETRY);
			// Retries only while the response is an error, Update has given this call a client,
			// and fewer than maxRetryCount retries were made; with the default 5, the sixth error
			// reaches the caller.
			if( response.Error &&
				client != null &&
				this.RetryCount < maxRetryCount)
			{
				++this.RetryCount;
				// The delay grows linearly with the attempt count: with the default increment of
				// 10, the first retry waits 10, the second 20 and the fifth 50 on the
				// SVTime.CurrentUnix clock, and CanSendNow holds the call until then.
				this.NextRetryTimeStamp = SVTime.CurrentUnix() + LTUtil.GetOrDefault(SVZRuntime.Current, "StatsCallRetryIntervalInc", RETRY_INTERVAL_INC) * this.RetryCount;
				
				// Puts this same call back into the client's queue without flushing, so a later
				// CheckInternetConnectionAndFlush sends it; the caller gets no callback for this
				// attempt.
				client.Call(this, false);
				return;
			} 
			
			if( callback != null )
			{
				callback(response);
			}
			
		}		
		
		public override bool CanSendNow( DapiClientV2 client)
		{
			// A retry time still in the future blocks sending whatever the identity;
			// NextRetryTimeStamp stays 0 until the first retry.
			if(this.NextRetryTimeStamp > SVTime.CurrentUnix())
			{
				return false;
			}
			
			// Also needs a positive client Zid, so a user session must be set, a PlayerId that is
			// neither empty nor "0", and a Zid already filled in by Update.
			return (client != null && client.Zid > 0 && !string.IsNullOrEmpty(client.PlayerId) && client.PlayerId != "0" && Zid != string.Empty);
		}
		
		/// <summary>
		/// Runs before every CanSendNow during a flush, so the zid can appear once a session
		/// exists.
		/// </summary>
		public override void Update( DapiClientV2 client)
		{
			this.client = client;
			
			// A non-empty zid given by the caller or restored from disk is kept, and nothing else
			// is changed.
			if( Arguments.ContainsKey("zid") )
			{
				Zid = Convert.ToString(Arguments["zid"]);
				if( Zid != string.Empty)
				{
					return;
				}
			}
			
			// Without a usable zid, a Facebook session with a user id is preferred, and
			// overrideSnid is set to the Facebook network number as a string.
			LTUsersession session = LTUsersessionManager.Singleton.GetSession(ZDKSNID.Facebook, false);
			
			if(session != null && !string.IsNullOrEmpty(session.UserId))
			{
				Zid = session.UserId;
				Arguments["zid"] = session.UserId;
				Arguments["overrideSnid"] = Convert.ToString( (int)ZDKSNID.Facebook );
			}
			else if(client.Zid != -1)
			{
				Zid = client.Zid.ToString();
				Arguments["zid"] = client.Zid.ToString();
			}			
			
		}
		
	}
	
	/// <summary>
	/// A plain queued call holding a method name, an argument map, a category and retry bookkeeping
	/// used by subclasses. The base version can always be sent and does nothing in Update.
	/// </summary>
	public class DapiCallV2
	{
		public Dictionary<string, object> Arguments { get; protected set; }
		public DapiResponseCallback Callback { get; protected set; }
		/// <summary>
		/// Calls in the categories ztrackCallsToBeSavedOffline and ztrackCallsToBeTempSavedOffline
		/// are written to disk when offline; calls in any other category are failed instead.
		/// </summary>
		public string Category { get; set; }
		public int RetryCount { get; set; }
		public long NextRetryTimeStamp { get; set; }
		public string MethodName { get; protected set; }
		
	    public DapiCallV2(string methodName, Dictionary<string, object> arguments, string category, DapiResponseCallback callback)
	    {
	        this.MethodName = methodName;
	        this.Arguments = arguments;
	        this.Category = category;
	        this.Callback = callback;
			this.RetryCount = 0;
			this.NextRetryTimeStamp = 0;
	    }
		
		public virtual bool CanSendNow( DapiClientV2 client)
		{
			return true;
		}
		
		public virtual void Update( DapiClientV2 client)
		{

		}
	}
	
	/// <summary>
	/// Singleton client that owns the call queue, the auth context and the requests in flight.
	/// </summary>
	public class DapiClientV2
	{		
		private static DapiClientV2 instance;
		private string appSecret;
		/// <summary>
		/// Next time Update schedules a connection check; it starts at DateTime's default value, so
		/// the first frame schedules one.
		/// </summary>
		private DateTime nextFlush;
		/// <summary>
		/// Calls waiting to be sent; a flush removes the sendable ones, and going offline replaces
		/// the whole list.
		/// </summary>
		private List<DapiCallV2> batchedDapiCalls = new List<DapiCallV2>(0);
		private List<DapiRequestV2> inProgressRequests = new List<DapiRequestV2>(0);
		/// <summary>
		/// Default number of calls per request, which the runtime key MaxCallsOneBatch can
		/// override.
		/// </summary>
		private static int MAX_CALLS_ONE_BATCH = 100;
		
		/// <summary>
		/// Default cap, which DapiBatchLimitStats can override, on how many calls tempsave.txt may
		/// count before it is discarded.
		/// </summary>
		private const int kDapiCallsToBatch = 2000;
		/// <summary>
		/// Runtime key and default for how many track.logCount entries go into one
		/// track.logMultiCount call.
		/// </summary>
		public const string LOGMULTICOUNT_LIMIT_RUNTIME_KEY = "LogMultiCountLimit";
		public const int LOGMULTICOUNT_LIMIT_DEFAULT = 100;
		
		public  static float DapiRequestFlushInterval = 5f;
		
		public enum DapiContext
		{
			Public,
			User,
			App,
		}
		
		public LTUsersession CurrentSessionObject {get; protected set;}
		public DapiContext Context {get; protected set;}
		public int NumInProgressRequests {get{return inProgressRequests == null ? 0 : inProgressRequests.Count;}}
		/// <summary>
		/// -1 means no user session; DAPICallV2_Track treats any value not above 0 as not ready.
		/// </summary>
		public long Zid{get{return CurrentSessionObject == null ? -1 : CurrentSessionObject.Zid;}}
		
		public string PlayerId{get{return CurrentSessionObject == null ? null : CurrentSessionObject.PlayerId;}}
		
		/// <summary>
		/// Sent as the v field of every request.
		/// </summary>
		public string Version {get{return "1.2";}}
		

		/// <summary>
		/// PlayerPrefs keys counting the calls stored in save.txt and tempsave.txt; both reset to 0
		/// when their file is read back.
		/// </summary>
		private static string saveStatsTrackerKey = "saveStatsTrackerKey";
		private static string tempSaveStatsTrackerKey = "tempSaveStatsTrackerKey";
				
		/// <summary>
		/// Both files sit under Application.persistentDataPath and hold one JSON array of saved
		/// calls per line.
		/// </summary>
		public string QueuedSaveStatsFilePath
		{
			get
			{
				return string.Format("{0}/save.txt",Application.persistentDataPath);				
			}
		}	

		public string QueuedTempSaveStatsFilePath
		{
			get
			{
				return string.Format("{0}/tempsave.txt",Application.persistentDataPath);				
			}
		}				
		
	    public static DapiClientV2 Singleton
	    {
	        get
	        {
	            if (instance == null)
	            {
	                instance = new DapiClientV2();
	            }
	            
	            return instance;
	        }
	    }
		
		/// <summary>
		/// Starts in Public context and registers Update to run every frame through
		/// DRAVALINComponent.PerFrameUpdate.
		/// </summary>
		public DapiClientV2()
		{
			this.Context = DapiContext.Public;
			DRAVALINComponent.PerFrameUpdate +=  () => Update();
		}

		private void OnGetLatestNetStatus()
		{			
			// Unsubscribes itself first, so each subscription made in Update triggers only one
			// flush.
			SVEngineNotifications.ConnectionUpdated -= OnGetLatestNetStatus;
			
			CheckInternetConnectionAndFlush();			
		}			
		
	    /// <summary>
	    /// Builds the auth token for the current context. Public gives null. User reads
	    /// CurrentSessionObject and throws if it is null; App leaves out the network without one.
	    /// </summary>
	    public Dictionary<string, object> BuildToken()
	    { 
	        Dictionary<string, object> token = null;
	        switch (this.Context)
	        {
	            case DapiContext.Public:
	                return token;
	            case DapiContext.User:
					if (CurrentSessionObject.SessionToken.Length == 0)
	                {
	                    throw new Exception ("Please authenticate with DAPI by registering your device before calling usercontext based dapi calls.");
	                }
			        
					// Token keys are a for the app id (empty when unset), n for the network
					// number, u for the Zid and s for the session secret.
					token = new Dictionary<string, object>();
					token.Add("a", LTConstants.AppId == null ? string.Empty : LTConstants.AppId);
					token.Add("n", (int)CurrentSessionObject.SnId);
					token.Add( "u", CurrentSessionObject.Zid);					
					
					// For Facebook the secret is sent as an object holding access_token rather
					// than as a bare string.
					if (CurrentSessionObject.SnId == ZDKSNID.Facebook)
					{
						Dictionary<string, string> fbSecret = new Dictionary<string, string>();
						fbSecret.Add("access_token", CurrentSessionObject.SessionToken);
						token.Add("s", fbSecret);
						return token;
					}

					token.Add("s", CurrentSessionObject.SessionToken);
					
            	    return token;
	            case DapiContext.App:
	                token = new Dictionary<string, object>();
					
					token.Add("a", LTConstants.AppId == null ? string.Empty : LTConstants.AppId);

					// The network goes in only when a session happens to exist; the secret comes
					// from SetToAppContext.
					if (CurrentSessionObject != null)
						token.Add("n", (int)CurrentSessionObject.SnId);
	                token.Add("as", appSecret);
	                return token;
	        }
			
			return token;
	    }
		
	    /// <summary>
	    /// Queues a call that is already built. With sendImmediately the whole queue is flushed now
	    /// instead of at the next scheduled check, and only calls whose CanSendNow allows it go
	    /// out.
	    /// </summary>
	    public void Call(DapiCallV2 call, bool sendImmediately)
	    {		
			this.batchedDapiCalls.Add(call);
			
			if(sendImmediately)
				CheckInternetConnectionAndFlush();
			
	    }
	
	    [System.ObsoleteAttribute("Use CallImmediate, CallBatched, or Call with the sendImmediately parameter to make your code more clear.")]	
	    public void Call(string method, Dictionary<string, object> arguments, DapiResponseCallback callback)
	    {
	        Call(method, string.Empty, arguments, false, callback);
	    }

	    [System.ObsoleteAttribute("Use Call with the sendImmediately parameter to make your code more clear.")]		
	    public void Call(string method, string callCategory, Dictionary<string, object> arguments, DapiResponseCallback callback)
	    {
	        Call(method, callCategory, arguments, false, callback);
	    }
		
	    /// <summary>
	    /// Wraps the arguments in a base DapiCallV2, so no zid filling or retry applies to it.
	    /// </summary>
	    public void Call(string method, string callCategory, Dictionary<string, object> arguments, bool sendImmediately, DapiResponseCallback callback)
		{
			DapiCallV2 call = new DapiCallV2(method, arguments, callCategory, callback);
			this.batchedDapiCalls.Add(call);
			if(sendImmediately)
				CheckInternetConnectionAndFlush();
		}
	    
		public void CallBatched(string method, Dictionary<string, object> arguments, DapiResponseCallback callback)
	    {
	        Call(method, string.Empty, arguments, false, callback);
		}
		
		public void CallImmediate(string method, Dictionary<string, object> arguments, DapiResponseCallback callback)
	    {
	        Call(method, string.Empty, arguments, true, callback);
		}
		
		/// <summary>
		/// Each line is one JSON array written by SaveQueuedStatsToNonvolatileStorage, and each
		/// entry is rebuilt as a DAPICallV2_Track that keeps its saved retry count and category.
		/// Any exception, such as a missing name or arguments key, skips the remaining lines, but
		/// calls queued before it stay queued.
		/// </summary>
		private void AddQueuedStatsToBatchedCalls(string[] lines)
		{
			try
			{
				foreach (string line in lines)
				{
					object deserialOutput = CYRINO.Dravalin.ZMiniJSON.Json.Deserialize(line);
					List<object> copiedBatchedCalls = deserialOutput as List<object>;
						
					if (copiedBatchedCalls != null)
					{
						foreach (var call in copiedBatchedCalls)
						{
							var callDict = call as Dictionary<string, object>;
							if (callDict != null)
							{
								string method = callDict["name"].ToString();
								var args = (Dictionary<string, object>)callDict["arguments"];
								int retryCount = LTUtil.GetOrDefault<int>(callDict, "retryCount", 0);
								string callCategory = LTUtil.GetOrDefault<string>(callDict, "category", string.Empty);
								
								// With a null callback the interceptor still retries, but after
								// the last attempt nobody is notified.
								DAPICallV2_Track dapiCall = new DAPICallV2_Track(method, args, string.Empty, null);
								dapiCall.RetryCount = retryCount;
								dapiCall.Category = callCategory;

								bool sendImmediately = false;
								Call(dapiCall, sendImmediately);
							}
						}				
					}						
				}							
			}
			catch (Exception)
			{
				return;
			}					
		}
		
		public void CheckInternetConnectionAndFlush()
		{
			if (SVNetStatus.IsOnline())
			{
				string hostFile = QueuedSaveStatsFilePath;
				string tempFile = QueuedTempSaveStatsFilePath;
				
				// Saved files are read back only while a user session is set; without one they
				// stay on disk for a later flush.
				if (CurrentSessionObject != null)
				{
					//retrieve queued stats saved in save.txt
					if (IsDataExisted(hostFile))
					{
						string[] lines = GetDataContents(hostFile);
						
						if (lines != null && lines.Length > 0)
						{
							AddQueuedStatsToBatchedCalls(lines);
						}
						
						// The file is deleted even when reading or parsing failed, and its
						// PlayerPrefs counter is reset.
						DeleteData(hostFile);
						PlayerPrefs.SetInt(saveStatsTrackerKey, 0);
						PlayerPrefs.Save();
					}
					
					//retrieve queued stat saved in tempsave.txt
					if (IsDataExisted (tempFile)) 
					{
						string[] lines = GetDataContents (tempFile);

						if (lines != null && lines.Length > 0) 
						{
							AddQueuedStatsToBatchedCalls (lines);
						}
						DeleteData ( tempFile );
						PlayerPrefs.SetInt(tempSaveStatsTrackerKey, 0);
						PlayerPrefs.Save();
					}
				}
				
				
				int maxCallsPerBatch = LTUtil.GetOrDefault<int>(SVZRuntime.Current, "MaxCallsOneBatch", MAX_CALLS_ONE_BATCH);
				
				List<DapiCallV2> callsReady = null;		
				// Walks the queue once, calling Update and then CanSendNow on each call. Ready
				// calls move into callsReady, and --i makes the next pass look at the element that
				// slid into the removed slot. Example: with a batch size of 100 and 250 ready
				// calls, two requests of 100 go out inside the loop and the last 50 go at the end.
				for(int i = 0; i < batchedDapiCalls.Count; ++i)
				{			
					DapiCallV2 current = batchedDapiCalls[i];
					
					current.Update(this);
					
					if( current.CanSendNow(this) )
					{
						if( callsReady == null)
						{
							callsReady = new List<DapiCallV2>(0);
						}
						
						callsReady.Add(current);
						batchedDapiCalls.RemoveAt(i);
						--i;
						
						if( callsReady.Count >= maxCallsPerBatch)
						{							
							SendDapiRequest( callsReady);
							callsReady = null;
						}
					}
					
				}
				
				// Sends the remainder; SendDapiRequest ignores a null or empty list.
				SendDapiRequest( callsReady);		
				
			} 
			else
			{
				// When offline, the queue is emptied to disk or failed, so nothing stays in memory
				// until the next check.
				SaveQueuedStatsToNonvolatileStorage();
			}		
		}
		
		/**
		 * Convert all 'track.logCount' dapicalls and requests into 'track.logMultiCount' dapi call and request
		 * */
		public List<DapiCallV2> ConvertToMultiLogCount(List<DapiCallV2> calls)
		{
			List<object> logCountCalls = new List<object>();
			List<DapiCallV2> newCallList = new List<DapiCallV2>();
			List<DapiResponseCallback> callbacks = new List<DapiResponseCallback>();
			DapiCallV2 logMultiCountCall = null;
			int logCountCallsLimit = LTUtil.GetOrDefault(SVZRuntime.Current, LOGMULTICOUNT_LIMIT_RUNTIME_KEY, LOGMULTICOUNT_LIMIT_DEFAULT);
			string clientId = string.Empty;
			string zid = string.Empty;
			string category = string.Empty;
			string overrideSnid = string.Empty;
			int convertCount = 0;
			foreach (DapiCallV2 call in calls) 
			{
				bool valid = false;
				if (call != null && call.Arguments != null && call.Arguments.ContainsKey("zid") && call.Arguments.ContainsKey("clientId")) {
					if (string.IsNullOrEmpty(zid)) {
						zid = call.Arguments["zid"] as string;
						if (call.Arguments["clientId"] != null) {
							clientId = call.Arguments["clientId"].ToString();
						}
						category = call.Category;
						if (call.Arguments.ContainsKey("overrideSnid")) {
							overrideSnid = call.Arguments["overrideSnid"] as string;
						}
					}
					if (string.Compare(call.MethodName, "track.logCount", true) == 0 && call.Arguments["zid"] as string == zid) {
						valid = true;
					}
				}
				if (valid) {
					Dictionary<string, object> logCount = new Dictionary<string, object>();
					foreach (KeyValuePair<string, object> entry in call.Arguments) {
						if (entry.Key != "zid" && entry.Key != "clientId" && entry.Key != "overrideSnid") {
							logCount[entry.Key] = entry.Value;
						}
					}
					logCountCalls.Add(logCount);
					callbacks.Add(call.Callback);
					convertCount++;
				} else {
					newCallList.Add(call);
				}
				
				if (logCountCalls.Count >= logCountCallsLimit) {
					logMultiCountCall = CreateLogMultiCount(logCountCalls, zid, clientId, overrideSnid, category, callbacks);
					newCallList.Add(logMultiCountCall);
					logCountCalls = new List<object>();
					callbacks = new List<DapiResponseCallback>();
					zid = string.Empty;
				}
				
			}
			
			if (logCountCalls.Count > 0) {
				logMultiCountCall = CreateLogMultiCount(logCountCalls, zid, clientId, overrideSnid, category, callbacks);
				newCallList.Add(logMultiCountCall);
			}
			
			// When nothing was converted, the original list object is returned unchanged.
			if (convertCount > 0) {
				return newCallList;
			} else {
				return calls;
			}
		}
		
		public DapiCallV2 CreateLogMultiCount (List<object> logCountCalls, string zid, string clientId, string overrideSnid, string category, List<DapiResponseCallback> callbacks)
		{
			Dictionary<string, object> logMultiCountArgs = new Dictionary<string, object>();
			logMultiCountArgs.Add("zid", zid);
			logMultiCountArgs.Add("clientId", clientId);
			// overrideSnid is sent only when the group had one.
			if (string.IsNullOrEmpty(overrideSnid) == false) {
				logMultiCountArgs.Add("overrideSnid", overrideSnid);
			}
			logMultiCountArgs.Add("logs", logCountCalls);
			// The merged call's single response is handed to each original callback in turn, so
			// they all see the same response.
			return new DapiCallV2("track.logMultiCount", logMultiCountArgs, category, delegate(DapiResponse response) {
				if (callbacks != null) {
					foreach (DapiResponseCallback handler in callbacks) {
						if (handler != null) {
							handler(response);
						}
					}
				}
			});
		}
		
	    public void SetToAppContext( string secret )
	    {
	        // Keeps any existing session, which BuildToken then uses for the network field.
	        this.Context = DapiContext.App;
	        this.appSecret = secret;
	    }
	
	    public void SetToPublic()
	    {
	        this.Context = DapiContext.Public;
			// Clearing the session makes Zid -1, so DAPICallV2_Track calls stay queued.
			CurrentSessionObject = null;
	    }
	
		/// <summary>
		/// Sets to user session context.
		/// You need to have a user session object to be able to set to User Session Context.
		/// This can be a user session object from a new registration.
		/// 
		/// To retrieve a user session object of an existing user, call LTUsersessionManager.Singleton.GetSession
		/// Parameter: Network Id or Platform Id of the user to retrieve
		/// 
		/// </summary>
		/// <param name="currSession">Curr session.</param>
	    public void SetToUserContext( LTUsersession currSession )
	    {
	        this.Context = DapiContext.User;
			this.CurrentSessionObject = currSession;
	    }
		
		/// <summary>
		/// Called every frame. It does not flush itself; it arranges one flush after the next
		/// connection update.
		/// </summary>
		public void Update()
		{
			// In a specific frequency that you can defined add queued batch calls for processing
			if (DateTime.Now >= nextFlush) {
				//wait for the next flush schedule (after DapiRequestFlushInterval seconds)
				nextFlush = DateTime.Now.AddSeconds (DapiRequestFlushInterval);
				
				// upon processing, force net status check without waiting for the schedule (when player is offline)
				SVNetStatus.CheckNow = true;
				
				//upon detecting online, check if there is queued stats to sent
				SVEngineNotifications.ConnectionUpdated += OnGetLatestNetStatus;					
			}
		}

		/// <summary>
		/// Builds a map from alternating key and value arguments. An odd count throws, and a
		/// repeated key makes Dictionary.Add throw. DateTime values become dd/MM/yyyy HH:mm:ss
		/// strings.
		/// </summary>
		public static Dictionary<string, object> ParamsToHash(params object[] args)
		{
			Dictionary<string, object> result = new Dictionary<string, object>();
			for (var i = 0; i < args.Length; i += 2)
			{
				if (i + 1 >= args.Length)
				{
					throw new Exception("Incorrect params sent, params should come in the format: key1 , value1, key2, value2, ...");
				}
				string key = args[i].ToString();
				object value = args[i + 1];
				if (value is DateTime)
				{
					value = ((DateTime)value).ToString("dd/MM/yyyy HH:mm:ss");
				}
				
				result.Add(key, value);
			}
			
			return result;
		}
		
		public void RemoveInProgressRequest(DapiRequestV2 dr)
		{
			if (this.inProgressRequests != null && this.inProgressRequests.Contains(dr)) {
				this.inProgressRequests.Remove(dr);
			}
		}
		
		public void SaveQueuedStatsToNonvolatileStorage()
		{
			
			string hostFile = QueuedSaveStatsFilePath;
			string tempFile = QueuedTempSaveStatsFilePath;
			List<DapiCallV2> copiedBatchedCalls = batchedDapiCalls;
			// Takes the whole queue and leaves an empty one in its place, so calls added during
			// the save go to the new list.
			batchedDapiCalls = new List<DapiCallV2>(0);
			
			if (copiedBatchedCalls.Count > 0)
			{
				List<Dictionary<string, object>> queueStatsList = new List<Dictionary<string, object>>(0);
				List<Dictionary<string, object>> queueTempSaveStatsList = new List<Dictionary<string, object>>(0);		

				foreach (DapiCallV2 call in copiedBatchedCalls)
				{
					if (call.Category == "ztrackCallsToBeSavedOffline")
					{
						Dictionary<string, object> dict = new Dictionary<string, object>();
						dict.Add("name", call.MethodName);
						dict.Add("arguments", call.Arguments);
						dict.Add("retryCount", call.RetryCount);
						dict.Add("category", call.Category);						
						queueStatsList.Add(dict);							
					}
					else if (call.Category == "ztrackCallsToBeTempSavedOffline")
					{
						Dictionary<string, object> dict = new Dictionary<string, object>();
						dict.Add("name", call.MethodName);
						dict.Add("arguments", call.Arguments);
						dict.Add("retryCount", call.RetryCount);
						dict.Add("category", call.Category);						
						queueTempSaveStatsList.Add(dict);						
					}
					else
					{ 
						if (call.Callback != null )
						{
							// Calls that cannot be stored are answered once with a connection
							// error and then dropped.
							DapiResponse dapiResponse = new DapiResponse("No internet connection found.", "Internet connection error", null);
							call.Callback (dapiResponse);
						}
					}
				}
				
				//save queued stats
				if (queueStatsList.Count > 0)
				{						
					string json = CYRINO.Dravalin.ZMiniJSON.Json.Serialize(queueStatsList);
					// Each batch is added as one more line, so earlier offline batches stay
					// until they are sent.
					if (WriteDataContents(json, hostFile))
					{
						int currCount = PlayerPrefs.GetInt(saveStatsTrackerKey, 0);
						// This counter grows by the number of calls written and has no cap for
						// save.txt.
						int saveStatsCount = currCount + queueStatsList.Count;			
						PlayerPrefs.SetInt (saveStatsTrackerKey, saveStatsCount);
					}
				}
				
				//save queued stats - temp save
				if (queueTempSaveStatsList.Count > 0)
				{				
					int tempSavedStatsCount = PlayerPrefs.GetInt(tempSaveStatsTrackerKey, 0);
					
					int maxStats = LTUtil.GetOrDefault<int>(SVZRuntime.Current, "DapiBatchLimitStats", kDapiCallsToBatch);
										
					// When the counter has reached the cap, the whole temp file is discarded, an
					// offline_loststats milestone is logged and the new batch starts a fresh
					// count. Example: a counter of 2000 under the default cap plus 5 new calls
					// leaves a file of 5 calls and a counter of 5.
					if (tempSavedStatsCount >= maxStats)
					{
						if (IsDataExisted (tempFile)) 
						{
							DeleteData(tempFile);
						}
						
						tempSavedStatsCount = 0;
						
						Dictionary<string, object> logticket = new Dictionary<string, object>();
						logticket["milestone"] = "offline_loststats";
						logticket["value"] = "1";
						if (LTTrack.Singleton != null)
						{
							LTTrack.Singleton.LogMilestone(logticket);
						}									
					}
					
					//continue saving
					string json = CYRINO.Dravalin.ZMiniJSON.Json.Serialize(queueTempSaveStatsList);

					if (WriteDataContents(json, tempFile))
					{
						int saveStatsCount = tempSavedStatsCount + queueTempSaveStatsList.Count;
						PlayerPrefs.SetInt (tempSaveStatsTrackerKey, saveStatsCount);
					}
				}				
				
				// One PlayerPrefs.Save covers both counters.
				PlayerPrefs.Save();
				
				queueStatsList.Clear();
				queueTempSaveStatsList.Clear();
			}
			
		}
		
		/// <summary>
		/// Merges logCount calls, builds the token for the current context, starts the request and
		/// keeps it until it reports back. BuildToken can throw here in User context when the
		/// session token is empty.
		/// </summary>
		private void SendDapiRequest(List<DapiCallV2> calls)
		{
			
			if (calls != null && calls.Count > 0)
			{
				calls = ConvertToMultiLogCount(calls);
				DapiRequestV2 newReq = new DapiRequestV2(calls, this.BuildToken(), this.Version);
				newReq.Start();				
				this.inProgressRequests.Add(newReq);				
			}
		}
		
		/// <summary>
		/// Save the queued data to a text file.
		/// </summary>		
		private bool WriteDataContents(string contents, string dataPath)
		{
			try
			{
				// The trailing newline keeps one JSON batch per line for GetDataContents; any I/O
				// failure returns false, so the counter is left unchanged.
				File.AppendAllText(dataPath, contents + "\n");
				return true;
			}
			catch(Exception)
			{
				return false;
			}		
		}
		
		private string[] GetDataContents(string dataPath)
		{
			try
			{
				// Returns null on any read failure, and callers treat null like an empty file.
				return File.ReadAllLines(dataPath);
			}
			catch(Exception)
			{
				return null;
			}		
		}	
		
		private void DeleteData(string dataPath)
		{
			File.Delete(dataPath);
		}		
		
		private bool IsDataExisted(string dataPath)
		{
			return File.Exists(dataPath);
		}				
	}
	
	/// <summary>
	/// One HTTP post for a batch of calls; results are matched back to the calls by position.
	/// </summary>
	public class DapiRequestV2
	{

		IWebRequest webRequest;
		List<DapiCallV2> batchedCallStore;		
		
		public bool hasFinished {get; private set;}
		
		public DapiRequestV2(List<DapiCallV2> v2calls, Dictionary<string, object> token, string apiVersion)
		{
			hasFinished = false;
			// Kept so OnResponse can answer the calls, and cleared once a response is handled.
			batchedCallStore = v2calls;
			
			// The payload puts the token under t when there is one and lists each call under c as
			// m (method) and al (arguments). It is serialized to JSON under p, next to the version
			// under v.
			Dictionary<string, object> packedParameters = new Dictionary<string, object>();
			
			if( token != null)
			{
				packedParameters.Add("t", token);
			}
			
			List<object> callsMap = new List<object>(v2calls.Count);
			foreach(DapiCallV2 call in v2calls)
			{
				Dictionary<string, object> callMap = new Dictionary<string, object>();
				callMap.Add("m", call.MethodName);
				callMap.Add("al", call.Arguments);
				
				callsMap.Add(callMap);
			}
			
			packedParameters.Add("c", callsMap);
			
			Dictionary<string, string> dapiData = new Dictionary<string, string>();
			
			dapiData["v"] = apiVersion;
			dapiData["p"] = ZMiniJSON.Json.Serialize(packedParameters);

			// The request is only created here; Start sends it.
			webRequest = WebService.CreateRequest(LTConstants.DapiUrl, dapiData, OnResponse);
		}
		
		public void Start()
		{
			if(!hasFinished)
				webRequest.Send();
		}
		
		/// <summary>
		/// Answers every call in the batch with the same error; for DAPICallV2_Track calls this
		/// reaches CallbackInterceptor, which may requeue them.
		/// </summary>
		void EverythingFailed(string errorMessage)
		{
			foreach(DapiCallV2 call in batchedCallStore)
			{
				if( call.Callback != null)
				{
					call.Callback(new DapiResponse(errorMessage, "0", null));
				}
			}
		}
		
		void OnResponse(IWebRequest webRequest, IWebResponse webResponse)
		{
			string error = null;
			
			// A transport error, text that does not decode to a JSON object, an error key, or a
			// missing or empty calls list each fail the whole batch.
			if(webResponse.Error != null && webResponse.Error != "")
			{
				error = webResponse.Error;
				EverythingFailed(error);
			}
			else
			{
				Dictionary<string, object> responses;
				
				// Decode the reponse
				try
				{
					responses = (Dictionary<string, object>)ZMiniJSON.Json.Deserialize(webResponse.Text);
				}
				catch(Exception)
				{				
					responses = null;
				}
				
				if( responses == null)
				{
					EverythingFailed("corrupt response");
				}
				else if( responses.ContainsKey("error") )
				{
					EverythingFailed("error");
				}
				else
				{
					List<object> calls;
					if(!responses.ContainsKey("calls") || !(responses["calls"] is List<object>) || (calls = (List<object>)responses["calls"]).Count <= 0)
					{
						EverythingFailed("corrupt response");
					}
					else
					{
						// The i-th result goes to the i-th stored call, so the server's order must
						// follow the c list that was sent.
						for(int i = 0; i < calls.Count; ++i)
						{
							DapiCallV2 call = batchedCallStore[i];
							DapiResponse dapiResponse = new DapiResponse((Dictionary<string, object>)calls[i]);
							
							if(call.Callback != null)
								call.Callback(dapiResponse);
						}						
					}
				}
				
			}
			// Runs on every path after the callbacks, ending with this request being removed from
			// the singleton's in-progress list.
			batchedCallStore.Clear();
			hasFinished = true;	
			
			DapiClientV2.Singleton.RemoveInProgressRequest(this);
		}
	}
}

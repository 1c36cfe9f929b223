/*
 * Sends blob-storage requests over HTTP, one Unity coroutine per request, and reports each outcome
 * through the caller's success or error callback. The public Get, Save, Create and Delete methods
 * build a nested Operation subclass, then SetupOperation and AddOperation attach the blob name,
 * callbacks and headers, stamp a deadline and start Operation.Perform. Perform builds a JSON body,
 * adds an MD5 checksum of the shared secret plus that body, sends it, and routes the reply through
 * HandleRawResponse, which writes CAS values into the manager's per-zid table that later set
 * requests read back. Update sweeps the active set about once a second, dropping finished
 * operations and timing out overdue ones. Initialization runs at startup once a session exists,
 * and operations added before that fail at once.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Security.Cryptography;
using System.Text;
using CYRINO.Dravalin;

public class MobileStorageManager : MonoBehaviour
{
	private const string kLogGroup = "MobileStorageManager";
	private const string kLogGroupDiag = "MobileStorageManager (Extra Diagnostics)";
	
	/// <summary>
	/// Set only by Reset; AddOperation rejects every operation while it is false.
	/// </summary>
	public bool IsInitialized { get; private set; }

	/// <summary>
	/// Added to DateTime.Now when an operation is queued, giving a 15 s deadline; Update checks
	/// about once a second, so the timeout can fire up to about a second late.
	/// </summary>
	public const int TimeoutTimeInMs = 15000;

	/// <summary>
	/// CommSecret starts with this value and keeps it unless Initialize receives a longer-enough
	/// secret; the startup paths pass this same constant.
	/// </summary>
	private const string DEFAULT_SECRET = "YOUR_COMM_SECRET_HERE";
	/// <summary>
	/// Initialize ignores a shorter secret and keeps whatever CommSecret already held.
	/// </summary>
	private const int MIN_SECRET_LENGTH = 10;
		
	/// <summary>
	/// Used as a URL path segment and as BlobType, which OnOpErrorCasOOS compares against.
	/// </summary>
	private const string BLOBTYPE_BLOB = "blob";
	private const string BLOBTYPE_APPENDBLOB = "appendBlob";

	public const string OP_COMPLETE = "complete";
	public const string OP_ERROR_TIMEOUT = "errorTimeout";	
	public const string OP_ERROR_SESSION_INVALID = "errorSessionInvalid";
	public const string OP_ERROR_SESSION_EXPIRED = "errorSessionExpired";
	public const string OP_ERROR_BLOB_SAVE = "errorBlobSave";
	public const string OP_ERROR_RESPONSE_CORRUPTED = "errorResponseCorrupted";
	public const string OP_ERROR_CAS_OOS = "errorCasOOS";
	public const string OP_ERROR = "error";

	/// <summary>
	/// Codes are compared as strings against the response's status_code field; "1.0" is the only
	/// value HandleRawResponse treats as success.
	/// </summary>
	public const string STATUSCODE_SUCCESS			= "1.0";
	public const string STATUSCODE_FAILURE			= "0.0";
	public const string STATUSCODE_FAILURE_AUTH		= "2.0";
	public const string STATUSCODE_FAILURE_AUTH_APP_ID = "2.4";
	public const string STATUSCODE_FAILURE_AUTH_SECRET = "2.5";
	public const string STATUSCODE_FAILURE_AUTH_TOKENEXPIRE = "2.3";
	public const string STATUSCODE_FAILURE_ACCESS	= "3.0";
	public const string STATUSCODE_FAILURE_BLOB_OPERATION	= "4.0";
	public const string STATUSCODE_FAILURE_TIMEOUT = "10.0";
	public const string STATUSCODE_FAILURE_MAXTIMEOUT = "10.1";
	public const string STATUSCODE_FAILURE_HTTP_RESPONSENULL = "11.0";

	/// <summary>
	/// Assigned by the constructor and cleared in OnDestroy.
	/// </summary>
	public static MobileStorageManager Instance;

	private string AppId;
	private string DapiToken;
	private string StorageUrl;
	
	/// <summary>
	/// OnError looks a code up here when no description is given; an unlisted code leaves the
	/// description null.
	/// </summary>
	public static Dictionary<string, string> StatusCodeFriendlyText = new Dictionary<string, string>()
	{
		{STATUSCODE_SUCCESS, "success"},
		{STATUSCODE_FAILURE, "fail"},
		{STATUSCODE_FAILURE_AUTH, "fail:auth"},
		{STATUSCODE_FAILURE_AUTH_SECRET, "fail:auth:secret invalid"},
		{STATUSCODE_FAILURE_AUTH_TOKENEXPIRE, "fail:auth:token expire"},
		{STATUSCODE_FAILURE_ACCESS, "fail:access:general"},
		{STATUSCODE_FAILURE_BLOB_OPERATION, "fail:bloboperation:general"},
		{STATUSCODE_FAILURE_TIMEOUT, "fail:timeout"},
		{STATUSCODE_FAILURE_MAXTIMEOUT, "fail:timeout:maxed number"},
		{STATUSCODE_FAILURE_HTTP_RESPONSENULL, "fail:http:response null"}
	};
	
	public static void Log(object message)
	{

	}

	/// <summary>
	/// Hex-encodes the MD5 of the UTF-8 bytes: each byte is written in base 16 and left-padded to
	/// two characters, e.g. 0x0A gives "a" then "0a", so the 16 hash bytes always yield 32
	/// lowercase characters. FinalizeRequest uses it for the checksum header.
	/// </summary>
	public static string Md5Sum(string str)
	{
		byte[] bytes = Encoding.UTF8.GetBytes(str);
		byte[] hashBytes = new MD5CryptoServiceProvider().ComputeHash(bytes);
		string hashString = string.Empty;
		for (int i = 0; i < hashBytes.Length; i++)
			hashString += Convert.ToString(hashBytes[i], 16).PadLeft(2, '0');

		return hashString.PadLeft(32, '0');
	}

	public MobileStorageManager()
	{
		// Only an instance of exactly this type becomes Instance; a subclass instance leaves it
		// unchanged.
		if (GetType() == typeof(MobileStorageManager))
			Instance = this;
	}

	private void OnDestroy()
	{
		Instance = null;
	}

	/// <summary>
	/// Stores the values that every later request reads for its URL and Authorization header.
	/// SetupRequest reads them when an operation starts, so operations started after a second call
	/// use the new values.
	/// </summary>
	public void Initialize(string appId, string fbAppId, string zid, string dapiToken, string storageUrl, string commSecret = "")
	{
		this.AppId = appId;
		this.DapiToken = dapiToken;
		this.StorageUrl = storageUrl;

		if (!string.IsNullOrEmpty(commSecret) && commSecret.Length >= MIN_SECRET_LENGTH)
			this.CommSecret = commSecret;

		Reset();
	}

	public void Reset()
	{
		IsInitialized = true;
	}
	
	/// <summary>
	/// Creates the inner table for a zid on first use; a later value for the same zid and blob name
	/// overwrites the earlier one, e.g. recording "5" then "6" leaves "6".
	/// </summary>
	public void RecordCAS(string zid, string blobName, string casVal){
		if(!CAS.ContainsKey(zid)){
			CAS.Add(zid, new Dictionary<string, string>());
		}
		CAS[zid][blobName] = casVal;
		Log("RecordCAS: zid: " + zid + " blobName: " + blobName + " cas: " + casVal);
	}

	/// <summary>
	/// Returns an empty string when either key is missing; the second argument is matched against
	/// the blob-name keys that RecordCAS writes.
	/// </summary>
	public string GetCAS(string zid, string blobType){
		if(!CAS.ContainsKey(zid) || !CAS[zid].ContainsKey(blobType)){
			return string.Empty;
		}
		return CAS[zid][blobType];
	}

	/// <summary>
	/// A single-id get uses HTTP GET on the ".../user/{zid}" path and sends no payload dictionary.
	/// </summary>
	public void GetBlob(string blobName, string targetZid, MobileStorageOpSuccessHandler successCallback = null, MobileStorageOpErrorHandler errorCallback = null)
	{
		Operation op = new MobileStorageOpBlobGet(this, false) {TargetZids = {targetZid}};
		SetupOperation(op, blobName, successCallback, errorCallback);
	}
	
	/// <summary>
	/// deleteOnGet appends "?delete-on-get=true" to the request URL.
	/// </summary>
	public void GetAppendBlob(string blobName, string targetZid, bool deleteOnGet = false, MobileStorageOpSuccessHandler successCallback = null, MobileStorageOpErrorHandler errorCallback = null)
	{
		Operation op = new MobileStorageOpAppendBlobGet(this, false, deleteOnGet) {TargetZids = {targetZid}};
		SetupOperation(op, blobName, successCallback, errorCallback);
	}

	/// <summary>
	/// Sent as POST to ".../users/get" with the ids in the payload. The caller's list object itself
	/// becomes TargetZids rather than a copy, and it is later used to filter CAS records and is
	/// passed to the success callback.
	/// </summary>
	public void GetMultipleIdBlobs(string blobName, List<string> targetZids, MobileStorageOpSuccessHandler successCallback = null, MobileStorageOpErrorHandler errorCallback = null)
	{
		Operation op = new MobileStorageOpBlobGet(this, true) { TargetZids = targetZids };
		SetupOperation(op, blobName, successCallback, errorCallback);
	}
	
	public void GetMultipleIdAppendBlobs(string blobName, List<string> targetZids, bool deleteOnGet = false, MobileStorageOpSuccessHandler successCallback = null, MobileStorageOpErrorHandler errorCallback = null)
	{
		Operation op = new MobileStorageOpAppendBlobGet(this, true, deleteOnGet) { TargetZids = targetZids };
		SetupOperation(op, blobName, successCallback, errorCallback);
	}

	/// <summary>
	/// Sent as PUT with the data and the stored CAS for this zid and blob, or "0" when none is
	/// stored.
	/// </summary>
	public void SaveAppendBlob(string blobName, string data, string targetZid, MobileStorageOpSuccessHandler successCallback = null, MobileStorageOpErrorHandler errorCallback = null)
	{
		Operation op = new MobileStorageOpAppendBlobSet(this, data) { TargetZids = { targetZid } };
		SetupOperation(op, blobName, successCallback, errorCallback);
	}

	/// <summary>
	/// The only public method that forwards extra request headers.
	/// </summary>
	public void SaveBlob(string blobName, string data, string targetZid, MobileStorageOpSuccessHandler successCallback = null, MobileStorageOpErrorHandler errorCallback = null, Dictionary<string, string> extraHeaders = null)
	{
		Operation op = new MobileStorageOpBlobSet(this, data) { TargetZids = { targetZid } };
		SetupOperation(op, blobName, successCallback, errorCallback, extraHeaders);
	}

	/// <summary>
	/// Sent as POST carrying the data; no CAS value is included.
	/// </summary>
	public void CreateAppendBlob(string blobName, string data, string targetZid, MobileStorageOpSuccessHandler successCallback = null, MobileStorageOpErrorHandler errorCallback = null)
	{
		Operation op = new MobileStorageOpAppendBlobCreate(this, data) { TargetZids = { targetZid } };
		SetupOperation(op, blobName, successCallback, errorCallback);
	}

	public void CreateBlob(string blobName, string data, string targetZid, MobileStorageOpSuccessHandler successCallback = null, MobileStorageOpErrorHandler errorCallback = null)
	{
		Operation op = new MobileStorageOpBlobCreate(this, data) { TargetZids = { targetZid } };
		SetupOperation(op, blobName, successCallback, errorCallback);
	}

	/// <summary>
	/// OpType "delete" is not "get", so RequiresPayload is true and an empty payload object is
	/// still serialized and checksummed.
	/// </summary>
	public void DeleteAppendBlob(string blobName, string targetZid, MobileStorageOpSuccessHandler successCallback = null, MobileStorageOpErrorHandler errorCallback = null)
	{
		Operation op = new OpAppendBlobDelete(this) { TargetZids = { targetZid } };
		SetupOperation(op, blobName, successCallback, errorCallback);
	}

	public void DeleteBlob(string blobName, string targetZid, MobileStorageOpSuccessHandler successCallback = null, MobileStorageOpErrorHandler errorCallback = null)
	{
		Operation op = new MobileStorageOpBlobDelete(this) { TargetZids = { targetZid } };
		SetupOperation(op, blobName, successCallback, errorCallback);
	}

	/// <summary>
	/// Adding a null callback to an event leaves it unchanged, so omitted callbacks simply never
	/// fire.
	/// </summary>
	private void SetupOperation(Operation op, string blobName, MobileStorageOpSuccessHandler successCallback = null, MobileStorageOpErrorHandler errorCallback = null, Dictionary<string,string> extraHeaders = null)
	{
		op.BlobName = blobName;
		op.SuccessCallback += successCallback;
		op.ErrorCallback += errorCallback;
		op.ExtraHeaders = extraHeaders;
		AddOperation(op, false);
	}

	/// <summary>
	/// The deadline is stamped before the coroutine starts, and StartCoroutine runs Perform up to
	/// its first yield immediately, so the request is built and sent inside this call. When the
	/// manager is not initialized, the error callback fires synchronously and the operation is
	/// never tracked.
	/// </summary>
	private void AddOperation(Operation op, bool prioritize = false)
	{
		if (IsInitialized)
		{
			op.TimeoutTime = (DateTime.Now.AddMilliseconds(TimeoutTimeInMs));
			
			activeOperations.Add(op);
			StartCoroutine(op.Perform());
		}
		else
		{
			op.OnError("notInitialized", GetType().Name + " is not initialized yet.");
		}
	}

	//// MARK: Startup
	
	private void Awake()
	{
		// StartupInitializer is registered with these two initializer types passed as its
		// dependency array.
		var depArray = new Type[2]{typeof(SVZDKInitializer),typeof(SVLTAuthInitializer)};
		SVStartupManager.AddInitializer(new SVInitializerCoroutine(StartupInitializer), depArray);
	}

	/// <summary>
	/// Guards against a second polling loop; a call made while one is running returns at once.
	/// </summary>
	private bool connectionWatcherRunning;
	/// <summary>
	/// Polls every 3 seconds until a session object exists, then initializes from that session's
	/// zid and token.
	/// </summary>
	public IEnumerator ConnectionWatcher()
	{
		if (!connectionWatcherRunning)
		{
			connectionWatcherRunning = true;
			while (DapiClientV2.Singleton.CurrentSessionObject == null)
			{
				yield return new WaitForSeconds(3);
			}
			connectionWatcherRunning = false;
			Initialize(LTConstants.AppId, LTConstants.FacebookAppId, DapiClientV2.Singleton.CurrentSessionObject.Zid.ToString(), DapiClientV2.Singleton.CurrentSessionObject.SessionToken, LTConstants.StorageUrl, DEFAULT_SECRET);
		}
	}

	/// <summary>
	/// Ends immediately with yield break whether or not a session exists, so this startup step
	/// never waits; any waiting continues in ConnectionWatcher.
	/// </summary>
	private IEnumerator StartupInitializer()
	{
		if (DapiClientV2.Singleton.CurrentSessionObject != null)
		{
			Initialize(LTConstants.AppId, LTConstants.FacebookAppId, DapiClientV2.Singleton.CurrentSessionObject.Zid.ToString(), DapiClientV2.Singleton.CurrentSessionObject.SessionToken, LTConstants.StorageUrl, DEFAULT_SECRET);
		}
		else
		{
			StartCoroutine(ConnectionWatcher());
		}

		yield break;
	}

	/// <summary>
	/// Only stages the operation; Update removes it from activeOperations on its next sweep. A
	/// HashSet keeps one entry when an operation is reported both failed and complete.
	/// </summary>
	private void OnOperationComplete(Operation op)
	{
		completedOrFailedOperations.Add(op);
		Log("OnOperationComplete is called");
	}

	private void OnOperationFailed(Operation op)
	{
		completedOrFailedOperations.Add(op);
		Log("OnOperationFailed is called");
	}
	
	/// <summary>
	/// Only marks the operation finished; the operation still reports its own error code to the
	/// caller.
	/// </summary>
	private void OnOpErrorSessionExpired(Operation op)
	{
		OnOperationFailed(op);
	}

	/// <summary>
	/// Called for status "3.0" on set operations. Removal waits for Update, so IsOpInProgress is
	/// still true here unless a sweep already dropped the operation after a timeout. For blob-type
	/// operations it queues a callback-less GetBlob per target zid, and that reply's CAS values
	/// refresh the table so a later SaveBlob sends the current value; append-blob operations
	/// trigger no refetch.
	/// </summary>
	private void OnOpErrorCasOOS(Operation op)
	{
		OnOperationFailed(op);
		if(IsOpInProgress(op)){
			Log("OnOpErrorCasOOS is called");

			for (int i=0; i<op.TargetZids.Count; i++) {
				if(op.BlobType == BLOBTYPE_BLOB){
					
					Log ("OnOpErrorCasOOS: get op for CAS: zid: " + op.TargetZids [i] + " blobName: " + op.BlobName);
					GetBlob(op.BlobName, op.TargetZids [i]);
				}
			}
		}
	}

	private bool IsOpInProgress(Operation op = null)
	{
		return activeOperations.Contains(op);
	}

	/// <summary>
	/// activeOperations holds queued operations not yet swept; completedOrFailedOperations stages
	/// those to drop on the next sweep.
	/// </summary>
	private HashSet<Operation> activeOperations              = new HashSet<Operation>();
	private HashSet<Operation> completedOrFailedOperations   = new HashSet<Operation>();
	/// <summary>
	/// Starts as DateTime.MinValue, so the first Update performs a sweep immediately.
	/// </summary>
	private DateTime next;

	/// <summary>
	/// zid, then blob name, mapped to the latest CAS string; both set operations read it while
	/// building their payload.
	/// </summary>
	private Dictionary<string, Dictionary<string,string>> CAS = new Dictionary<string, Dictionary<string,string>>();

	/// <summary>
	/// Finished operations are removed before the timeout scan so a completed one is never timed
	/// out. Expired ones are collected first because removing from a HashSet while enumerating it
	/// throws. Example: an operation queued at t=0 that is still pending after 15 s gets error
	/// "10.1" on the next sweep, and a reply arriving later is ignored because a callback was
	/// already sent.
	/// </summary>
	void Update ()
	{
		if (DateTime.Now > next)
		{
			next = DateTime.Now.AddSeconds(1);

			activeOperations.ExceptWith(completedOrFailedOperations);
			completedOrFailedOperations.Clear();

			var expiredOps = new HashSet<Operation>();
			foreach (var op in activeOperations)
			{
				if (op.HasTimedOut)
					expiredOps.Add(op);
			}
			foreach (var expiredOp in expiredOps)
			{
				activeOperations.Remove(expiredOp);
				expiredOp.OnTimeout();
			}
		}
		
	}
	
	/// <summary>
	/// Prefixed to the serialized payload before hashing for the checksum header.
	/// </summary>
	private string CommSecret = DEFAULT_SECRET;

	private delegate void MobileStorageOpCallback(Operation storageOp);

	/// <summary>
	/// Expects data shaped as {blobName: {zid: {status_code, data: {cas}}}}. A response without the
	/// blobName key makes the indexer throw, which OnDataLoaded turns into an "exception" error.
	/// Only zids in the requested list with status "1.0" and a cas field are recorded, with the
	/// value converted by ToString.
	/// </summary>
	private void TryRecordMultipleCAS(List<string> zids, string blobName, Dictionary<string,object> responseData){
		if(responseData[blobName] == null){
			return;
		}
		responseData = (Dictionary<string,object>)responseData[blobName];
		foreach (string zid in responseData.Keys) {
			Dictionary<string,object> result = (Dictionary<string,object>)responseData [zid];
			if(zids.Contains(zid))
			{
				if(result.ContainsKey(Operation.RESPONSE_STATUSCODE) && (string)result[Operation.RESPONSE_STATUSCODE] == STATUSCODE_SUCCESS && result.ContainsKey(Operation.RESPONSE_DATA))
				{
					Dictionary<string,object> dataField = (Dictionary<string,object>)result[Operation.RESPONSE_DATA];
					if(dataField.ContainsKey(Operation.REQ_PAYLOAD_CAS))
					{
						Log ("TryRecordMultipleCAS: CAS value exist in response");
						string targetedZid = zid;
						string responseBlobName = blobName;
						string casVal = dataField[Operation.REQ_PAYLOAD_CAS].ToString();
						RecordCAS(targetedZid, responseBlobName, casVal);
					}else{
						Log ("TryRecordMultipleCAS: CAS value is null in response");
						Log("*** failed to get CAS from MobileStorage response/tmp warning. This warning should be gone after backend upgrade ***");
					}
				}
			}
		}
	}

	private class MobileStorageOpAppendBlobCreate : Operation
	{
		private string blobData;
		/// <summary>
		/// Sent as POST with the data under "value".
		/// </summary>
		public MobileStorageOpAppendBlobCreate(MobileStorageManager manager, string blobData) : base(manager, "post", BLOBTYPE_APPENDBLOB)
		{
			this.blobData = blobData;
		}

		protected override void SetupRequest()
		{
			base.SetupRequest();
			_httpRequestPayload[REQ_PAYLOAD].Add(REQ_PAYLOAD_DATA, blobData);
		}
	}

	private class MobileStorageOpAppendBlobGet : Operation
	{
		/// <summary>
		/// A multi-id get switches to POST, because a plain GET carries no payload here and the ids
		/// must travel in the body.
		/// </summary>
		public MobileStorageOpAppendBlobGet(MobileStorageManager manager, bool isMultipleGetOp = false, bool deleteOnGet = false)
			: base(manager, isMultipleGetOp ? "post" : "get", BLOBTYPE_APPENDBLOB)
		{
			this.isMultipleGetOp = isMultipleGetOp;

			if (deleteOnGet)
				_optionalUrl = "?delete-on-get=true";
		}

		protected override void SetupRequest()
		{
			// base.SetupRequest must run first because InitRequest creates the request and the
			// payload dictionary that this method adds to.
			base.SetupRequest();

			if (isMultipleGetOp)
				_httpRequestPayload[REQ_PAYLOAD].Add(REQ_PAYLOAD_IDS, TargetZids.ToArray());
		}
	}
	
	private class MobileStorageOpAppendBlobSet : Operation
	{
		private string blobData;
		public MobileStorageOpAppendBlobSet(MobileStorageManager manager, string blobData) : base(manager, "put", BLOBTYPE_APPENDBLOB)
		{
			this.blobData = blobData;
		}

		protected override void SetupRequest()
		{
			base.SetupRequest();
			_httpRequestPayload[REQ_PAYLOAD].Add(REQ_PAYLOAD_DATA, blobData);
			// "0" is sent when no CAS has been recorded for this zid and blob.
			var cas = "0";
			if(manager.CAS.ContainsKey(this.TargetZids[0]) && manager.CAS[this.TargetZids[0]].ContainsKey(this.BlobName)){
				cas = manager.CAS[this.TargetZids[0]][this.BlobName];
			}
			_httpRequestPayload[REQ_PAYLOAD].Add("cas", cas);
		}
	}

	private class MobileStorageOpBlobCreate : Operation
	{
		private string blobData;
		public MobileStorageOpBlobCreate(MobileStorageManager manager, string blobData) : base(manager, "post", BLOBTYPE_BLOB)
		{
			this.blobData = blobData;
			_opName = "create:blob";
		}

		protected override void SetupRequest()
		{
			base.SetupRequest();
			_httpRequestPayload[REQ_PAYLOAD].Add(REQ_PAYLOAD_DATA, blobData);
		}
	}
	
	private class MobileStorageOpBlobDelete : Operation
	{
		public MobileStorageOpBlobDelete(MobileStorageManager manager) : base(manager, "delete", BLOBTYPE_BLOB)
		{
			_opName = "delete:blob";
		}
	}
	
	private class MobileStorageOpBlobGet : Operation
	{
		public MobileStorageOpBlobGet(MobileStorageManager manager, bool isMultipleGetOp = false)
			: base(manager, isMultipleGetOp ? "post" : "get", BLOBTYPE_BLOB)
		{
			this.isMultipleGetOp = isMultipleGetOp;
			_opName = "get:blob";
		}

		protected override void SetupRequest()
		{
			base.SetupRequest();

			if (isMultipleGetOp)
				_httpRequestPayload[REQ_PAYLOAD].Add(REQ_PAYLOAD_IDS, TargetZids.ToArray());
		}
	}

	private class MobileStorageOpBlobSet : Operation
	{
		private string blobData;
		public MobileStorageOpBlobSet(MobileStorageManager manager, string blobData) : base(manager, "put", BLOBTYPE_BLOB)
		{
			this.blobData = blobData;
			_opName = "set:blob";
		}

		protected override void SetupRequest()
		{
			base.SetupRequest();
			// Falls back to "0" when no CAS is recorded, e.g. before any get of this blob for this
			// zid.
			var cas = "0";
			if(manager.CAS.ContainsKey(this.TargetZids[0]) && manager.CAS[this.TargetZids[0]].ContainsKey(this.BlobName)){
				cas = manager.CAS[this.TargetZids[0]][this.BlobName];
			}
			else{
				Log ("MobileStorageOpBlobSet:SetupRequest - no CAS entry exist - zid: " + this.TargetZids [0] + " blobName: " + this.BlobName);
			}
			_httpRequestPayload[REQ_PAYLOAD].Add("cas", cas);
			_httpRequestPayload[REQ_PAYLOAD].Add(REQ_PAYLOAD_DATA, blobData);
		}
	}
	
	private class OpAppendBlobDelete : Operation
	{
		public OpAppendBlobDelete(MobileStorageManager manager) : base(manager, "delete", BLOBTYPE_APPENDBLOB)
		{
		}
	}

	/// <summary>
	/// Carries one request from payload building through the HTTP exchange to a single callback;
	/// primaryCallbackSent lets at most one success or error callback fire.
	/// </summary>
	private abstract class Operation
	{
		public const string REQ_HEADER_AUTH = "Authorization";
		public const string REQ_HEADER_CONTENTTYPE = "Content-Type";
		public const string REQ_HEADER_STORAGECHECKSUM = "x-authorization-storage-checksum";

		public const string REQ_PAYLOAD = "payload";
		public const string REQ_PAYLOAD_DATA = "value";
		public const string REQ_PAYLOAD_IDS = "ids";
		public const string REQ_PAYLOAD_CAS = "cas";

		public const string RESPONSE_HEADER_ERROR_KEY = "Error-Category";
		public const string RESPONSE_HEADER_ERROR_AUTHEXPIRED = "auth.expired";
		public const string RESPONSE_HEADER_ERROR_AUTHINVALID = "auth.invalid";
		public const string RESPONSE_HEADER_ERROR_AUTHINVALID_FB = "auth.invalid.fb";

		public const string RESPONSE_STATUSCODE = "status_code";
		public const string RESPONSE_BLOB = "blob";
		public const string RESPONSE_CAS = "cas";
		public const string RESPONSE_DATA = "data";

		protected MobileStorageManager manager;

		private bool primaryCallbackSent;

		/// <summary>
		/// Taken from a static counter that increases by one for each instance; it appears only in
		/// Description.
		/// </summary>
		public readonly int DebugId = debugIdGenerator++;

		protected string _opName = string.Empty;
		public readonly string OpType;
		public readonly string BlobType;

		/// <summary>
		/// Appended after the path; a null value formats as nothing in string.Format.
		/// </summary>
		protected string _optionalUrl;
		protected Dictionary<string, string> _extraHeaders;

		public List<string> TargetZids = new List<string>();

		protected HTTP.Request _httpRequest;
		protected Dictionary<string, Dictionary<string, object>>
			_httpRequestPayload;

		/// <summary>
		/// Null means the operation never times out; AddOperation sets it.
		/// </summary>
		public DateTime? TimeoutTime;

		private static int debugIdGenerator;

		public string
			BlobName;

		protected bool isMultipleGetOp;

		protected Operation(MobileStorageManager manager, string opType, string blobType)
		{
			this.manager = manager;
			OpType = opType;
			BlobType = blobType;
		}
		
		public event MobileStorageOpSuccessHandler SuccessCallback;

		public event MobileStorageOpErrorHandler ErrorCallback;

		/// <summary>
		/// Must run after SetupRequest has filled the payload, because the body bytes and the
		/// checksum come from the same serialized string; a payload change after this would no
		/// longer match the header.
		/// </summary>
		private void FinalizeRequest()
		{
			var payload = ZMiniJSON.Json.Serialize(_httpRequestPayload);
			Log("MobileStorage HTTP Request: " + Description + " payload: " + payload);

			_httpRequest.bytes = Encoding.UTF8.GetBytes(payload);
			_httpRequest.headers.Add(REQ_HEADER_STORAGECHECKSUM, Md5Sum(manager.CommSecret + payload));
		}

		/// <summary>
		/// Builds "{StorageUrl}/{AppId}/{BlobType}/{BlobName}/user/{zid}{optional}", e.g.
		/// ".../blob/save/user/7", or ends in "/users/get" for multi-id gets. The payload
		/// dictionary exists only when RequiresPayload is true.
		/// </summary>
		private void InitRequest()
		{
			var zid = isMultipleGetOp ? "/users/get" : ("/user/" + TargetZids[0]);
			var url = string.Format("{0}/{1}/{2}/{3}{4}{5}", manager.StorageUrl, manager.AppId, BlobType, BlobName, zid, _optionalUrl);
			_httpRequest = new HTTP.Request("get", url); //Actual type set right before sending in SetupRequest

			if (RequiresPayload)
			{
				_httpRequestPayload = new Dictionary<string, Dictionary<string, object>>();
				_httpRequestPayload.Add(REQ_PAYLOAD, new Dictionary<string, object>());
			}
		}

		/// <summary>
		/// Building and sending happen in the first coroutine step, then it polls every 0.1 s. With
		/// no Error-Category header the body is parsed; "auth.expired" maps to "2.3",
		/// "auth.invalid" and any header starting "auth.invalid.fb" map to "2.0", and anything else
		/// maps to "0.0".
		/// </summary>
		public IEnumerator<WaitForSeconds> Perform()
		{
			SetupRequest();
			FinalizeRequest();

			Log("URI: " + _httpRequest.uri.ToString());

			_httpRequest.Send();
			while (!_httpRequest.isDone)
				yield return new WaitForSeconds(0.1f);

			if (_httpRequest.response != null)
			{
				var responseHeaderErrorType = _httpRequest.response.headers.Get(RESPONSE_HEADER_ERROR_KEY);
				if (responseHeaderErrorType == null || responseHeaderErrorType.Equals(string.Empty))
				{
					OnDataLoaded(_httpRequest.response);
				}
				else if (responseHeaderErrorType.Equals(RESPONSE_HEADER_ERROR_AUTHEXPIRED))
				{
					// Only this header branch tells the manager. In the other header branches and
					// the null-response branch the operation stays active until Update times it
					// out, and OnTimeout then sends nothing because an error was already
					// delivered.
					manager.OnOpErrorSessionExpired(this);
					OnError(MobileStorageManager.STATUSCODE_FAILURE_AUTH_TOKENEXPIRE);
				}
				else if (responseHeaderErrorType.Equals(RESPONSE_HEADER_ERROR_AUTHINVALID))
				{
					OnError(MobileStorageManager.STATUSCODE_FAILURE_AUTH);
				}
				else if (responseHeaderErrorType.StartsWith(RESPONSE_HEADER_ERROR_AUTHINVALID_FB))
				{
					OnError(MobileStorageManager.STATUSCODE_FAILURE_AUTH);
				}
				else
				{
					OnError(MobileStorageManager.STATUSCODE_FAILURE);
				}
			}
			else
			{
				Log("HTTP Response: null: " + Description);
				OnError(MobileStorageManager.STATUSCODE_FAILURE_HTTP_RESPONSENULL);
			}
		}

		/// <summary>
		/// Subclasses call this first. The method placeholder set in InitRequest is replaced here
		/// with OpType.
		/// </summary>
		protected virtual void SetupRequest()
		{
			InitRequest();
			_httpRequest.headers.Add(REQ_HEADER_AUTH, "Token " + manager.DapiToken);
			_httpRequest.headers.Add(REQ_HEADER_CONTENTTYPE, "application/json");
			if (_extraHeaders != null)
			{
				foreach (var item in _extraHeaders)
				{
					_httpRequest.headers.Add(item.Key, item.Value);
				}
			}
			_httpRequest.method = OpType;
			
		}

		/// <summary>
		/// On "1.0" with a dictionary under "data", set and get operations record CAS before the
		/// callback runs, so the callback sees the updated table. A success callback that throws is
		/// caught, so OnOperationComplete still runs. A non-string status_code throws from the
		/// cast, and OnDataLoaded reports it.
		/// </summary>
		private void HandleRawResponse(Dictionary<string, object> response)
		{
			if (response != null && response.ContainsKey(RESPONSE_STATUSCODE))
			{
				string statusCode = (string)response[RESPONSE_STATUSCODE];
				if (statusCode == STATUSCODE_SUCCESS)
				{
					if (response.ContainsKey(RESPONSE_DATA) && response[RESPONSE_DATA] is Dictionary<string, object>)
					{
						if (this is MobileStorageOpAppendBlobSet ||
						    this is MobileStorageOpBlobSet ||
						    this is MobileStorageOpAppendBlobGet ||
						    this is MobileStorageOpBlobGet)
						{
							manager.TryRecordMultipleCAS (this.TargetZids, this.BlobName, (Dictionary<string,object>)response[RESPONSE_DATA]);
						}
						
						try
						{
							OnSuccess(TargetZids, response[RESPONSE_DATA] as Dictionary<string, object>);
						}
						catch (Exception)
						{
						}
					}
					else
					{
						this.OnError(statusCode);
					}
				}
				else
				{
					// "2.3" marks the session expired, and "3.0" on a set operation starts the CAS
					// refresh; OnError with the code follows in every non-success case.
					if (statusCode == MobileStorageManager.STATUSCODE_FAILURE_AUTH_TOKENEXPIRE)
					{ 
						this.manager.OnOpErrorSessionExpired(this);
					}
					else if (statusCode == MobileStorageManager.STATUSCODE_FAILURE_ACCESS)
					{
						if(this is MobileStorageOpAppendBlobSet || this is MobileStorageOpBlobSet){
							Log("firing OP_ERROR_CAS_OOS event");
							this.manager.OnOpErrorCasOOS(this);
						}
					}
					this.OnError(statusCode);
				}
			}
			else
			{
				this.OnError("nullResponse", "There was no response...");
			}
			
			this.manager.OnOperationComplete(this);
		}

		/// <summary>
		/// False while TimeoutTime is null; otherwise true once the current time passes the
		/// deadline.
		/// </summary>
		public bool HasTimedOut
		{
			get { return TimeoutTime.HasValue && DateTime.Now > TimeoutTime; }
		}

		/// <summary>
		/// Write-only; SetupRequest reads the stored headers when building the request.
		/// </summary>
		public Dictionary<string, string> ExtraHeaders
		{
			set { _extraHeaders = value; }
		}

		private string Description
		{
			get
			{
				var s = "{id: " + DebugId + " type: " + OpType + " name: " + _opName + " blobName: " + BlobName + " targetZids: ";
				if (TargetZids != null && TargetZids.Count > 0)
					s += " " + string.Join(",", TargetZids.ToArray());

				return s + "}";
			}
		}
		
		public bool IsMutipleGetOperation { get { return OpType == "get" && isMultipleGetOp; } }

		/// <summary>
		/// True for every OpType other than "get".
		/// </summary>
		public bool RequiresPayload { get { return IsMutipleGetOperation || OpType != "get"; } }

		/// <summary>
		/// The first of OnError or OnSuccess wins, and later calls, including timeouts after a
		/// result, do nothing. A missing description is filled from StatusCodeFriendlyText.
		/// </summary>
		public void OnError(string errorCode, string description = null)
		{
			if (!primaryCallbackSent)
			{

				primaryCallbackSent = true;

				if (description == null && errorCode != null)
					StatusCodeFriendlyText.TryGetValue(errorCode, out description);

				if (ErrorCallback != null)
					ErrorCallback(errorCode, description);
			}
		}

		public void OnTimeout()
		{
			OnError(STATUSCODE_FAILURE_MAXTIMEOUT);
		}

		/// <summary>
		/// JSON that is not an object, such as an array, yields "json.error". Any exception from
		/// parsing or from HandleRawResponse becomes an "exception" error carrying its message.
		/// </summary>
		private void OnDataLoaded(HTTP.Response response = null)
		{
			try
			{
				var responseData = ZMiniJSON.Json.Deserialize(response.Text) as Dictionary<string, object>;
				if (responseData != null)
				{
					HandleRawResponse(responseData);
				}
				else
				{
					OnError("json.error", "Response could not be JSON deserialized.");
				}
			}
			catch (Exception e)
			{
				OnError("exception", e.Message);
			}
		}

		/// <summary>
		/// Passes TargetZids and the "data" dictionary to the callback, unless an error was already
		/// reported.
		/// </summary>
		private void OnSuccess(List<string> targetZids, Dictionary<string, object> orderedDictionary)
		{
			if (!primaryCallbackSent)
			{
				primaryCallbackSent = true;

				if (SuccessCallback != null)
					SuccessCallback(targetZids, orderedDictionary);
			}
		}
	}
}

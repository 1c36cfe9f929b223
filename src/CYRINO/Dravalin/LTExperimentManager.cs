/*
 * Wraps server experiment operations behind one shared manager. Initialize stores the DapiClientV2
 * once, and Singleton returns that instance afterwards, throwing if Initialize has not run. Each
 * public method builds a string-keyed payload with its required fields, adds optional fields only
 * when they differ from their defaults, and hands it to the client under a method name such as
 * experiment.get. The response delegate reports either an error as callback(null, message) or the
 * data as callback(result, null). The callback is optional; with a null callback the request is
 * still handed to the client and the outcome is discarded.
 */
using System;
using System.Collections.Generic;
using CYRINO.Dravalin.ZMiniJSON;

namespace CYRINO.Dravalin
{
	public class LTExperimentManager
	{
		/// <summary>
		/// Receives either the response data as text in the first argument or the error text in the
		/// second; the other argument is null.
		/// </summary>
		public delegate void LTExperimentManagerCallback(string data, string errorMessage);
		/// <summary>
		/// Client that every request is handed to; fixed by the first Initialize call.
		/// </summary>
		private DapiClientV2 dapi;
		/// <summary>
		/// Shared instance; null until Initialize runs and never reset in this class.
		/// </summary>
		private static LTExperimentManager instance;
		
		private LTExperimentManager (DapiClientV2 dapi)
		{
			this.dapi = dapi;
		}
		
		/// <summary>
		/// Creates the instance on the first call only. Later calls return it unchanged and ignore
		/// their dapi argument, so the client passed first stays in use.
		/// </summary>
		public static LTExperimentManager Initialize(DapiClientV2 dapi)
		{
			if(instance == null)
			{
				instance = new LTExperimentManager(dapi);
			}
			
			return instance;
		}
		
		/// <summary>
		/// Throws until Initialize has been called, so any code that reads this must run after
		/// initialization.
		/// </summary>
		public static LTExperimentManager Singleton
		{
			get
			{
				if(instance == null)
				{
					throw new Exception("You must call LTExperimentManager.Initialize() beforeinvoking LTExperimentManager.Singleton");
				}
				
				return instance;
			}
		}
		
		/// <summary>
		/// Asks experiment.exists about the named experiment; on success the callback gets
		/// response.Data converted with ToString.
		/// </summary>
		public void ExperimentExists (string experimentName, int clientId = 0, string overrideAppId = "", string overrideSnid="", string overrideLookupAppId="", LTExperimentManagerCallback callback = null)
		{
			Dictionary<string, object> payload = new Dictionary<string, object>();
			payload.Add ("experimentName", experimentName);
			// A clientId of 0 means not set, so it is left out of the payload rather than sent as
			// 0.
			if(clientId != 0) 
			{
				payload.Add ("clientId", clientId);
			} 

			// Empty override strings are left out. The check compares against string.Empty only,
			// so a null argument passes it and is added as a key with a null value.
			if (overrideAppId != string.Empty) 
			{
				payload.Add("overrideAppId", overrideAppId);
			}
			
			if (overrideSnid != string.Empty) 
			{
				payload.Add("overrideSnid", overrideSnid);
			}
			
			if (overrideLookupAppId != string.Empty) 
			{
				payload.Add("overrideLookupAppId", overrideLookupAppId);
			}

			// CallImmediate takes no sendImmediately flag, unlike the dapi.Call used by
			// GetExperimentStatus and LogAndGet.
			dapi.CallImmediate ("experiment.exists", payload, delegate(DapiResponse response)
			{
				if (response.Error)
				{
					
					if (callback != null) 
					{
						callback(null, response.ErrorMessage);
					}
				} 
				else 
				{
					string result = response.Data.ToString();
					if (callback != null) 
					{
						callback(result, null);
					}
				} 
			});
		}

		/// <summary>
		/// Same payload rules as ExperimentExists plus a required type field, sent to
		/// experiment.getDate; the result reaches the callback as response.Data.ToString().
		/// </summary>
		public void ExperimentGetDate(string experimentName, string type, int clientId = 0, string overrideAppId = "", string overrideSnid="", string overrideLookupAppId="", LTExperimentManagerCallback callback = null)
		{
			Dictionary<string, object> payload = new Dictionary<string, object>();
			payload.Add ("experimentName", experimentName);
			payload.Add("type", type);
			if(clientId != 0) 
			{
				payload.Add ("clientId", clientId);
			} 
			
			if (overrideAppId != string.Empty) 
			{
				payload.Add("overrideAppId", overrideAppId);
			}
			
			if (overrideSnid != string.Empty) 
			{
				payload.Add("overrideSnid", overrideSnid);
			}
			
			if (overrideLookupAppId != string.Empty) 
			{
				payload.Add("overrideLookupAppId", overrideLookupAppId);
			}

			dapi.CallImmediate ("experiment.getDate", payload, delegate(DapiResponse response)
			                    {
				if (response.Error)
				{
					
					if (callback != null) 
					{
						callback(null, response.ErrorMessage);
					}
				} 
				else 
				{
					string result = response.Data.ToString();
					if (callback != null) 
					{
						callback(result, null);
					}
				} 
			});
		}

		/// <summary>
		/// Sent to experiment.getMetaData. It is the only method here whose success path checks the
		/// shape of the data before turning it into text.
		/// </summary>
		public void ExperimentGetMetaData(string experimentName, int clientId = 0, string overrideAppId = "", string overrideSnid="", string overrideLookupAppId="", LTExperimentManagerCallback callback = null)
		{
			Dictionary<string, object> payload = new Dictionary<string, object>();
			payload.Add ("experimentName", experimentName);
			if(clientId != 0) 
			{
				payload.Add ("clientId", clientId);
			} 
			
			if (overrideAppId != string.Empty) 
			{
				payload.Add("overrideAppId", overrideAppId);
			}
			
			if (overrideSnid != string.Empty) 
			{
				payload.Add("overrideSnid", overrideSnid);
			}
			
			if (overrideLookupAppId != string.Empty) 
			{
				payload.Add("overrideLookupAppId", overrideLookupAppId);
			}

			dapi.CallImmediate ("experiment.getMetaData", payload, delegate(DapiResponse response)
			                    {
				if (response.Error)
				{
					
					if (callback != null) 
					{
						callback(null, response.ErrorMessage);
					}
				} 
				else 
				{
					// A dictionary result is re-encoded with Json.Serialize so the callback gets
					// JSON text, for example {"a":1}, because ToString on a Dictionary yields only
					// its type name; any other data falls back to ToString.
					string result = (response.Data is Dictionary<string, object>) ?
								Json.Serialize((Dictionary<string, object>) response.Data)
								: response.Data.ToString();
					if (callback != null) 
					{
						callback(result, null);
					}
				} 
			});
		}

		/// <summary>
		/// Reads an experiment assignment through experiment.get using dapi.Call, which also
		/// receives sendImmediately (default false) and an empty second argument. The optional zid,
		/// version and partitionId follow the same omit-when-default rule.
		/// </summary>
		public void GetExperimentStatus (string experimentName, int clientId = 0, string zid="", bool sendImmediately = false, string experimentVersion="" , string overrideAppId = "", string overrideSnid="", string overrideLookupAppId="", int partitionId = 0,  LTExperimentManagerCallback callback = null)
		{
			Dictionary<string, object> payload = new Dictionary<string, object>();
			payload.Add ("experimentName", experimentName);
			if(clientId != 0)
			{ 
				payload.Add ("clientId", clientId);
			} 
			if (zid != string.Empty) 
			{
				payload.Add ("zid", zid);
			}
			if (experimentVersion != string.Empty) 
			{
				// The experimentVersion parameter is sent under the shorter key experimentVer.
				payload.Add ("experimentVer", experimentVersion);
			}
			
			if (overrideAppId != string.Empty) 
			{
				payload.Add("overrideAppId", overrideAppId);
			}
			
			if (overrideSnid != string.Empty) 
			{
				payload.Add("overrideSnid", overrideSnid);
			}
			
			if (overrideLookupAppId != string.Empty) 
			{
				payload.Add("overrideLookupAppId", overrideLookupAppId);
			}
			// A partitionId of 0 counts as unset and is not sent.
			if (partitionId != 0) 
			{
				payload.Add ("partitionId", partitionId);
			}

			dapi.Call ("experiment.get", string.Empty, payload, sendImmediately, delegate(DapiResponse response)
			                   {
				if (response.Error)
				{
					
					if (callback != null) 
					{
						callback(null, response.ErrorMessage);
					}
				} 
				else 
				{
					string result = response.Data.ToString();
					if (callback != null) 
					{
						callback(result, null);
					}
				} 
			});
		}
		
		/// <summary>
		/// Records a goal for the experiment through experiment.logGoal. Unlike the lookup methods,
		/// it accepts no overrideLookupAppId or partitionId.
		/// </summary>
		public void LogGoal (string experimentName, string goal, int clientId = 0, string zid="", string valueOfTheGoal = "", string overrideAppId = "", string overrideSnid="",  LTExperimentManagerCallback callback = null)
		{
			Dictionary<string, object> payload = new Dictionary<string, object>();
			payload.Add ("experimentName", experimentName);
			payload.Add ("goal", goal);
			if(clientId != 0) 
			{
				payload.Add ("clientId", clientId);
			} 
			if (zid != string.Empty) 
			{
				payload.Add ("zid", zid);
			}
			// The goal value is sent as a string under the key value and is omitted when empty.
			if (valueOfTheGoal != string.Empty) {
				payload.Add ("value", valueOfTheGoal);
			}
			
			if (overrideAppId != string.Empty) 
			{
				payload.Add("overrideAppId", overrideAppId);
			}
			
			if (overrideSnid != string.Empty) 
			{
				payload.Add("overrideSnid", overrideSnid);
			}
			dapi.CallImmediate ("experiment.logGoal", payload, delegate(DapiResponse response)
			                   {
				if (response.Error)
				{
					if (callback != null) 
					{
						callback(null, response.ErrorMessage);
					}
				} 
				else 
				{
					string result = response.Data.ToString();
					if (callback != null) 
					{
						callback(result, null);
					}
				} 
			});
		}

		/// <summary>
		/// Builds the same payload as GetExperimentStatus, including the experimentVer key and
		/// optional partitionId, but sends it to experiment.logAndGet.
		/// </summary>
		public void LogAndGet (string experimentName, int clientId = 0, string zid="", bool sendImmediately = false, string experimentVersion="" , string overrideAppId = "", string overrideSnid="", string overrideLookupAppId="", int partitionId = 0, LTExperimentManagerCallback callback = null)
		{
			Dictionary<string, object> payload = new Dictionary<string, object>();
			payload.Add ("experimentName", experimentName);
			if(clientId != 0) 
			{
				payload.Add ("clientId", clientId);
			} 
			if (zid != string.Empty) 
			{
				payload.Add ("zid", zid);
			}
			if (experimentVersion != string.Empty) 
			{
				payload.Add ("experimentVer", experimentVersion);
			}
			
			if (overrideAppId != string.Empty) 
			{
				payload.Add("overrideAppId", overrideAppId);
			}
			
			if (overrideSnid != string.Empty) 
			{
				payload.Add("overrideSnid", overrideSnid);
			}
			
			if (overrideLookupAppId != string.Empty) 
			{
				payload.Add("overrideLookupAppId", overrideLookupAppId);
			}
			
			if (partitionId != 0) 
			{
				payload.Add ("partitionId", partitionId);
			}

			dapi.Call ("experiment.logAndGet", string.Empty, payload, sendImmediately, delegate(DapiResponse response)
			                   {
				if (response.Error)
				{
					if (callback != null) 
					{
						callback(null, response.ErrorMessage);
					}
				} 
				else 
				{
					string result = response.Data.ToString();
					if (callback != null) 
					{
						callback(result, null);
					}
				} 
			});
		}

		/// <summary>
		/// Handles several experiments in one request: the whole name array goes under experiments,
		/// and the callback receives a dictionary instead of text.
		/// </summary>
		public void LogAndGetMultiWithVariantName (string [] experiments, 
		                                                 int clientId = 0, 
		                                                 string zid="", 
		                                                 string overrideAppId = "", string overrideSnid="", string overrideLookupAppId="", 
		                                                 int partitionId = 0, 
		                                                 bool sendImmediately = false,  
		                                                 Action<Dictionary<string, Object>, string> callback = null)
		{
			Dictionary<string, object> payload = new Dictionary<string, object>();
			// The array is added as is; a null or empty array is not filtered out here.
			payload.Add ("experiments", experiments);
			if(clientId != 0) 
			{
				payload.Add ("clientId", clientId);
			} 
			if (zid != string.Empty) 
			{
				payload.Add ("zid", zid);
			}
			
			if (overrideAppId != string.Empty) 
			{
				payload.Add("overrideAppId", overrideAppId);
			}
			
			if (overrideSnid != string.Empty) 
			{
				payload.Add("overrideSnid", overrideSnid);
			}
			
			if (overrideLookupAppId != string.Empty) 
			{
				payload.Add("overrideLookupAppId", overrideLookupAppId);
			}
			
			if (partitionId != 0) 
			{
				payload.Add ("partitionId", partitionId);
			}
			
			dapi.Call ("experiment.logAndGetMultiWithVariantName", string.Empty, payload, sendImmediately, delegate(DapiResponse response)
			           {
				if (response.Error)
				{
					if (callback != null) 
					{
						callback(null, response.ErrorMessage);
					}
				} 
				else 
				{
					// The as-cast yields null when the data is not a Dictionary<string, object>,
					// so a successful response can reach the callback with null in both arguments.
					Dictionary<string, object> result = response.Data as Dictionary<string, object>;
					if (callback != null) 
					{
						callback(result, null);
					}
				} 
			});
		}
	}
}

/*
 * Wraps server identity and player-id operations behind one shared manager created by Initialize
 * and read through Singleton. Each method assembles a payload dictionary and sends it under a
 * named operation such as Identities.associate. The optional callback then receives either the
 * error text or the response data cast to a string-keyed dictionary. Several methods add list or
 * string arguments only when they are non-null and non-empty, and the player-id calls always send
 * a pseudo flag of 0 or 1. Initialize must run before Singleton, which otherwise throws.
 */
using System;
using System.Collections.Generic;
using CYRINO.Dravalin.ZMiniJSON;

namespace CYRINO.Dravalin
{
	public class LTIdentityManager
	{
		/// <summary>
		/// Gets the response dictionary on success or the error text on failure; the other argument
		/// is null.
		/// </summary>
		public delegate void LTIdentityManagerCallback(Dictionary<string, object> data, string errorMessage);
		
		private static LTIdentityManager instance;
		private DapiClientV2 dapi;
		
		private LTIdentityManager(DapiClientV2 dapi)
		{
			this.dapi = dapi;
		}

		/// <summary>
		/// Only the first call creates the instance; later calls return it and ignore their dapi
		/// argument.
		/// </summary>
		public static LTIdentityManager Initialize(DapiClientV2 dapi)
		{
			if(instance == null)
			{
				instance = new LTIdentityManager(dapi);
			}
			
			return instance;
		}
		
		public static LTIdentityManager Singleton
		{
			get
			{
				if(instance == null)
				{
					throw new Exception("Please initialize LTIdentityManager before calling the Singleton");
				}
				
				return instance;
			}
		}

		/// <summary>
		/// Links a network account to zid. The request carries one nested token dictionary holding
		/// appId, the network id as an int, userId and, depending on the network, a session value.
		/// </summary>
		public void Associate(string zid, ZDKSNID snId, string networkUserId, String accessToken, LTIdentityManagerCallback callback)
		{
			Dictionary<string, object> payload = new Dictionary<string, object> ();
			Dictionary<string, object> token = new Dictionary<string, object> ();
			
			token.Add ("appId", LTConstants.AppId);
			token.Add ("snId", (int)snId);
			token.Add ("userId", zid);
			
			// Facebook gets both the access token and the network user id in a nested session
			// dictionary; networkUserId is used only on this branch.
			if (snId == ZDKSNID.Facebook) {
				var session = new Dictionary<string, string>();
				session.Add ("access_token", accessToken);
				session.Add ("user_id", networkUserId);
				token.Add ("session", session);
			} else if (snId == ZDKSNID.GameCenter) {
				// Let the server deal with this case specially
			} else if (snId == ZDKSNID.Google) {
				// Google and every other network send the access token string directly as session,
				// while GameCenter adds no session key at all.
				token.Add ("session", accessToken);
			} else {
				token.Add ("session", accessToken);
			}
			
			payload.Add ("token", token);
			
			dapi.CallImmediate("Identities.associate", payload, delegate(DapiResponse response)
			                   {
				if (response.Error) 
				{
					if (callback != null) {
						callback(null, response.ErrorMessage);
					}
				} 
				else 
				{
					// A direct cast: null data passes through as null, but any data that is not a
					// dictionary throws InvalidCastException inside the response delegate.
					Dictionary<string, object> result = (Dictionary<string, object>) response.Data;
					if (callback != null) {
						callback(result, null);
					}
				}
			});
		}

		/// <summary>
		/// Arguments that are null or empty are left out, and the zid is sent under the key
		/// networkId.
		/// </summary>
		public void AssignPlayerIdToZid(String appId = null, String zid = null, String playerId = null, bool useSampleData = false, LTIdentityManagerCallback callback = null)
		{
			Dictionary<string, object> payload = new Dictionary<string, object> ();
			if (appId != null && appId.Length > 0) {
				payload.Add ("appId", appId);
			}
			if (zid != null && zid.Length > 0) {
				payload.Add ("networkId", zid);
			}
			if (playerId != null && playerId.Length > 0) {
				payload.Add ("playerId", playerId);
			}
			// useSampleData becomes the integer pseudo flag, 1 for true and 0 for false; this key
			// is always present.
			int pseudo = useSampleData ? 1 : 0;
			payload.Add ("pseudo", pseudo);
			
			// Uses dapi.Call with an empty second argument and a literal true in the position
			// where the experiment calls pass sendImmediately.
			dapi.Call("PlayerId.assign", string.Empty, payload, true, delegate(DapiResponse response)
			          {
				if (response.Error) 
				{
					if (callback != null) {
						callback(null, response.ErrorMessage);
					}
				} 
				else 
				{
					Dictionary<string, object> result = (Dictionary<string, object>) response.Data;
					if (callback != null) {
						callback(result, null);
					}
				}
			});
		}

		/// <summary>
		/// Same omission rules as AssignPlayerIdToZid, without a zid, sent to PlayerId.remove.
		/// </summary>
		public void RemovePlayerId(String appId = null, String playerId = null, bool useSampleData = false, LTIdentityManagerCallback callback = null)
		{
			Dictionary<string, object> payload = new Dictionary<string, object> ();
			if (appId != null && appId.Length > 0) {
				payload.Add ("appId", appId);
			}
			if (playerId != null && playerId.Length > 0) {
				payload.Add ("playerId", playerId);
			}
			int pseudo = useSampleData ? 1 : 0;
			payload.Add ("pseudo", pseudo);
			
			dapi.CallImmediate("PlayerId.remove", payload, delegate(DapiResponse response)
			{
				if (response.Error) 
				{
					if (callback != null) {
						callback(null, response.ErrorMessage);
					}
				} 
				else 
				{
					Dictionary<string, object> result = (Dictionary<string, object>) response.Data;
					if (callback != null) {
						callback(result, null);
					}
				}
			});
		}

		/// <summary>
		/// zids is added unconditionally, even when null or empty; snids is sent only when it has
		/// at least one entry.
		/// </summary>
		public void GetAllIdentitiesForZid(List<String> zids, List<Int32> snids = null, LTIdentityManagerCallback callback = null)
		{
			Dictionary<string, object> payload = new Dictionary<string, object> ();
			payload.Add ("zids", zids);
			if (snids != null && snids.Count > 0) {
				payload.Add ("snids", snids);
			}

			dapi.CallImmediate("Identities.get", payload, delegate(DapiResponse response)
			{
				if (response.Error) 
				{
					if (callback != null) {
						callback(null, response.ErrorMessage);
					}
				} 
				else 
				{
					Dictionary<string, object> result = (Dictionary<string, object>) response.Data;
					if (callback != null) {
						callback(result, null);
					}
				}
			});
		}

		/// <summary>
		/// Either list is omitted when null or empty, so a call with no arguments sends only pseudo
		/// set to 0.
		/// </summary>
		public void GetNetworkIdsForPlayerIds(List<String> playerIds = null, List<String> validNetworkSnids = null, bool useSampleData = false, LTIdentityManagerCallback callback = null)
		{
			Dictionary<string, object> payload = new Dictionary<string, object> ();
			if (playerIds != null && playerIds.Count > 0) {
				payload.Add("playerIds", playerIds);
			}
			if (validNetworkSnids != null && validNetworkSnids.Count > 0) {
				payload.Add ("validNetworkSnids", validNetworkSnids);
			}
			int pseudo = useSampleData ? 1 : 0;
			payload.Add ("pseudo", pseudo);
			
			dapi.CallImmediate("PlayerId.getNetworkIds", payload, delegate(DapiResponse response)
			{
				if (response.Error) 
				{
					if (callback != null) {
						callback(null, response.ErrorMessage);
					}
				} 
				else 
				{
					Dictionary<string, object> result = (Dictionary<string, object>) response.Data;
					if (callback != null) {
						callback(result, null);
					}
				}
			});
		}

		/// <summary>
		/// Sends zids under the key networkIds and queries PlayerId.get through dapi.Call, with
		/// true in the sendImmediately position.
		/// </summary>
		public void GetUserPlayerIdsInNetwork(List<String> zids = null, List<String> appIds = null, List<String> validNetworkSnids = null, bool useSampleData = false, LTIdentityManagerCallback callback = null)
		{
			Dictionary<string, object> payload = new Dictionary<string, object> ();
			if (zids != null && zids.Count > 0) {
				payload.Add ("networkIds", zids);
			}
			if (appIds != null && appIds.Count > 0) {
				payload.Add ("appIds", appIds);
			}
			if (validNetworkSnids != null && validNetworkSnids.Count > 0) {
				payload.Add ("validNetworkSnids", validNetworkSnids);
			}
			int pseudo = useSampleData ? 1 : 0;
			payload.Add ("pseudo", pseudo);
			
			dapi.Call("PlayerId.get", string.Empty, payload, true, delegate(DapiResponse response)
			          {
				if (response.Error) 
				{
					if (callback != null) {
						callback(null, response.ErrorMessage);
					}
				} 
				else 
				{
					Dictionary<string, object> result = (Dictionary<string, object>) response.Data;
					if (callback != null) {
						callback(result, null);
					}
				}
			});
		}
		
		/// <summary>
		/// Sends an empty payload, so no argument here selects which identity is affected.
		/// </summary>
		public void Disassociate(LTIdentityManagerCallback callback)
		{
			Dictionary<string, object> payload = new Dictionary<string, object> ();

			dapi.CallImmediate ("Identities.disassociate", payload, delegate(DapiResponse response) 
			                    {
				if (response.Error) 
				{
					if (callback != null) {
						callback(null, response.ErrorMessage);
					}
				} 
				else 
				{
					Dictionary<string, object> result = (Dictionary<string, object>) response.Data;
					if (callback != null) {
						callback(result, null);
					}
				}
			});
		}
	}
}

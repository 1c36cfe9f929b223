/*
 * Brings up one device session at start-up. It reuses the stored user key or, failing that,
 * registers the device through DAPI and stores the key that comes back. A failed registration
 * parks a retry on connection changes, and it keeps waiting until a registration succeeds. Every
 * success feeds the session manager through AddSession.
 */
using System.Collections.Generic;

namespace CYRINO.Dravalin
{
	/// <summary>
	/// Brings up the device session: the one kept in the key store, else a new one from registering
	/// this device through DAPI, which is then kept.
	/// </summary>
	public class LTAuth
	{
		private readonly DapiClientV2 dapi;
		private readonly LTUsersessionManager sessions;
		private readonly LTUserKeyStore keyStore;

		private static LTAuth instance;

		private LTAuth(DapiClientV2 dapi, LTUsersessionManager sessions, LTUserKeyStore keyStore)
		{
			this.dapi = dapi;
			this.sessions = sessions;
			this.keyStore = keyStore;
		}

		/// <summary>
		/// Only the first call builds and starts the instance; later calls ignore their arguments
		/// and return that same instance.
		/// </summary>
		public static LTAuth Initialize(DapiClientV2 dapi, LTUsersessionManager sessions, LTUserKeyStore keyStore)
		{
			if (instance == null)
			{
				instance = new LTAuth(dapi, sessions, keyStore);
				instance.Start();
			}
			return instance;
		}

		private void Start()
		{
			UserKeyData stored = keyStore.RetrieveStoredUserKeyData();
			// A stored key counts only with a positive zid and a non-empty token; anything else
			// registers the device anew.
			if (stored.zid > 0 && !string.IsNullOrEmpty(stored.token))
				AddSession(stored);
			else
				RegisterDevice();
		}

		/// <summary>
		/// A failed registration is tried again on the next connection check.
		/// </summary>
		private void RegisterDevice()
		{
			var args = new Dictionary<string, object>
			{
				{ "userkey", keyStore.Userkey },
				{ "label", LTConstants.UserkeyLabel },
				{ "deviceName", LTConstants.DeviceName },
				{ "clientId", (int)LTConstants.ClientId }
			};
			dapi.CallImmediate("auth.registerDevice", args, response =>
			{
				var data = response.Data as Dictionary<string, object>;
				if (response.Error || data == null)
				{
					// Waits for the next connection change instead of retrying at once.
					SVEngineNotifications.ConnectionUpdated += RetryRegistration;
					return;
				}
				UserKeyData key = UserKeyData.FromJson(data);
				// The stored record takes its label and userkey from this device's values, so the
				// next Start finds a complete key and reuses it.
				key.label = LTConstants.UserkeyLabel;
				key.userkey = keyStore.Userkey;
				keyStore.StoreUserKeyData(key);
				AddSession(key);
			});
		}

		private void RetryRegistration()
		{
			// Unsubscribes first so that each connection change runs this only once and handlers
			// never pile up. While offline it subscribes again to wait for the next change.
			SVEngineNotifications.ConnectionUpdated -= RetryRegistration;
			if (SVNetStatus.IsOnline())
				RegisterDevice();
			else
				SVEngineNotifications.ConnectionUpdated += RetryRegistration;
		}

		private void AddSession(UserKeyData key)
		{
			sessions.AddSession(new LTUsersession(key.snid, LTConstants.AppId)
			{
				Zid = key.zid,
				UserId = key.userId,
				SessionToken = key.token,
				Expires = key.expires,
				PlayerId = key.playerId
			});
		}
	}
}

using System.Collections.Generic;
using UnityEngine;

namespace CYRINO.Dravalin
{
	/// <summary>
	/// Keeps the callbacks handed to native plug-ins. A plug-in answers by a message to the game
	/// object "LTCallbackHelper": OnNativeCallback with the JSON {callbackKey, data, errorMessage}.
	/// </summary>
	public class LTCallbackHelper : MonoBehaviour
	{
		private static LTCallbackHelper instance;
		private static int nextKey;
		private static readonly Dictionary<string, BFCallback> callbacks = new Dictionary<string, BFCallback>();

		/// <summary>
		/// Returns the key the plug-in answers under.
		/// </summary>
		public static string AddCallbackObjectToCallbackDictionary(BFCallback callback)
		{
			if (instance == null)
			{
				var go = new GameObject("LTCallbackHelper");
				instance = go.AddComponent<LTCallbackHelper>();
				DontDestroyOnLoad(go);
			}
			string key = "native" + nextKey++;
			callbacks[key] = callback;
			return key;
		}

		/// <summary>
		/// Hands data and errorMessage to the callback under the key, once.
		/// </summary>
		public void OnNativeCallback(string message)
		{
			var answer = ZMiniJSON.Json.Deserialize(message) as Dictionary<string, object>;
			string key = answer.GetOrDefault("callbackKey", (string)null);
			BFCallback callback;
			if (key == null || !callbacks.TryGetValue(key, out callback))
				return;
			callbacks.Remove(key);
			if (callback != null)
				callback(answer.GetDictionary("data"), answer.GetOrDefault("errorMessage", (string)null));
		}
	}
}

using System;

namespace CYRINO.Dravalin
{
	/// <summary>
	/// Keeps this device's user key and the UserKeyData of its session in the preferences, under
	/// LTConstants.UserkeyLabel.
	/// </summary>
	public class LTUserKeyStore
	{
		public static LTUserKeyStore Singleton { get; private set; }

		private string DataKey { get { return "LTUserKeyData." + LTConstants.UserkeyLabel; } }

		public static LTUserKeyStore Initialize()
		{
			if (Singleton == null)
				Singleton = new LTUserKeyStore();
			return Singleton;
		}

		/// <summary>
		/// Made once for this device and kept.
		/// </summary>
		public string Userkey
		{
			get
			{
				string key = Preferences.GetString("LTUserkey", "");
				if (key == "")
				{
					key = Guid.NewGuid().ToString("N");
					Preferences.SetString("LTUserkey", key);
					Preferences.Save();
				}
				return key;
			}
		}

		public UserKeyData RetrieveStoredUserKeyData()
		{
			return UserKeyData.FromJson(ZMiniJSON.Json.Deserialize(Preferences.GetString(DataKey, "")));
		}

		public void StoreUserKeyData(UserKeyData data)
		{
			Preferences.SetString(DataKey, ZMiniJSON.Json.Serialize(data.ToJson()));
			Preferences.Save();
		}
	}
}

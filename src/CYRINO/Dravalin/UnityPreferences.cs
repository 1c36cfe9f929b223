/*
 * Implements IPreferenceProvider by passing each call straight to Unity's PlayerPrefs, so an
 * instance can be handed to Preferences.Initialize.
 */
using UnityEngine;

namespace CYRINO.Dravalin
{
	public class UnityPreferences : IPreferenceProvider
	{
		public void DeleteAll()
		{
			PlayerPrefs.DeleteAll();
		}
		public void DeleteKey(string key)
		{
			PlayerPrefs.DeleteKey(key);
		}

		public float GetFloat(string key, float defaultVal = 0f)
		{
			return PlayerPrefs.GetFloat(key, defaultVal);
		}

		public int GetInt(string key, int defaultVal = 0)
		{
			return PlayerPrefs.GetInt(key, defaultVal);
		}

		/// <summary>
		/// A missing key reads as an empty string unless the caller gives another default.
		/// </summary>
		public string GetString(string key, string defaultVal = "")
		{
			return PlayerPrefs.GetString(key, defaultVal);
		}

		public bool HasKey(string key)
		{
			return PlayerPrefs.HasKey(key);
		}

		/// <summary>
		/// Setters change values in memory, and PlayerPrefs writes them to disk on Save or on
		/// application quit.
		/// </summary>
		public void Save()
		{
			PlayerPrefs.Save();
		}

		public void SetFloat(string key, float val)
		{
			PlayerPrefs.SetFloat(key, val);
		}

		public void SetInt(string key, int val)
		{
			PlayerPrefs.SetInt(key, val);
		}

		public void SetString(string key, string val)
		{
			PlayerPrefs.SetString(key, val);
		}
	}
}

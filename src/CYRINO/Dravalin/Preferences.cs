/*
 * Static front for key-value preference storage that forwards every call to one shared
 * IPreferenceProvider. Initialize must run before any other member, because until then the
 * provider field is null and each call throws NullReferenceException. Calling Initialize again
 * swaps the provider for all later calls.
 */
namespace CYRINO.Dravalin
{
	public class Preferences
	{
		private static IPreferenceProvider preferences;

		/// <summary>
		/// The private constructor prevents instances, so all access is static.
		/// </summary>
		private Preferences()
		{

		}

		public static void DeleteAll()
		{
			preferences.DeleteAll();
		}

		public static void DeleteKey(string key)
		{
			preferences.DeleteKey(key);
		}

		public static float GetFloat(string key, float defaultVal = 0f)
		{
			return preferences.GetFloat(key, defaultVal);
		}

		public static int GetInt(string key, int defaultVal = 0)
		{
			return preferences.GetInt(key, defaultVal);
		}

		public static string GetString(string key, string defaultVal = "")
		{
			return preferences.GetString(key, defaultVal);
		}

		public static bool HasKey(string key)
		{
			return preferences.HasKey(key);
		}

		public static void Initialize(IPreferenceProvider localPreferences)
		{
			preferences = localPreferences;
		}

		public static void Save()
		{
			preferences.Save();
		}

		public static void SetFloat(string key, float val)
		{
			preferences.SetFloat(key, val);
		}

		public static void SetInt(string key, int val)
		{
			preferences.SetInt(key, val);
		}

		public static void SetString(string key, string val)
		{
			preferences.SetString(key, val);
		}
	}
}

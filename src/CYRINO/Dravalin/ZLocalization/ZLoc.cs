using System.Collections.Generic;

namespace CYRINO.Dravalin.ZLocalization
{
	/// <summary>
	/// The game's localizer, set by ConfigureLocalization, and shortcuts to it.
	/// </summary>
	public static class ZLoc
	{
		public static ILocalizer instance { get; set; }

		/// <summary>
		/// Translates with the replacements given as name, value, name, value, ...
		/// </summary>
		public static string T2(string pkg, string key, params object[] keyValuePairs)
		{
			var replacements = new Dictionary<string, object>();
			for (int i = 0; i + 1 < keyValuePairs.Length; i += 2)
				replacements[keyValuePairs[i].ToString()] = keyValuePairs[i + 1];
			return instance.T(pkg, key, replacements);
		}

		public static ILocalizerToken TK(string pkg, string key, string attributes, int count)
		{
			return instance.TK(pkg, key, attributes, count);
		}
	}
}

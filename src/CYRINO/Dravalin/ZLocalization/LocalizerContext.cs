/*
 * Lets callers ask a FastLocalizer for text by short key within one bundle: get, pluralize and
 * token pass the bundle name and the completed key, while name passes neither. The prefix,
 * separator and suffix persist across calls until reset restores the defaults.
 */
using System.Collections.Generic;

namespace CYRINO.Dravalin.ZLocalization
{
	/// <summary>
	/// A localizer bound to one bundle. Keys are completed as prefix + separator + key + suffix
	/// while a prefix is set, and as key + suffix otherwise.
	/// </summary>
	public class LocalizerContext : ILocalizerContext
	{
		private readonly FastLocalizer localizer;
		private readonly string bundleName;

		public LocalizerContext(FastLocalizer localizer, string bundleName)
		{
			this.localizer = localizer;
			this.bundleName = bundleName;
			// Sets the defaults, so the separator starts as an underscore rather than null.
			reset();
		}

		public string prefix { get; set; }
		public string separator { get; set; }
		public string suffix { get; set; }

		private string Key(string key)
		{
			// With prefix "shop" and the default separator, "title" becomes "shop_title"; an empty
			// prefix also drops the separator.
			return (string.IsNullOrEmpty(prefix) ? string.Empty : prefix + separator) + key + suffix;
		}

		public string get(string key, Dictionary<string, object> replacements = null)
		{
			return localizer.Translate(bundleName, Key(key), replacements);
		}

		public object name(string value, string gender = "masc")
		{
			return localizer.CreateName(value, gender);
		}

		public object pluralize(string key, int count)
		{
			return localizer.Token(bundleName, Key(key), count);
		}

		public void reset()
		{
			prefix = string.Empty;
			separator = "_";
			suffix = string.Empty;
		}

		public object token(string key, string attributes = "", int count = FastLocalizer.kNoCount)
		{
			return localizer.CreateToken(bundleName, Key(key), attributes, count);
		}
	}
}

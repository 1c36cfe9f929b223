using System.Collections.Generic;
using System.Globalization;

namespace CYRINO.Dravalin.ZLocalization
{
	/// <summary>
	/// The strings of one locale, in named bundles.
	/// </summary>
	public class StringPackage
	{
		public ILocale locale;
		public Dictionary<string, StringBundle> bundles = new Dictionary<string, StringBundle>();

		/// <summary>
		/// Null when the package has no bundle of that name.
		/// </summary>
		public StringBundle GetBundle(string name)
		{
			StringBundle bundle;
			return name != null && bundles.TryGetValue(name, out bundle) ? bundle : null;
		}
	}

	/// <summary>
	/// strings: key → text. defaultAttributes: key → attributes (for a message, placeholder →
	/// attributes). cases: message key → placeholder → encoded token → case. variations: key →
	/// encoded token (or, for a message, the tokens' codes joined) → text.
	/// </summary>
	public class StringBundle
	{
		public Dictionary<string, string> strings = new Dictionary<string, string>();
		public Dictionary<string, object> defaultAttributes = new Dictionary<string, object>();
		public Dictionary<string, object> cases = new Dictionary<string, object>();
		public Dictionary<string, object> variations = new Dictionary<string, object>();
	}

	public class StringPointer
	{
		public string value { get; set; }
	}

	/// <summary>
	/// A locale named by its code, such as "de_DE" (language, then country), with the number
	/// separators its package gives.
	/// </summary>
	public class LocaleInfo : ILocale
	{
		private static readonly string[] rtlLanguages = { "ar", "he", "fa", "ur" };

		public string Code { get; set; }
		public string GroupSeparator = ",";
		public string DecimalSeparator = ".";
		public string Language { get { return Code.Split('_')[0].ToLowerInvariant(); } }
		public string Country { get { var parts = Code.Split('_'); return parts.Length > 1 ? parts[1] : string.Empty; } }
		public bool IsRtl { get { return System.Array.IndexOf(rtlLanguages, Language) >= 0; } }

		public CultureInfo CultureInfo
		{
			get
			{
				var culture = (CultureInfo)CultureInfo.InvariantCulture.Clone();
				culture.NumberFormat.NumberGroupSeparator = GroupSeparator;
				culture.NumberFormat.NumberDecimalSeparator = DecimalSeparator;
				return culture;
			}
		}
	}

	public static class Utilities
	{
		public static string JoinList(List<string> items, string separator)
		{
			return string.Join(separator, items);
		}
	}
}

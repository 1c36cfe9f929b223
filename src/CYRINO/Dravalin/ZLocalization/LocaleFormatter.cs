using System;
using System.Globalization;

namespace CYRINO.Dravalin.ZLocalization
{
	/// <summary>
	/// Formats values for the current locale (the localizer's, else the invariant culture). A style
	/// other than "number" and "percent" gives the plain value.
	/// </summary>
	public static class LocaleFormatter
	{
		public static string formatNumber(double value, string style)
		{
			CultureInfo culture = ZLoc.instance != null ? ZLoc.instance.Locale.CultureInfo : CultureInfo.InvariantCulture;
			switch (style)
			{
				case "number": return value.ToString(value == Math.Floor(value) ? "N0" : "N", culture);
				case "percent": return (value / 100).ToString("P0", culture);
				default: return value.ToString(culture);
			}
		}
	}
}

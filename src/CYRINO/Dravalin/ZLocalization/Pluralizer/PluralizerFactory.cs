using System;

namespace CYRINO.Dravalin.ZLocalization.Pluralizer
{
	public static class PluralizerFactory
	{
		/// <summary>
		/// French counts 0 and 1 as singular; English, German and the other languages 1 alone.
		/// </summary>
		public static IPluralizer NewPluralizer(ILocale locale)
		{
			return new CountPluralizer(locale.Language == "fr" ? 2 : 1);
		}
	}

	public class CountPluralizer : IPluralizer
	{
		private readonly int singularBelow;

		public CountPluralizer(int singularUpTo)
		{
			singularBelow = singularUpTo;
		}

		public string DeterminePluralType(double count)
		{
			double size = Math.Abs(count);
			return (singularBelow == 1 ? size == 1 : size < 2) ? "singular" : "plural";
		}
	}
}

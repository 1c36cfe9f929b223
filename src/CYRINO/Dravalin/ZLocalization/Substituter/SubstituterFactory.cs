namespace CYRINO.Dravalin.ZLocalization.Substituter
{
	public static class SubstituterFactory
	{
		/// <summary>
		/// The possessive of English and German; null for other languages.
		/// </summary>
		public static ISubstituter NewSubstituter(ILocale locale)
		{
			switch (locale.Language)
			{
				case "en": return new PossessiveSubstituter("'s", "'", "s");
				case "de": return new PossessiveSubstituter("s", "'", "sßxz");
				default: return null;
			}
		}
	}

	/// <summary>
	/// Adds the possessive ending, or only the short one after a word ending in a sibilant.
	/// </summary>
	public class PossessiveSubstituter : ISubstituter
	{
		private readonly string ending;
		private readonly string afterSibilant;
		private readonly string sibilants;

		public PossessiveSubstituter(string ending, string afterSibilant, string sibilants)
		{
			this.ending = ending;
			this.afterSibilant = afterSibilant;
			this.sibilants = sibilants;
		}

		public string MakePossessive(string input)
		{
			if (string.IsNullOrEmpty(input))
				return input;
			return input + (sibilants.IndexOf(char.ToLowerInvariant(input[input.Length - 1])) >= 0 ? afterSibilant : ending);
		}
	}
}

/*
 * Picks a conjugator by the locale's language code: listed codes get a Conjugator with a fresh
 * plugin instance, and any other language yields null.
 */
using System;
using System.Collections.Generic;

namespace CYRINO.Dravalin.ZLocalization.Conjugator
{
	public class ConjugatorFactory
	{
		private  static Dictionary<string, Type> _plugins = new Dictionary<string, Type>() {
			{ "de", typeof(ConjugateDe)},
			{ "es", typeof(ConjugateEs)},
			{ "fr", typeof(ConjugateFr)},
			{ "it", typeof(ConjugateIt)},
			{ "pt", typeof(ConjugatePt)},
		};

		public static bool HasConjugator(ILocale locale)
		{
			// The lookup matches locale.Language exactly against the table keys.
			return _plugins.ContainsKey(locale.Language);
		}

		public static IConjugator NewConjugator(ILocale locale)
		{
			Conjugator conjugator = null;
			if (ConjugatorFactory.HasConjugator(locale))
			{
				conjugator = new Conjugator();
				conjugator.Plugin = (IConjugatorPlugin)Activator.CreateInstance(_plugins[locale.Language]);
			}
			return conjugator;
		}
	}
}

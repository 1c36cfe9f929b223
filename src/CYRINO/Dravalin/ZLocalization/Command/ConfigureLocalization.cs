/*
 * Turns raw or already built string data into a FastLocalizer. It deserializes the data if needed,
 * merges override strings into the package, and attaches a conjugator, substituter and pluralizer
 * chosen from the package's locale. The result is installed as ZLoc.instance, and the locale code
 * is stored in LTConstants.
 */
using CYRINO.Dravalin.ZLocalization.Conjugator;
using CYRINO.Dravalin.ZLocalization.Pluralizer;
using CYRINO.Dravalin.ZLocalization.Serializer;
using CYRINO.Dravalin.ZLocalization.Substituter;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace CYRINO.Dravalin.ZLocalization.Command
{
	public class ConfigureLocalization
	{
		private void AddOverrides(StringPackage stringPackage, object overrides)
		{
			// Overrides are applied only when passed as bundle name to key to text; other shapes
			// are ignored, bundle names the package lacks are skipped, and each key replaces or
			// adds an entry.
			if (overrides != null && overrides is Dictionary<string, Dictionary<string, string>>)
			{
				Dictionary<string, Dictionary<string, string>> customStrings = overrides as Dictionary<string, Dictionary<string, string>>;

				foreach (string bundleName in customStrings.Keys)
				{
					StringBundle bundle = stringPackage.GetBundle(bundleName);
					if (bundle != null)
					{
						Dictionary<string, string> strings = customStrings[bundleName];
						foreach (string key in customStrings[bundleName].Keys)
						{
							bundle.strings[key] = strings[key];
						}
					}
				}
			}
		}

		public ILocalizer Execute(string localeCode, object stringData, object overrides = null)
		{
			if (string.IsNullOrEmpty(localeCode))
			{
				throw new Exception("Could not configure localization strings, localeCode must be provided.");
			}

			// With null stringData the method returns null and leaves ZLoc.instance as it was.
			FastLocalizer localizer = null;

			if (stringData != null)
			{
				StringPackage stringPackage = stringData as StringPackage;

				if (stringPackage == null)
				{
					IStringPackageSerializer serializer = SerializerFactory.NewSerializer(null);
					stringPackage = serializer.Deserialize(stringData);
				}

				AddOverrides(stringPackage, overrides);
				ILocale locale = stringPackage.locale;

				// Each factory is keyed by the package's locale; for a language outside
				// ConjugatorFactory's table the conjugator is null.
				IConjugator conjugator = ConjugatorFactory.NewConjugator(locale);

				ISubstituter substituter = SubstituterFactory.NewSubstituter(locale);

				IPluralizer pluralizer = PluralizerFactory.NewPluralizer(locale);

				localizer = new FastLocalizer(stringPackage);

				localizer.Conjugator = conjugator;
				localizer.Substituter = substituter;
				localizer.Pluralizer = pluralizer;

				LTConstants.LocaleCode = locale.Code;
				ZLoc.instance = localizer;
			}

			return localizer;
		}
	}
}

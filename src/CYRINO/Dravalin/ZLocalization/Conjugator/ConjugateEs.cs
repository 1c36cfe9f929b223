/*
 * Spanish contractions for the shared Conjugator: the preposition "de" or "a" before the article
 * "el" becomes "del" or "al", and Conjugate returns the mapped string unchanged.
 */
using System.Collections.Generic;

namespace CYRINO.Dravalin.ZLocalization.Conjugator
{
	public class ConjugateEs : IConjugatorPlugin
	{
		private static Dictionary<string, Dictionary<string, object>> CONJUGATIONS = new Dictionary<string, Dictionary<string, object>>()
		{
			{"el", new Dictionary<string, object>(){{"de","del"}, {"a","al"}}},
		};

		public Dictionary<string, Dictionary<string, object>> Conjugations { get { return CONJUGATIONS; } }

		public string Conjugate(object conjugation, string value)
		{
			return (string) conjugation;
		}
	}
}

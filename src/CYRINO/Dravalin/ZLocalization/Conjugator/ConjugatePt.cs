/*
 * Portuguese contractions for the shared Conjugator: "de", "em", "por" and "a" fuse with the
 * articles o, a, os and as, so em + "a casa" becomes "na casa"; Conjugate returns the mapped
 * string.
 */
using System.Collections.Generic;
namespace CYRINO.Dravalin.ZLocalization.Conjugator
{
	public class ConjugatePt : IConjugatorPlugin
	{
		private static Dictionary<string, Dictionary<string, object>> CONJUGATIONS = new Dictionary<string, Dictionary<string, object>>()
		{
			{"o", new Dictionary<string, object>(){{"de","do"}, {"em","no"}, {"por","pelo"}, {"a","ao"}}},
			{"a", new Dictionary<string, object>(){{"de","da"}, {"em","na"}, {"por","pela"}, {"a","à"}}},
			{"os", new Dictionary<string, object>(){{"de","dos"}, {"em","nos"}, {"por","pelos"}, {"a","aos"}}},
			{"as", new Dictionary<string, object>(){{"de","das"}, {"em","nas"}, {"por","pelas"}, {"a","às"}}},
		};

		public Dictionary<string, Dictionary<string, object>> Conjugations { get { return CONJUGATIONS; } }

		public string Conjugate(object conjugation, string value)
		{
			return (string) conjugation;
		}
	}
}

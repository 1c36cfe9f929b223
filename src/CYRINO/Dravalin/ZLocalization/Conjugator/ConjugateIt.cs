/*
 * Italian articulated prepositions for the shared Conjugator: each article key maps the six
 * prepositions a, su, con, in, di and da to their fused form, and Conjugate returns that form as
 * it is. The "l'" key ends in an apostrophe, so Conjugator matches it with no following space and
 * joins its result straight to the noun: di + "l'amico" gives "dell'amico".
 */
using System.Collections.Generic;

namespace CYRINO.Dravalin.ZLocalization.Conjugator
{
	public class ConjugateIt : IConjugatorPlugin
	{
		private static Dictionary<string, Dictionary<string, object>> CONJUGATIONS = new Dictionary<string, Dictionary<string, object>>()
		{
			{"le", new Dictionary<string, object>(){{"a","alle"}, {"su","sulle"}, {"con","colle"}, {"in","nelle"}, {"di","delle"}, {"da","dalle"}}},
			{"lo", new Dictionary<string, object>(){{"a","allo"}, {"su","sullo"}, {"con","collo"}, {"in","nello"}, {"di","dello"}, {"da","dallo"}}},
			{"il", new Dictionary<string, object>(){{"a","al"}, {"su","sul"}, {"con","col"}, {"in","nel"}, {"di","del"}, {"da","dal"}}},
			{"gli", new Dictionary<string, object>(){{"a","agli"}, {"su","sugli"}, {"con","cogli"}, {"in","negli"}, {"di","degli"}, {"da","dagli"}}},
			{"l'", new Dictionary<string, object>(){{"a","all'"}, {"su","sull'"}, {"con","coll'"}, {"in","nell'"}, {"di","dell'"}, {"da","dall'"}}},
			{"i", new Dictionary<string, object>(){{"a","ai"}, {"su","sui"}, {"con","coi"}, {"in","nei"}, {"di","dei"}, {"da","dai"}}},
			{"la", new Dictionary<string, object>(){{"a","alla"}, {"su","sulla"}, {"con","colla"}, {"in","nella"}, {"di","della"}, {"da","dalla"}}},
		};

		public Dictionary<string, Dictionary<string, object>> Conjugations { get { return CONJUGATIONS; } }

		public string Conjugate(object conjugation, string value)
		{
			return (string) conjugation;
		}
	}
}

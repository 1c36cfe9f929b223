/*
 * French contractions of a preposition with the following article, for the shared Conjugator. Most
 * entries are fixed strings, but "de" before "des" depends on the first letter of the following
 * word.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace CYRINO.Dravalin.ZLocalization.Conjugator
{
	public class ConjugateFr : IConjugatorPlugin
	{
		private static Regex FIRST_LETTER = new Regex(@"(?<firstLetter>\S)");
		private const string VOWEL = "vowel";
		private const string CONSONANT = "consonant";

		private static Dictionary<string, int> VOWELS = new Dictionary<string, int>()
		{
			{"a",1 }, {"à",1 }, {"á",1 }, {"â",1 }, {"ä",1 },
			{"e",1 }, {"è",1 }, {"é",1 }, {"ê",1 }, {"ë",1 },
			{"i",1 }, {"ì",1 }, {"í",1 }, {"î",1 }, {"ï",1 },
			{"o",1 }, {"ò",1 }, {"ó",1 }, {"ô",1 }, {"ö",1 },
			{"u",1 }, {"ù",1 }, {"ú",1 }, {"û",1 }, {"ü",1 }
		};

		private static Dictionary<string, Dictionary<string, object>> CONJUGATIONS = new Dictionary<string, Dictionary<string, object>>()
		{
			{"le", new Dictionary<string, object> {{"de","du"}, {"à","au"}}},
			{"les", new Dictionary<string, object> {{"de","des"}, {"à","aux"}}},
			{"un", new Dictionary<string, object> {{"de","d'un"}}},
			{"une", new Dictionary<string, object> {{"de","d'une"}}},
			{"des", new Dictionary<string, object> {{"de", new Dictionary<string, string>{{VOWEL, "d'"}, {CONSONANT, "de"}}}}},
		};

		public Dictionary<string, Dictionary<string, object>> Conjugations { get { return CONJUGATIONS; } }

		public string Conjugate(object conjugation, string val)
		{
			if (conjugation is string)
			{
				return (string) conjugation;
			}
			else
			{
				// Only a nested dictionary reaches here, as in the "des" entry. Example: de + "des
				// amis" leaves "amis", whose first letter "a" is in VOWELS, giving "d'" and, since
				// that ends in an apostrophe, "d'amis"; "des chats" gives "de chats".
				Dictionary<string, string> conjugations = conjugation as Dictionary<string, string>;
				Match match = FIRST_LETTER.Match(val);

				if (match.Success)
				{
					string firstLetter = match.Groups["firstLetter"].Value.ToLower();
					return VOWELS.ContainsKey(firstLetter) ? conjugations[VOWEL] : conjugations[CONSONANT];
				}

				// A value with no non-space character takes the consonant form.
				return conjugations[CONSONANT];
			}
		}
	}
}

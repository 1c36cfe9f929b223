/*
 * German conjugator plugin whose contraction table is exposed through Conjugations; Conjugate
 * returns the table entry it is handed and ignores the value.
 */
using System.Collections.Generic;

namespace CYRINO.Dravalin.ZLocalization.Conjugator
{
	/// <summary>
	/// Maps article, then preposition, to the merged form, e.g. "das" after "in" gives "ins".
	/// </summary>
	public class ConjugateDe : IConjugatorPlugin
	{
		/// <summary>
		/// "die" has only one entry, "zur"; pairs absent from the table have no entry to return.
		/// </summary>
		private static Dictionary<string, Dictionary<string, object>> CONJUGATIONS = new Dictionary<string, Dictionary<string, object>>()
		{
			{"der", new Dictionary<string, object>(){{"an","am"}, {"bei","beim"}, {"in","im"}, {"von","vom"}, {"zu","zum"}}},
			{"die", new Dictionary<string, object>(){{"zu","zur"}}},
			{"das", new Dictionary<string, object>(){{"an","ans"}, {"in","ins"}, {"zu","zum"}, {"von","vom"}, {"bei","beim"}}},
			{"dem", new Dictionary<string, object>(){{"an","am"}, {"bei","beim"}, {"in","im"}, {"von","vom"}, {"zu","zum"}}},
		};

		public Dictionary<string, Dictionary<string, object>> Conjugations { get { return CONJUGATIONS; } }

		public string Conjugate(object conjugation, string value)
		{
			// Every table value is a string, so this cast succeeds for any entry taken from the
			// table.
			return (string) conjugation;
		}
	}
}

/*
 * Joins a preposition (the antecedent) to a phrase, replacing the pair with a contracted form when
 * the phrase starts with an article the language plugin knows. Setting Plugin clears the cached
 * regex, and Format rebuilds it from the plugin's article keys on first use. A plugin must
 * therefore be set before Format is called.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;

namespace CYRINO.Dravalin.ZLocalization.Conjugator
{
	public class Conjugator : IConjugator
	{
		private static Regex TRAILING_SPACES = new Regex(@"\s+$");
		private  static Dictionary<string, object> EMPTY_OBJECT = new Dictionary<string, object>();
		private const string EMPTY_STRING = "";
		private const string APOSTROPHE = "'";
		private const string SPACE = " ";

		private IConjugatorPlugin plugin;
		private Regex conjunctionRegex;

		public IConjugatorPlugin Plugin
		{
			get
			{
				return plugin;
			}

			set
			{
				plugin = value;
				conjunctionRegex = null;
			}
		}

		public string Format(string antecedent, string replacement, bool useSpace)
		{
			if (conjunctionRegex == null)
			{
				conjunctionRegex = GetConjugationPattern();
			}

			string actualReplacement = replacement;
			// This default is the result whenever no known article starts the phrase or the plugin
			// has no entry for this antecedent.
			string actualReplacementString = !useSpace ?  antecedent + replacement : antecedent + SPACE + replacement;
			MatchCollection match = conjunctionRegex.Matches(replacement);

			if (match.Count > 0)
			{
				Match matchValue = match[0];
				string conjunctionValue = matchValue.Value;
				int cCount = conjunctionValue.Length;
				conjunctionValue = conjunctionValue.ToLower();
				conjunctionValue = TRAILING_SPACES.Replace(conjunctionValue, EMPTY_STRING);

				// Example with the Italian plugin: di + "il gatto" matches "il ", cCount is 3, the
				// key is "il", the remainder is "gatto", the mapped form is "del", and the result
				// is "del gatto".
				actualReplacement = replacement.Substring(cCount);
				Dictionary<string,Dictionary<string,object>> conjugations = plugin.Conjugations;
				Dictionary<string, object> conjugationObject = EMPTY_OBJECT;
				if (conjugations.ContainsKey(conjunctionValue))
				{
					conjugationObject = conjugations[conjunctionValue];
				}

				string antecendentValue = antecedent.ToLower();
				if (conjugationObject.ContainsKey(antecendentValue))
				{
					object conjugationValue = conjugationObject[antecendentValue];
					antecedent = plugin.Conjugate(conjugationValue, actualReplacement);
					// A form ending in an apostrophe joins without a space, whatever useSpace was
					// passed in.
					useSpace = !antecedent.EndsWith(APOSTROPHE);
					actualReplacementString = !useSpace ? antecedent + actualReplacement : antecedent + SPACE + actualReplacement;
				}
			}

			return actualReplacementString;
		}

		private Regex GetConjugationPattern()
		{
			List<string> conjunctions = new List<string>();
			foreach (string conjunction in plugin.Conjugations.Keys)
			{
				// Article keys get a trailing space so that "i " does not match the start of "il";
				// keys ending in an apostrophe attach directly to the next word.
				if (conjunction[conjunction.Length -1] != '\'')
				{
					conjunctions.Add(conjunction + SPACE);
				}
				else
				{
					conjunctions.Add(conjunction);
				}
			}

			string conjunctionList = Utilities.JoinList(conjunctions, "|");
			return new Regex("^(" + conjunctionList + ")", RegexOptions.IgnoreCase);
		}
	}
}

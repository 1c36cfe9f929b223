using System;
using CYRINO.Dravalin.ZLocalization.Pluralizer;

namespace CYRINO.Dravalin.ZLocalization
{
	/// <summary>
	/// A word to put into a message, with the grammar it takes there. Its code has one character a
	/// place, '0' where the place is unset: index (1-9), article (i, d), gender (m, f, c, n),
	/// number (s, p) and case (n, a, d, g).
	/// </summary>
	public class LocalizerToken : ILocalizerToken
	{
		private static readonly string[] articles = { "indefinite", "definite" };
		private static readonly string[] genders = { "masc", "fem", "common", "neuter" };
		private static readonly string[] numbers = { "singular", "plural" };
		private static readonly string[] caseNames = { "nominative", "accusative", "dative", "genitive" };

		public object val;
		public IPluralizer pluralizer;
		public string context;
		public string key;
		public int count = FastLocalizer.kNoCount;
		public string gender = string.Empty;
		public string article = string.Empty;
		public string plural = string.Empty;
		public string cases = string.Empty;
		public int index = -1;
		public bool possessive;
		public bool isName;
		public bool silent;

		/// <summary>
		/// Sets an attribute from a bundle by its name; an unknown name is ignored.
		/// </summary>
		public void SetProperty(string name, object value)
		{
			string text = Convert.ToString(value);
			switch (name)
			{
				case "gender": gender = text; break;
				case "article": article = text; break;
				case "plural": plural = text; break;
				case "case":
				case "cases": cases = text; break;
				case "count": count = Convert.ToInt32(value); break;
				case "index": index = Convert.ToInt32(value); break;
				case "possessive": possessive = Convert.ToBoolean(value); break;
				case "silent": silent = Convert.ToBoolean(value); break;
			}
		}

		/// <summary>
		/// With a count, the number is the pluralizer's.
		/// </summary>
		public string Encode()
		{
			string number = count != FastLocalizer.kNoCount && pluralizer != null ? pluralizer.DeterminePluralType(count) : plural;
			return new string(new[]
			{
				index >= 0 && index < 9 ? (char)('1' + index) : '0',
				Code(articles, article),
				Code(genders, gender),
				Code(numbers, number),
				Code(caseNames, cases)
			});
		}

		public void Decode(string encodedString)
		{
			index = encodedString[0] == '0' ? -1 : encodedString[0] - '1';
			article = Name(articles, encodedString[1]);
			gender = Name(genders, encodedString[2]);
			plural = Name(numbers, encodedString[3]);
			cases = Name(caseNames, encodedString[4]);
		}

		/// <summary>
		/// The set attributes, comma-separated.
		/// </summary>
		public string Attributes
		{
			get
			{
				var set = new System.Collections.Generic.List<string>();
				foreach (var attribute in new[] { article, gender, plural, cases })
					if (!string.IsNullOrEmpty(attribute))
						set.Add(attribute);
				return string.Join(",", set.ToArray());
			}
		}

		private static char Code(string[] names, string name)
		{
			return Array.IndexOf(names, name) >= 0 ? name[0] : '0';
		}

		private static string Name(string[] names, char code)
		{
			foreach (var name in names)
				if (name[0] == code)
					return name;
			return string.Empty;
		}

		public override string ToString()
		{
			return val == null ? string.Empty : val.ToString();
		}
	}
}

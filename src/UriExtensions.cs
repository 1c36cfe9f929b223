using System;
using UnityEngine;
using System.Linq;
using System.Collections.Generic;

/// <summary>
/// Some helpers for dealing with System.Uri
/// </summary>
public static class UriExtensions
{

	/// <summary>
	/// Decodes the query component of a Uri into keys and values
	/// The Uri does not have to begin with a "?" character.
	/// Empty arguments are ignored. Empty values map to empty strings.
	/// </summary>
	public static Dictionary<string, string> DecodeQueryParameters(this Uri uri) {
		var dict = new Dictionary<string, string>();
		if (uri.Query.Length > 0) {
			foreach (var pair in uri.Query.TrimStart('?').Split(queryArgDelimiters, StringSplitOptions.RemoveEmptyEntries)) {
				// Only the first '=' splits, so the value keeps its own, such as base64 padding:
				// "k=a==" gives the value "a==".
				var keyValue = pair.Split(queryKvpDelimiter, 2, StringSplitOptions.RemoveEmptyEntries);
				if (keyValue.Length > 2) {
					// A repeated key makes Add throw ArgumentException.
					dict.Add(WWW.UnEscapeURL(keyValue[0]), WWW.UnEscapeURL(string.Join("=", keyValue, 1, keyValue.Length - 1)));
				} else if (keyValue.Length == 2) {
					dict.Add(WWW.UnEscapeURL(keyValue[0]), WWW.UnEscapeURL(keyValue[1]));
				} else if (keyValue.Length == 1) {
					// A pair such as "=v" also ends up here, with "v" as the key.
					dict.Add(WWW.UnEscapeURL(keyValue[0]), string.Empty);
				}
			}
		}
		return dict;
	}

	/// <summary>
	/// ':' also separates arguments, so "a=1:b=2" gives two pairs.
	/// </summary>
	private static readonly char[] queryArgDelimiters = new char[] {'&', ':'};
	private static readonly char[] queryKvpDelimiter = new char[] {'='};
}

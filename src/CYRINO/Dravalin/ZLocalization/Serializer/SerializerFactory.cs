using System;
using System.Collections.Generic;

namespace CYRINO.Dravalin.ZLocalization.Serializer
{
	public static class SerializerFactory
	{
		/// <summary>
		/// The string packages' JSON reader; there is one format, so options are not used.
		/// </summary>
		public static IStringPackageSerializer NewSerializer(object options)
		{
			return new JsonStringPackageSerializer();
		}
	}

	/// <summary>
	/// Reads {"locale": {"code", "groupSeparator", "decimalSeparator"}, "bundles": {name: {"strings", "defaultAttributes", "cases",
	/// "variations"}}}, given as JSON text or as the parsed tree.
	/// </summary>
	public class JsonStringPackageSerializer : IStringPackageSerializer
	{
		public StringPackage Deserialize(object input)
		{
			var tree = (input is string ? Serialize((string)input) : input) as Dictionary<string, object>;
			if (tree == null)
				throw new FormatException("A string package is a JSON object.");
			var locale = tree.GetDictionary("locale") ?? new Dictionary<string, object>();
			var package = new StringPackage
			{
				locale = new LocaleInfo
				{
					Code = locale.GetOrDefault("code", "en_US"),
					GroupSeparator = locale.GetOrDefault("groupSeparator", ","),
					DecimalSeparator = locale.GetOrDefault("decimalSeparator", ".")
				}
			};
			foreach (var entry in tree.GetDictionary("bundles") ?? new Dictionary<string, object>())
			{
				var data = (Dictionary<string, object>)entry.Value;
				var bundle = new StringBundle
				{
					defaultAttributes = data.GetDictionary("defaultAttributes") ?? new Dictionary<string, object>(),
					cases = data.GetDictionary("cases") ?? new Dictionary<string, object>(),
					variations = data.GetDictionary("variations") ?? new Dictionary<string, object>()
				};
				foreach (var text in data.GetDictionary("strings") ?? new Dictionary<string, object>())
					bundle.strings[text.Key] = Convert.ToString(text.Value);
				package.bundles[entry.Key] = bundle;
			}
			return package;
		}

		/// <summary>
		/// The tree of a package's JSON text, as Deserialize takes it.
		/// </summary>
		public object Serialize(string inputPackage)
		{
			return ZMiniJSON.Json.Deserialize(inputPackage);
		}
	}
}

// Stand-in for the MiniJSON helper the toolkit embeds: its two calls, with the parsing handed to System.Text.Json.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.Json;

namespace CYRINO.Dravalin.ZMiniJSON
{
	public static class Json
	{
		/// <summary>
		/// Objects become Dictionary&lt;string, object&gt;, arrays List&lt;object&gt;, whole numbers long,
		/// other numbers double; null when the text is not JSON.
		/// </summary>
		public static object Deserialize(string json)
		{
			if (json == null)
				return null;
			try
			{
				using (var doc = JsonDocument.Parse(json))
					return ToValue(doc.RootElement);
			}
			catch (JsonException)
			{
				return null;
			}
		}

		private static object ToValue(JsonElement e)
		{
			switch (e.ValueKind)
			{
				case JsonValueKind.Object:
					var dict = new Dictionary<string, object>();
					foreach (var p in e.EnumerateObject())
						dict[p.Name] = ToValue(p.Value);
					return dict;
				case JsonValueKind.Array:
					var list = new List<object>();
					foreach (var item in e.EnumerateArray())
						list.Add(ToValue(item));
					return list;
				case JsonValueKind.String:
					return e.GetString();
				case JsonValueKind.Number:
					long l;
					return e.TryGetInt64(out l) ? (object)l : e.GetDouble();
				case JsonValueKind.True:
					return true;
				case JsonValueKind.False:
					return false;
				default:
					return null;
			}
		}

		/// <summary>Dictionaries become objects, other collections arrays, enums their number; anything else its string.</summary>
		public static string Serialize(object obj)
		{
			using (var stream = new MemoryStream())
			{
				using (var writer = new Utf8JsonWriter(stream, new JsonWriterOptions { Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping }))
					Write(writer, obj);
				return Encoding.UTF8.GetString(stream.ToArray());
			}
		}

		private static void Write(Utf8JsonWriter w, object value)
		{
			switch (value)
			{
				case null: w.WriteNullValue(); break;
				case string s: w.WriteStringValue(s); break;
				case bool b: w.WriteBooleanValue(b); break;
				case char c: w.WriteStringValue(c.ToString()); break;
				// An enum is written as its number here, whereas MiniJSON writes an enum as its
				// name string.
				case Enum en: w.WriteNumberValue(Convert.ToInt64(en)); break;
				case float f: w.WriteNumberValue(f); break;
				case double d: w.WriteNumberValue(d); break;
				case decimal m: w.WriteNumberValue(m); break;
				case sbyte _: case byte _: case short _: case ushort _: case int _: case uint _: case long _:
					w.WriteNumberValue(Convert.ToInt64(value)); break;
				case ulong u: w.WriteNumberValue(u); break;
				case IDictionary dict:
					w.WriteStartObject();
					foreach (var key in dict.Keys)
					{
						w.WritePropertyName(Convert.ToString(key, CultureInfo.InvariantCulture));
						Write(w, dict[key]);
					}
					w.WriteEndObject();
					break;
				// Any other IEnumerable becomes an array here, whereas MiniJSON treats only an
				// IList as an array and writes other values as their ToString text.
				case IEnumerable items:
					w.WriteStartArray();
					foreach (var item in items)
						Write(w, item);
					w.WriteEndArray();
					break;
				default: w.WriteStringValue(Convert.ToString(value, CultureInfo.InvariantCulture)); break;
			}
		}
	}
}

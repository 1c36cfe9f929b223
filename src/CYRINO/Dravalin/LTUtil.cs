using System;
using System.Collections.Generic;

namespace CYRINO.Dravalin
{
	public static class LTUtil
	{
		/// <summary>
		/// The value under key converted to T (JSON numbers arrive as long or double), or def when
		/// the key is missing, null or not convertible.
		/// </summary>
		public static T GetOrDefault<T>(this Dictionary<string, object> dict, string key, T def)
		{
			return GetOrDefault<string, T>(dict, key, def);
		}

		public static V GetOrDefault<K, V>(this IDictionary<K, object> dict, K key, V def)
		{
			object value;
			if (dict == null || !dict.TryGetValue(key, out value) || value == null)
				return def;
			if (value is V)
				return (V)value;
			try
			{
				Type type = Nullable.GetUnderlyingType(typeof(V)) ?? typeof(V);
				if (type.IsEnum)
					return (V)Enum.ToObject(type, Convert.ToInt64(value));
				return (V)Convert.ChangeType(value, type, System.Globalization.CultureInfo.InvariantCulture);
			}
			catch (Exception e) when (e is InvalidCastException || e is FormatException || e is OverflowException)
			{
				return def;
			}
		}

		/// <summary>
		/// The value under key converted to T; throws when the key is missing.
		/// </summary>
		public static T GetOrThrow<T>(this Dictionary<string, object> dict, string key)
		{
			if (!dict.ContainsKey(key))
				throw new KeyNotFoundException("Missing key " + key);
			return dict.GetOrDefault(key, default(T));
		}

		public static Dictionary<string, object> GetDictionary(this Dictionary<string, object> dict, string key)
		{
			return dict.GetOrDefault(key, (Dictionary<string, object>)null);
		}
	}
}

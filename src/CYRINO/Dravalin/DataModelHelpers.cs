using System.Collections.Generic;
using System.Linq;

namespace CYRINO.Dravalin
{
	/// <summary>
	/// Reading reply data into models.
	/// </summary>
	public static class DataModelHelpers
	{
		/// <summary>
		/// value is the model loaded from json, or default(T) when it does not load.
		/// </summary>
		public static bool LoadJsonOrDefault<T>(object json, out T value) where T : ILoadJson, new()
		{
			value = new T();
			if (value.LoadJson(json))
				return true;
			value = default(T);
			return false;
		}

		/// <summary>
		/// The strings of the list under key; empty when there is none.
		/// </summary>
		public static List<string> GetStrings(this Dictionary<string, object> dict, string key)
		{
			var list = dict.GetOrDefault(key, (List<object>)null) ?? new List<object>();
			return list.Select(v => System.Convert.ToString(v)).ToList();
		}

		/// <summary>
		/// The whole numbers of the map under key; empty when there is none.
		/// </summary>
		public static Dictionary<string, long> GetLongs(this Dictionary<string, object> dict, string key)
		{
			return (dict.GetDictionary(key) ?? new Dictionary<string, object>()).ToDictionary(c => c.Key, c => System.Convert.ToInt64(c.Value));
		}

		/// <summary>
		/// The models loaded from the list under key; an entry that does not load is left out.
		/// </summary>
		public static List<T> GetModels<T>(this Dictionary<string, object> dict, string key) where T : ILoadJson, new()
		{
			var result = new List<T>();
			foreach (var entry in dict.GetOrDefault(key, (List<object>)null) ?? new List<object>())
			{
				T model;
				if (LoadJsonOrDefault(entry, out model))
					result.Add(model);
			}
			return result;
		}
	}
}

/*
 * Reads loosely typed Hashtable values from JSON deserialization into typed results. Bad entries
 * are swallowed rather than thrown: Get falls back to the default, the dictionary readers skip
 * entries, and the integer readers return zero.
 */
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// To help with "parsing" the results of JSON deserialization,
/// since they're loosely typed (especially when they're value types).
/// </summary>
public static class UntypedCollectionManglers
{
    public static IEnumerable<KeyValuePair<K,V>> CastKVP<K,V>(this Hashtable ht)
    {
        foreach (DictionaryEntry kvp in ht)
                yield return new KeyValuePair<K,V>((K) kvp.Key, (V) kvp.Value);
    }

    /// <summary>
    /// The runtime type must match T exactly, so a boxed double never satisfies Get&lt;float&gt;; a
    /// missing key, null or mismatch returns default(T).
    /// </summary>
    public static T Get<T>(this Hashtable ht, string key)
    {
        if(ht.ContainsKey(key) && ht[key] != null && typeof(T)==ht[key].GetType())
        {
            return (T)ht[key];
        }

        return default(T);
    }

    public static void GetDictionary(this Hashtable ht, string key, out SODictionary<float> dictionary, bool valuesAreStrings)
    {
        dictionary = new SODictionary<float>();
        foreach (DictionaryEntry child in ((Hashtable)ht[key]))
        {
            try
            {
                // An entry that fails to cast or parse is dropped and the rest are kept; a missing
                // key still throws, because foreach over null is outside the try.
                dictionary[(string)child.Key] = (valuesAreStrings ? float.Parse((string)child.Value) : (float)child.Value);
            }
            catch(Exception)
            {
            }
        }
    }

    public static void GetDictionary(this Hashtable ht, string key, out Dictionary<string, int> dictionary, bool valuesAreStrings)
    {
        dictionary = new Dictionary<string, int>();
        foreach (DictionaryEntry child in ((Hashtable)ht[key]))
        {
            try
            {
                // Non-string values are unboxed as float and truncated, so a boxed 2.9f gives 2; a
                // boxed int or double fails the unbox and is skipped.
                dictionary[(string)child.Key] = (valuesAreStrings ? int.Parse((string)child.Value) : (int)(float)child.Value);
            }
            catch(Exception)
            {
            }
        }
    }

    public static int GetInt32FromString(this Hashtable ht, string key)
    {
        int x = 0;
        try {
            // A missing key, a non-string value or unparsable text all leave x at zero.
            if (!int.TryParse((string) ht[key], out x)) {
            }
        } catch(Exception)
        {
        }
        return x;
    }

    public static long GetInt64FromString(this Hashtable ht, string key)
    {
        long l = 0;
        try {
            if (!long.TryParse((string) ht[key], out l)) {
            }
        } catch(Exception)
        {
        }
        return l;
    }

    public static void GetList(this Hashtable ht, string key, out List<string> list)
    {
        list = new List<string>(0);
        // Any element that is not a string throws here.
        foreach (string child in ((ArrayList)ht[key]))
        {
            list.Add(child);
        }
    }

}

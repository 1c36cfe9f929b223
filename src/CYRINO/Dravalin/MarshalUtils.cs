/*
 * Converts JSON text, or values already deserialized into string-keyed maps and object lists, into
 * typed collections of strings, ints and pointers, and serializes back. Each decoder uses direct
 * casts, so a value of the wrong shape throws InvalidCastException. A null input throws
 * NullReferenceException when it is enumerated or counted. The nested decoders call the flat ones
 * for each value or item, so one bad leaf fails the whole result.
 */
using System;
using System.Collections.Generic;

namespace CYRINO.Dravalin
{
    class MarshalUtils
    {
        public static IList<string> DecodeArrayOfStrings(string encodedArray)
        {
            // If the text does not decode to a list, the cast or the Count access throws.
            IList<object> list = (IList<object>)ZMiniJSON.Json.Deserialize(encodedArray);
            var result = new List<string>(list.Count);
            foreach (object o in list)
            {
                // Non-string elements such as numbers make this cast throw, while a null element
                // is kept as a null string.
                result.Add((string)o);
            }

            return result;
        }

        public static object DecodeJson(string json)
        {
            return ZMiniJSON.Json.Deserialize(json);
        }

        public static Dictionary<string, string> DecodeMapOfStrings(string jsonMap)
        {
            Dictionary<string, object> map = (Dictionary<string, object>)ZMiniJSON.Json.Deserialize(jsonMap);
            var result = new Dictionary<string, string>();
            foreach (KeyValuePair<string, object> keyValuePair in map)
            {
                // A value that is a number or a nested map makes this cast throw, while null
                // values are kept as null.
                result[keyValuePair.Key] = (string)keyValuePair.Value;
            }

            return result;
        }

        public static Dictionary<string, string> DecodeObjectToDictionary(object jsonObject)
        {
            var result = new Dictionary<string, string>();
            // Same as DecodeMapOfStrings, but it takes a value that has already been deserialized.
            Dictionary<string, object> map = (Dictionary<string, object>)jsonObject;
            foreach (KeyValuePair<string, object> keyValuePair in map)
            {
                result[keyValuePair.Key] = (string) keyValuePair.Value;
            }

            return result;
        }

        public static Dictionary<string, List<Dictionary<string, string>>> DecodeObjectToDictionaryOfListOfDictionaryOfString(object jsonObject)
        {
            var result = new Dictionary<string, List<Dictionary<string, string>>>();
            Dictionary<string, object> map = (Dictionary<string, object>)jsonObject;
            foreach (KeyValuePair<string, object> keyValuePair in map)
            {
                // Each value must itself be a list of flat string maps, or the inner decoder
                // throws.
                List<Dictionary<string, string>> list = DecodeObjectToListOfDictionaryOfString(keyValuePair.Value);
                result[keyValuePair.Key] = list;
            }

            return result;
        }

        public static Dictionary<string, List<string>> DecodeObjectToDictionaryOfListOfString(object jsonObject)
        {
            Dictionary<string, List<string>> result = new Dictionary<string, List<string>>();

            Dictionary<string, object> map = (Dictionary<string, object>)jsonObject;
            foreach (KeyValuePair<string, object> kvPair in map)
            {
                List<string> list = DecodeObjectToListOfString(kvPair.Value);
                result[kvPair.Key] = list;
            }

            return result;
        }

        public static List<Dictionary<string, string>> DecodeObjectToListOfDictionaryOfString(object jsonObject)
        {
            var result = new List<Dictionary<string, string>>();
            IList<object> list = (IList<object>)jsonObject;
            foreach (object o in list)
            {
                Dictionary<string, string> stringMap = DecodeObjectToDictionary(o);
                result.Add(stringMap);
            }

            return result;
        }

        public static List<IntPtr> DecodeObjectToListOfPointer(object jsonObject)
        {
            IList<object> list = (IList<object>) jsonObject;
            var result = new List<IntPtr>(list.Count);
            foreach (object o in list)
            {
                // Each element must already be a boxed IntPtr, and a boxed number of any other
                // type throws InvalidCastException when unboxed.
                result.Add((IntPtr)o);
            }

            return result;
        }

        public static List<string> DecodeObjectToListOfString(object jsonObject)
        {
            IList<object> list = (IList<object>)jsonObject;
            var result = new List<string>(list.Count);
            foreach (object o in list)
            {
                result.Add((string)o);
            }

            return result;
        }

        public static Dictionary<string, int> DecodeObjectToStringIntDictionary(object jsonObject)
        {
            var result = new Dictionary<string, int>();
            Dictionary<string, object> map = (Dictionary<string, object>)jsonObject;
            foreach (KeyValuePair<string, object> keyValuePair in map)
            {
                // Convert.ToInt32 parses numeric strings, turns null into 0, rounds doubles to
                // even (2.5 becomes 2 and 3.5 becomes 4), and throws OverflowException outside the
                // int range.
                result[keyValuePair.Key] = Convert.ToInt32(keyValuePair.Value);
            }

            return result;
        }

        public static string EncodeToJson(object obj)
        {
            return ZMiniJSON.Json.Serialize(obj);
        }
    }
}

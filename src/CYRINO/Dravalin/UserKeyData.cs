/*
 * Holds one user's key and login data and converts it to and from the dictionary form used for
 * JSON. ToJson writes every field under its own name, with snid as an int. FromJson reads the same
 * keys back, and any key that is missing takes a default.
 */
using System.Collections.Generic;
using UnityEngine;

namespace CYRINO.Dravalin
{
    public struct UserKeyData
    {
        public string label;
        public string userkey;
        public string userId;
        public long zid;
        public string token;
        public string playerId;
        public string expires;
        public ZDKSNID snid;

        public object ToJson()
        {
            Dictionary<string, object> data = new Dictionary<string, object>
            {
                { "label", label },
                { "userkey", userkey },
                { "userId", userId },
                { "zid", zid },
                { "token", token },
                { "playerId", playerId },
                { "expires", expires },
                { "snid", (int)snid}
            };
            return data;
        }

        public static UserKeyData FromJson(object hsh)
        {
            UserKeyData result;
            result = new UserKeyData();

            // The cast throws if hsh is a non-null object other than a string-keyed map. A null
            // hsh becomes an empty map, so every field takes its default.
            Dictionary<string, object> dictionary = (Dictionary<string, object>)hsh;
            if (dictionary == null)
                dictionary = new Dictionary<string, object>();

            result.label = dictionary.GetOrDefault("label", (string)null);
            result.userkey = dictionary.GetOrDefault("userkey", (string)null);
            result.userId = dictionary.GetOrDefault("userId", (string)null);
            result.zid = dictionary.GetOrDefault("zid", (long)0);
            result.token = dictionary.GetOrDefault("token", (string)null);
            result.playerId = dictionary.GetOrDefault("playerId", (string)null);
            result.expires = dictionary.GetOrDefault("expires", (string)null);
            // snid is read as an int, matching the int cast in ToJson, and then converted back to
            // the enum.
            result.snid = (ZDKSNID)dictionary.GetOrDefault("snid", (int)ZDKSNID.UNITY);
            
            return result;
        }
    }
}

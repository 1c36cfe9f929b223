using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// google 服务器上的用户数据
/// </summary>
public class PlayGameUserInfo
{
    public string displayName;
    public string playerId;
    public string name;
    /// <summary>
    /// Returns null when data does not deserialize to a JSON object. A missing key or a null value
    /// becomes an empty string, so callers can tell "no object" apart from "empty fields".
    /// </summary>
    public static PlayGameUserInfo Parse(string data)
    {
        Dictionary<string, object> dic = ZMiniJSON.Json.Deserialize(data) as Dictionary<string, object>;
        if (dic == null)
            return null;
        return new PlayGameUserInfo()
        {
            displayName = dic.ContainsKey("displayName") ? System.Convert.ToString(dic["displayName"]) : "",
            playerId = dic.ContainsKey("playerId") ? System.Convert.ToString(dic["playerId"]) : "",
            name = dic.ContainsKey("name") ? System.Convert.ToString(dic["name"]) : ""
        };
    }
}

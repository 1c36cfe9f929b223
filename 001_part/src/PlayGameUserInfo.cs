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
    /// Returns null when data does not deserialize to a JSON object. A missing key becomes an empty
    /// string, so callers can tell "no object" apart from "empty fields".
    /// </summary>
    public static PlayGameUserInfo Parse(string data)
    {
        Dictionary<string, object> dic = __Json.Deserialize(data) as Dictionary<string, object>;
        if (dic == null)
            return null;
        return new PlayGameUserInfo()
        {
            displayName = dic.ContainsKey("displayName") ? dic["displayName"].ToString() : "",
            playerId = dic.ContainsKey("playerId") ? dic["playerId"].ToString() : "",
            name = dic.ContainsKey("name") ? dic["name"].ToString() : ""
        };
    }
}

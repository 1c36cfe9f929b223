/*
 * Turns a JSON reply from the plugin into a status code, a data string and a table of any other
 * keys, read through tryGet.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// 定义与插件通信的Message基组数据结构
/// </summary>
public class SDKMessage
{

    /// <summary>
    /// Returns defaultVal when the reply had no extra keys, which leaves values null, or when it
    /// lacks this key.
    /// </summary>
    public string tryGet(string key, string defaultVal = "")
    {
        if (values != null && values.ContainsKey(key))
            return values[key];
        return defaultVal;
    }

    /// <summary>
    /// 标记 本次调用是否成功
    /// </summary>
    public int status = -1;
    /// <summary>
    /// 本次调用成功,需要返回给游戏方的数据
    /// </summary>
    public string data = "";

    /*其余任意键值对数据*/
    private Dictionary<string, string> values = null;

    public static SDKMessage Parse(string message)
    {
        SDKMessage m = new SDKMessage();
        // Empty, null or non-object input yields status -1 and data "", and Parse never returns
        // null.
        if (string.IsNullOrEmpty(message))
        {
        }
        else
        {
            Dictionary<string, object> data = ZMiniJSON.Json.Deserialize(message) as Dictionary<string, object>;
            if (data == null)
            {
            }
            else
            {
                // int.TryParse sets status to 0 on failure, so "status":"ok" gives 0 rather than
                // -1, while 1 or "1" gives 1.
                if (data.ContainsKey("status") && data["status"] != null)
                    int.TryParse(data["status"].ToString(), out m.status);
                if (data.ContainsKey("data"))
                    m.data = System.Convert.ToString(data["data"]);
                var itor = data.Keys.GetEnumerator();
                while (itor.MoveNext())
                {
                    string key = itor.Current;
                    // status and data are kept out of values, so tryGet("data") returns its
                    // default.
                    if ("status".Equals(key) || "data".Equals(key))
                    {
                        continue;
                    }
                    else
                    {
                        if (m.values == null)
                            m.values = new Dictionary<string, string>();
                        // Add cannot hit a duplicate here because the keys come from a dictionary.
                        // Every value is stored as its ToString text, and a null as "".
                        m.values.Add(key, System.Convert.ToString(data[key]));
                    }
                }
            }
        }
        return m;
    }
}

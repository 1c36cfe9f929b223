/*
 * Declares the shared contracts for the client layer. These are callback delegates for responses,
 * auth choices and sessions, interfaces that abstract preference storage and web requests and
 * responses, and integer enums of network and client ids. A web request reports back through its
 * write-only OnResponse setter, whose callback receives the request together with its response, so
 * one handler can tell which request finished.
 */
using System;
using System.Collections.Generic;

using System.Security.Cryptography;

using UnityEngine;
using Holoville.HOTween;

using CYRINO.Dravalin;
using ProtoBuf;

// -----------------------------------------------------------------------------

namespace CYRINO.Dravalin {
  /// <summary>
  /// Backwards compatible callback.
  /// </summary>
  public delegate void BFCallback(Dictionary<string, object> data, string errorMessage);

  public delegate void DapiResponseCallback(DapiResponse response);

  public delegate void LTAuthChoiceCallback(string pid, Action accept, Action cancel);

  public delegate void LTUsersessionCallback(LTUsersession session, string errorMessage);

  public interface ILoadJson {
    bool LoadJson(object obj);
  }

  public interface IPreferenceProvider {
    void Save();
    void DeleteAll();
    void DeleteKey(string key);
    void SetInt(string key, int val);
    void SetFloat(string key, float val);
    void SetString(string key, string val);
    int GetInt(string key, int defaultVal = 0);
    bool HasKey(string key);
    float GetFloat(string key, float defaultVal = 0);
    string GetString(string key, string defaultVal = "");
  }
  
  public interface IWebRequest : IDisposable {
    /// <summary>Post or Get</summary>
    void Send();
    float Age { get; }
    Action<IWebRequest, IWebResponse> OnResponse { set; }

    Dictionary<string,string> Parameters { get; set; }
    string Url { get; set; }
  }

  public interface IWebResponse {
    string Error { get; }
    string Text { get; }
    string Url { get; }
  }

  public delegate void DapiClientListener(DapiClientV2 dapiClient);

  /// <summary>
  /// Google and GooglePlay share the value 21, so an int 21 cast to this enum equals both and the
  /// two names cannot be told apart.
  /// </summary>
  public enum ZDKSNID : int {
    // these must stay synced w/ server static-enums
    Facebook              = 1,
    Google                = 21,
    GooglePlay            = 21,
    Twitter               = 13,
    CYRINO                    = 18,
    LTWithFriends         = 104,
    Anonymous             = 24,
    /// <summary>
    /// UNITY is 0, the default of any enum field, so an unassigned ZDKSNID reads as UNITY.
    /// </summary>
    UNITY                 = 0,
    GameCenter            = 36
  };

  public enum DRAVALINClientID {
    Web               = 1,
    iPhone            = 2,
    AndroidPhone      = 3,
    AndroidTablet     = 13,
    iPad              = 25,
    Kindle            = 24
  };

}

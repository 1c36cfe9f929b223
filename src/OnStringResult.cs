using UnityEngine;

/// <summary>
/// Receives one reply of the plug-in, sent to this object by name, and hands it to callback.
/// </summary>
public class OnStringResult : MonoBehaviour
{
    public System.Action<string> callback;

    void Awake()
    {
        DontDestroyOnLoad(gameObject);
    }

    public void OnResult(string result)
    {
        if (callback != null)
            callback(result);
        Destroy(gameObject);
    }
}

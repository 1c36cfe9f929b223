using UnityEngine;
using CYRINO.Dravalin;

public class UnityMessageReceiver : MonoBehaviour {
    public static string GAME_OBJECT = "GameManager";
    public static string LOCAL_NOTIFICATION = "ReceiveLocaleNotification";

    public static event System.Action<string, string, string, long> OnAndroidLocalNotificationReceived;

    // Raises the static event directly, removing the need to do a Unity SendMessage call.
    public static void RaiseAndroidLocalNotificationReceived(string notificationType, string creativeId, string trackData, long unixTime) {
        // The event is null when nothing is subscribed, and invoking it then would throw.
        if (OnAndroidLocalNotificationReceived != null) {
            OnAndroidLocalNotificationReceived(notificationType, creativeId, trackData, unixTime);
        }
    }

    // This method is left for iOS support.  Android does not use this method anymore.
    public void ReceiveLocaleNotification(string message) {
        // The message must be a JSON object. Each key that is missing becomes "unknown".
        var dict = (System.Collections.Generic.Dictionary<string, object>) ZMiniJSON.Json.Deserialize(message);
        string notificationType = dict.ContainsKey("trackerClass") ? dict["trackerClass"].ToString() : "unknown";
        string creativeId = dict.ContainsKey("creativeId") ? dict["creativeId"].ToString() : "unknown";
        string trackData = dict.ContainsKey("trackData") ? dict["trackData"].ToString() : "unknown";

        // The timestamp is taken when the message arrives here.
        RaiseAndroidLocalNotificationReceived(notificationType, creativeId, trackData, SVTime.CurrentUnix());
    }
}

// Stand-in for the game's Android local-notification plug-in and the system's alarm service (not
// the real ones): it keeps the queued notifications and, when one comes due, delivers it as Android
// does, a message to the game object "GameManager".
using System.Text.Json.Nodes;

namespace com.lv.supermaket.localnotification
{
    public class LocalNotification
    {
        private static readonly List<JsonObject> queued = new List<JsonObject>();
        private static readonly Timer alarm = new Timer(_ => DeliverDue(), null, 200, 200);

        /// <summary>The notifications waiting to come due.</summary>
        public static List<JsonObject> Queued { get { lock (queued) return queued.ToList(); } }
        public static bool BadgingEnabled { get; private set; }
        public static int Cleared { get; private set; }

        public static void _QueueLocalNotification(android.app.Activity activity, string notification)
        {
            lock (queued)
                queued.Add((JsonObject)JsonNode.Parse(notification));
        }

        public static void _CancelAllLocalNotifications(android.app.Activity activity)
        {
            lock (queued)
                queued.Clear();
        }

        /// <summary>Clears the delivered notifications from the status bar.</summary>
        public static void _ClearNotifications(android.app.Activity activity)
        {
            Cleared++;
        }

        public static void _EnableBadging(android.app.Activity activity, bool enable)
        {
            BadgingEnabled = enable;
        }

        private static void DeliverDue()
        {
            long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            List<JsonObject> due;
            lock (queued)
            {
                due = queued.Where(n => long.TryParse((string)n["firedateunixts"] ?? "0", out long at) && at <= now).ToList();
                queued.RemoveAll(due.Contains);
            }
            foreach (var n in due)
                com.unity3d.player.UnityPlayer.UnitySendMessage("GameManager", "ReceiveLocaleNotification", (n["userInfo"] ?? new JsonObject()).ToJsonString());
        }
    }
}

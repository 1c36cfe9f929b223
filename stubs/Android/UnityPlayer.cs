// Stand-in for the Java side of the Unity player on Android (not the real one): the activity and
// the message from native code to a named game object.
namespace android.app
{
    public class Activity
    {
    }
}

namespace com.unity3d.player
{
    public static class UnityPlayer
    {
        public static readonly android.app.Activity currentActivity = new android.app.Activity();

        public static void UnitySendMessage(string gameObject, string method, string message)
        {
            UnityEngine.Host.SendMessage(gameObject, method, message);
        }
    }
}

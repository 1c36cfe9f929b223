// Stand-in for the device's SDKs behind the game's Java plug-ins (not the real ones): what they
// read, taken from this machine, and how they answer the game.
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace com.lv.supermaket
{
    internal static class Device
    {
        /// <summary>This machine's id, 16 hex digits as an Android id has.</summary>
        public static string AndroidId
        {
            get
            {
                string id = File.Exists("/etc/machine-id") ? File.ReadAllText("/etc/machine-id").Trim() : "";
                if (id.Length < 16)
                    id = Hash(Environment.MachineName);
                return id.Substring(0, 16);
            }
        }

        public static string Hash(string text)
        {
            return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(text))).ToLowerInvariant();
        }

        public static Dictionary<string, object> DefaultInstallArguments()
        {
            return new Dictionary<string, object>
            {
                ["deviceId"] = AndroidId,
                ["osVersion"] = Environment.OSVersion.VersionString,
                ["deviceModel"] = Environment.MachineName,
                ["locale"] = CultureInfo.CurrentCulture.Name,
            };
        }

        /// <summary>The plug-ins' answer: a message to the game's callback helper with the key it gave.</summary>
        public static void Answer(string callbackKey, object data, string errorMessage = null)
        {
            var message = new Dictionary<string, object> { ["callbackKey"] = callbackKey, ["data"] = data, ["errorMessage"] = errorMessage };
            com.unity3d.player.UnityPlayer.UnitySendMessage("LTCallbackHelper", "OnNativeCallback", JsonSerializer.Serialize(message));
        }
    }
}

namespace com.lv.supermaket.installtracker
{
    public static class InstallTracker
    {
        public static void _FetchAndroidId(string callbackKey)
        {
            Device.Answer(callbackKey, new Dictionary<string, object> { ["data"] = Device.AndroidId });
        }

        public static void _GetDefaultArgsFromNativeCode(string callbackKey)
        {
            Device.Answer(callbackKey, new Dictionary<string, object> { ["data"] = Device.DefaultInstallArguments() });
        }
    }
}

namespace com.lv.supermaket.pushnotification
{
    /// <summary>Registration with the push services: the token is this device's for that sender.</summary>
    public static class PushNotification
    {
        public static void _RegisterForGCM(string senderId, string callbackKey)
        {
            Register("GCM", senderId, callbackKey);
        }

        public static void _RegisterForADM(string senderId, string callbackKey)
        {
            Register("ADM", senderId, callbackKey);
        }

        private static void Register(string transport, string senderId, string callbackKey)
        {
            if (string.IsNullOrEmpty(senderId))
            {
                Device.Answer(callbackKey, null, "No sender id");
                return;
            }
            string token = Device.Hash(transport + ":" + senderId + ":" + Device.AndroidId);
            Device.Answer(callbackKey, new Dictionary<string, object> { ["deviceToken"] = token, ["transport"] = transport });
        }
    }
}

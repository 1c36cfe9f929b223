// Stand-in for the Facebook SDK behind the game's Java plug-in (not the real SDK): a sign-in
// service for this device's user against the Graph stand-in that STAND_IN_HOSTS names.
using System.Globalization;
using System.Net.Http;
using System.Text.Json.Nodes;

namespace com.lv.supermaket.facebook
{
    public static class FacebookBridge
    {
        private const string Graph = "https://graph.facebook.com";
        private static readonly HttpClient client = new HttpClient();
        private static string token;
        private static string expires;

        /// <summary>The device's user turns down every sign-in while this is set.</summary>
        public static bool Declines { get; set; }
        public static string AppId { get; private set; }
        /// <summary>The app events the SDK was told of, in order.</summary>
        public static List<string> AppEvents { get; } = new List<string>();

        private static string GraphUrl(string path)
        {
            foreach (var entry in (Environment.GetEnvironmentVariable("STAND_IN_HOSTS") ?? "").Split(';'))
                if (entry.StartsWith(Graph + "="))
                    return entry.Substring(Graph.Length + 1).TrimEnd('/') + "/" + path;
            return Graph + "/" + path;
        }

        private static async Task<JsonObject> Post(string path, Dictionary<string, string> form)
        {
            using var reply = await client.PostAsync(GraphUrl(path), new FormUrlEncodedContent(form));
            var answer = JsonNode.Parse(await reply.Content.ReadAsStringAsync()) as JsonObject;
            if (!reply.IsSuccessStatusCode)
                throw new InvalidOperationException((string)answer?["error"]?["message"] ?? reply.ReasonPhrase);
            return answer;
        }

        /// <summary>Runs the SDK's work off the game's thread and answers under the key.</summary>
        private static void Run(string callbackKey, Func<Task<Dictionary<string, object>>> work)
        {
            Task.Run(async () =>
            {
                try
                {
                    Device.Answer(callbackKey, await work());
                }
                catch (Exception e)
                {
                    Device.Answer(callbackKey, null, e.Message);
                }
            });
        }

        private static async Task<Dictionary<string, object>> SignIn()
        {
            if (Declines)
                throw new InvalidOperationException("The user cancelled the sign-in");
            if (token == null)
            {
                var answer = await Post("oauth/device_login", new Dictionary<string, string> { ["device"] = Device.AndroidId, ["app_id"] = AppId ?? "" });
                token = (string)answer["access_token"];
                expires = (string)answer["expires"];
            }
            return new Dictionary<string, object> { ["authToken"] = token, ["authTokenExpiry"] = expires };
        }

        public static void _SilentConnect(string loginBehavior, string callbackKey)
        {
            Run(callbackKey, SignIn);
        }

        /// <summary>
        /// allowLoginUI and loginBehavior are ignored and no login dialog is ever shown, unlike a
        /// Facebook SDK login, which can show its login screen; the result comes from SignIn alone.
        /// </summary>
        public static void _ConnectToFacebook(bool allowLoginUI, string loginBehavior, string callbackKey)
        {
            Run(callbackKey, SignIn);
        }

        public static void _TestConnect(string callbackKey, int testUser, string appSecret)
        {
            Run(callbackKey, SignIn);
        }

        public static void _FacebookCheckSession(string callbackKey)
        {
            if (token == null)
                Device.Answer(callbackKey, null, "No session");
            else
                Device.Answer(callbackKey, new Dictionary<string, object> { ["authToken"] = token, ["authTokenExpiry"] = expires });
        }

        public static void _AddPermissions(string permissions, string loginBehavior, string callbackKey)
        {
            Run(callbackKey, async () =>
            {
                await SignIn();
                await Post("me/permissions", new Dictionary<string, string> { ["permission"] = permissions, ["access_token"] = token });
                return new Dictionary<string, object> { ["granted"] = permissions };
            });
        }

        public static void _DisconnectFromFacebook(string callbackKey)
        {
            token = null;
            expires = null;
            Device.Answer(callbackKey, new Dictionary<string, object>());
        }

        /// <summary>The request dialog: sends the request to each friend and answers the ids, comma-joined.</summary>
        public static void _SendRequestToFacebookFriends(string to, string title, string body, string data, string callbackKey)
        {
            Run(callbackKey, async () =>
            {
                await SignIn();
                var form = new Dictionary<string, string> { ["to"] = to ?? "", ["title"] = title, ["message"] = body, ["data"] = data ?? "", ["access_token"] = token };
                var answer = await Post("me/apprequests", form);
                return new Dictionary<string, object> { ["fbids"] = (string)answer["request_ids"] };
            });
        }

        public static void _SetAppId(string appId)
        {
            if (appId != AppId)
                token = null;
            AppId = appId;
        }

        /// <summary>
        /// Only appends to AppEvents and sends nothing, unlike the Facebook SDK, which logs app
        /// events to Facebook.
        /// </summary>
        public static void _TrackEventActivatedApp()
        {
            AppEvents.Add("activated_app");
        }

        public static void _TrackEventCompletedTutorial(string tutorialId)
        {
            AppEvents.Add("completed_tutorial:" + tutorialId);
        }

        public static void _TrackEventPurchased(string contentId, string contentType, int count, string currency, double price)
        {
            AppEvents.Add(string.Format(CultureInfo.InvariantCulture, "purchased:{0}:{1}:{2}:{3}:{4}", contentId, contentType, count, currency, price));
        }
    }
}

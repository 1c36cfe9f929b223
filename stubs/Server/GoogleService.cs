// Stand-in for Google's sign-in and profile service (not the real service): players are signed in
// per device, and the profile address answers for the player signed in last.
using System.Net;
using System.Text.Json.Nodes;
using System.Web;

namespace StandInServer;

public sealed class GoogleService
{
    private readonly object gate = new object();
    private readonly Dictionary<string, (string PlayerId, string GivenName, string FamilyName)> devices = new();
    private readonly Dictionary<string, string> tokens = new();
    private string lastPlayer;

    public string PlayerOfToken(string token)
    {
        lock (gate)
            return token != null && tokens.TryGetValue(token, out var id) ? id : null;
    }

    /// <summary>POST signin with the form fields device and name: the device's player, with a new token.</summary>
    public Reply SignIn(HttpListenerRequest request)
    {
        var form = HttpUtility.ParseQueryString(Backend.Body(request));
        string device = form["device"];
        if (request.HttpMethod != "POST" || string.IsNullOrEmpty(device))
            return new Reply(400, new JsonObject { ["error"] = new JsonObject { ["message"] = "A device is needed" } }.ToJsonString());
        lock (gate)
        {
            if (!devices.TryGetValue(device, out var player))
            {
                var name = (form["name"] ?? "Play er").Split(' ', 2);
                devices[device] = player = ("g" + (100000000 + devices.Count), name[0], name.Length > 1 ? name[1] : "");
            }
            string token = "ya29." + Guid.NewGuid().ToString("N");
            tokens[token] = player.PlayerId;
            lastPlayer = device;
            return new Reply(200, new JsonObject { ["playerId"] = player.PlayerId, ["displayName"] = (player.GivenName + " " + player.FamilyName).Trim(), ["token"] = token }.ToJsonString());
        }
    }

    /// <summary>The profile of the player signed in last.</summary>
    public Reply Profile(HttpListenerRequest request)
    {
        lock (gate)
        {
            if (lastPlayer == null)
                return new Reply(200, new JsonObject { ["error"] = new JsonObject { ["message"] = "No player is signed in" } }.ToJsonString());
            var p = devices[lastPlayer];
            return new Reply(200, new JsonObject
            {
                ["id"] = p.PlayerId,
                ["name"] = new JsonObject { ["givenName"] = p.GivenName, ["familyName"] = p.FamilyName },
                ["image"] = new JsonObject { ["url"] = "http://127.0.0.1/pictures/" + p.PlayerId },
            }.ToJsonString());
        }
    }
}

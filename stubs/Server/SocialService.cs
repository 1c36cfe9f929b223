// Stand-in for the game's social web service (not the real service): it answers who a request is
// signed in as, from its headers and the sessions the DAPI stand-in handed out, and accepts virals.
using System.Net;
using System.Text.Json.Nodes;
using System.Web;

namespace StandInServer;

public sealed class SocialService
{
    private readonly DapiService dapi;
    private readonly HashSet<string> virals = new();
    private readonly HashSet<(string, string)> accepted = new();

    public SocialService(DapiService dapi)
    {
        this.dapi = dapi;
    }

    /// <summary>A viral the game's players can accept, each once.</summary>
    public void OfferViral(string viralId)
    {
        lock (virals)
            virals.Add(viralId);
    }

    /// <summary>Answers {"auth", "zid", "method", "path", "contentType", "body"}; 401 for credentials that do not hold.</summary>
    public Reply Handle(HttpListenerRequest request)
    {
        var h = request.Headers;
        string auth = "none";
        long? zid = null;
        if (h["x-authorization-zid"] != null)
        {
            long.TryParse(h["x-authorization-zid"], out long z);
            if (!dapi.IsToken(z, h["x-authorization-token"]) || h["x-authorization-appid"] == null)
                return Denied();
            (auth, zid) = ("user", z);
        }
        else if (h["Authorization"] != null)
        {
            string header = h["Authorization"];
            zid = header.StartsWith("Token ") ? dapi.ZidOfToken(header.Substring(6)) : null;
            if (zid == null)
                return Denied();
            auth = "token";
        }
        else if (h["auth-type"] == "app")
        {
            if (string.IsNullOrEmpty(h["app-id"]))
                return Denied();
            auth = "app";
        }
        else if (h["auth-type"] == "user")
        {
            if (!long.TryParse(h["zid"], out long z) || h["player-id"] == null || dapi.PlayerIdOf(z) != h["player-id"] || string.IsNullOrEmpty(h["app-id"]))
                return Denied();
            (auth, zid) = ("user", z);
        }
        var answer = new JsonObject
        {
            ["auth"] = auth,
            ["zid"] = zid,
            ["method"] = request.HttpMethod,
            ["path"] = request.Url.AbsolutePath,
            ["contentType"] = request.ContentType,
            ["body"] = Backend.Body(request),
        };
        return new Reply(200, answer.ToJsonString());
    }

    private static Reply Denied() => new Reply(401, new JsonObject { ["error"] = "auth.invalid" }.ToJsonString());

    /// <summary>Takes the form field viralId and the header Facebook-Zid: SUCCESS the first time a player accepts an offered viral.</summary>
    public Reply AcceptViral(HttpListenerRequest request)
    {
        string viralId = HttpUtility.ParseQueryString(Backend.Body(request))["viralId"] ?? "";
        string player = request.Headers["Facebook-Zid"];
        string result;
        lock (virals)
        {
            if (player == null)
                result = "NO_PLAYER";
            else if (!virals.Contains(viralId))
                result = "NOT_FOUND";
            else
                result = accepted.Add((viralId, player)) ? "SUCCESS" : "ALREADY_ACCEPTED";
        }
        return new Reply(200, new JsonObject { [viralId] = new JsonObject { ["resultCode"] = result } }.ToJsonString());
    }
}

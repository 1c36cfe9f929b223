// Stand-in for Facebook's Graph API and sign-in (not the real service): the routes the game and
// the Facebook SDK stand-in call, answered from the users, friends, requests, permissions and
// stories it keeps.
using System.Collections.Specialized;
using System.Net;
using System.Text.Json.Nodes;
using System.Web;

namespace StandInServer;

public sealed class GraphService
{
    public sealed class User
    {
        public string Id;
        public string Name;
        public string Gender = "female";
        public int AgeMin = 21;
        public string Location = "Austin, Texas";
        public bool Installed;
        public readonly List<string> Friends = new();
        public readonly HashSet<string> Permissions = new() { "public_profile", "user_friends" };
    }

    private readonly object gate = new object();
    private long nextId = 100000;
    private readonly Dictionary<string, User> users = new();
    private readonly Dictionary<string, string> devices = new();
    private readonly Dictionary<string, string> tokens = new();
    private readonly Dictionary<string, (string From, string To, string Message, string Data)> requests = new();

    /// <summary>Every story posted: the user, the action path and the form it carried.</summary>
    public List<(string UserId, string Action, NameValueCollection Form)> Stories { get; } = new();

    /// <summary>The user a token was handed to; null for one never handed out.</summary>
    public string UserOfToken(string token)
    {
        lock (gate)
            return token != null && tokens.TryGetValue(token, out var id) ? id : null;
    }

    /// <summary>Adds a friend of the user, a new Facebook user of that name.</summary>
    public string AddFriend(string userId, string name, bool installed)
    {
        lock (gate)
        {
            var friend = NewUser(name);
            friend.Installed = installed;
            users[userId].Friends.Add(friend.Id);
            friend.Friends.Add(userId);
            return friend.Id;
        }
    }

    private User NewUser(string name)
    {
        var user = new User { Id = (++nextId).ToString() };
        user.Name = name ?? "Player " + user.Id;
        users[user.Id] = user;
        return user;
    }

    public Reply Handle(HttpListenerRequest request)
    {
        var parts = request.Url.AbsolutePath.Trim('/').Split('/').Skip(1).ToArray();
        var form = HttpUtility.ParseQueryString(Backend.Body(request));
        lock (gate)
        {
            if (request.HttpMethod == "POST" && string.Join("/", parts) == "oauth/device_login")
                return DeviceLogin(form["device"]);
            // The token is read only from the access_token query or form field; the Graph API also
            // accepts it in an Authorization header, which this stub ignores.
            string token = request.QueryString["access_token"] ?? form["access_token"];
            if (token == null || !tokens.TryGetValue(token, out var me))
                return Error(400, "Invalid OAuth access token", 190);
            var user = users[me];
            string path = string.Join("/", parts);
            // Only the literal me matches these routes, whereas the Graph API also takes the
            // user's own id in its place; here such a path falls through to the checks below.
            switch (request.HttpMethod, path)
            {
                case ("GET", "me"):
                    return Ok(Profile(user));
                case ("GET", "me/friends"):
                    return Ok(Friends(user, request.QueryString));
                case ("POST", "me/permissions"):
                    foreach (var p in (form["permission"] ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries))
                        user.Permissions.Add(p);
                    return Ok(new JsonObject { ["success"] = true });
                case ("POST", "me/apprequests"):
                    return Ok(SendRequests(user, form));
            }
            if (parts.Length == 2 && parts[1] == "permissions" && request.HttpMethod == "GET")
            {
                if (parts[0] != me)
                    return Error(403, "Permissions of another user", 200);
                var granted = new JsonObject();
                foreach (var p in user.Permissions)
                    granted[p] = 1;
                return Ok(new JsonObject { ["data"] = new JsonArray(granted) });
            }
            if (parts.Length == 2 && parts[1] == "apprequests" && request.HttpMethod == "GET")
            {
                var list = new JsonArray();
                foreach (var (id, r) in requests.Where(r => r.Value.To == parts[0]))
                    list.Add(new JsonObject { ["id"] = id, ["from"] = new JsonObject { ["id"] = r.From, ["name"] = users[r.From].Name }, ["message"] = r.Message, ["data"] = r.Data });
                return Ok(new JsonObject { ["data"] = list });
            }
            if (parts.Length == 1 && request.HttpMethod == "DELETE")
            {
                if (!requests.TryGetValue(parts[0], out var r) || (r.To != me && r.From != me))
                    return Error(404, "Unknown request " + parts[0], 100);
                requests.Remove(parts[0]);
                return Ok(new JsonObject { ["success"] = true });
            }
            if (request.HttpMethod == "POST")
            {
                if (!user.Permissions.Contains("publish_actions"))
                    return Error(403, "publish_actions is needed to post", 200);
                Stories.Add((me, path, form));
                return Ok(new JsonObject { ["id"] = me + "_" + Stories.Count });
            }
            return Error(404, "Unknown path " + path, 803);
        }
    }

    /// <summary>Signs in the user of a device (a new user for a device seen first) with a new token.</summary>
    private Reply DeviceLogin(string device)
    {
        if (string.IsNullOrEmpty(device))
            return Error(400, "A device is needed", 100);
        if (!devices.TryGetValue(device, out var id))
            devices[device] = id = NewUser(null).Id;
        string token = "fb" + Guid.NewGuid().ToString("N");
        tokens[token] = id;
        return Ok(new JsonObject
        {
            ["access_token"] = token,
            ["expires"] = DateTimeOffset.UtcNow.AddDays(60).ToUnixTimeSeconds().ToString(),
            ["user_id"] = id,
        });
    }

    private static JsonObject Profile(User user) => new JsonObject
    {
        ["id"] = user.Id,
        ["name"] = user.Name,
        ["gender"] = user.Gender,
        ["age_range"] = new JsonObject { ["min"] = user.AgeMin },
        ["location"] = new JsonObject { ["name"] = user.Location },
    };

    private JsonObject Friends(User user, NameValueCollection query)
    {
        int limit = int.TryParse(query["limit"], out int l) ? l : 25;
        int offset = int.TryParse(query["offset"], out int o) ? o : 0;
        var page = new JsonArray();
        foreach (var id in user.Friends.Skip(offset).Take(limit))
        {
            var friend = new JsonObject { ["id"] = id, ["name"] = users[id].Name };
            if (users[id].Installed)
                friend["installed"] = true;
            page.Add(friend);
        }
        var answer = new JsonObject { ["data"] = page };
        if (offset + limit < user.Friends.Count)
            answer["paging"] = new JsonObject { ["next"] = $"me/friends?limit={limit}&offset={offset + limit}" };
        return answer;
    }

    private JsonObject SendRequests(User user, NameValueCollection form)
    {
        var ids = new List<string>();
        foreach (var to in (form["to"] ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries))
        {
            if (!users.ContainsKey(to))
                continue;
            string id = (++nextId).ToString();
            requests[id] = (user.Id, to, form["message"], form["data"]);
            ids.Add(id);
        }
        return new JsonObject { ["request_ids"] = string.Join(",", ids) };
    }

    private static Reply Ok(JsonObject body) => new Reply(200, body.ToJsonString());

    /// <summary>
    /// The error holds only message and code, unlike the Graph API, whose error object also carries
    /// a type and an fbtrace_id.
    /// </summary>
    private static Reply Error(int status, string message, int code) =>
        new Reply(status, new JsonObject { ["error"] = new JsonObject { ["message"] = message, ["code"] = code } }.ToJsonString());
}

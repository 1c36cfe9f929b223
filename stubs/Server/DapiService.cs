// Stand-in for the game's DAPI service (not the real service): answers batched calls from the state it keeps.
using System.Net;
using System.Text.Json.Nodes;
using System.Web;

namespace StandInServer;

public sealed class DapiService
{
    private const int AnonymousSnid = 24;

    public sealed class Device
    {
        public long Zid { get; set; }
        public string Token { get; set; }
        public string PlayerId { get; set; }
    }

    private sealed class Experiment
    {
        public string[] Variants;
        public int Version;
        public string Start;
        public string End;
    }

    private sealed class Failure : Exception
    {
        public string Code { get; }
        public Failure(string code, string message) : base(message) { Code = code; }
    }

    private readonly object gate = new object();
    private readonly string stateFile;
    private long nextZid = 1000;
    private readonly Dictionary<string, Device> devices = new();
    private readonly Dictionary<long, string> tokens = new();
    private readonly Dictionary<long, string> playerIds = new();
    private readonly Dictionary<long, Dictionary<int, string>> identities = new();
    private readonly Dictionary<string, Experiment> experiments = new()
    {
        ["ftue_flow"] = new Experiment { Variants = new[] { "control", "short" }, Version = 2, Start = "2026-01-01 00:00:00", End = "2027-01-01 00:00:00" },
        ["store_layout"] = new Experiment { Variants = new[] { "control", "grid", "list" }, Version = 1, Start = "2026-06-01 00:00:00", End = "2027-06-01 00:00:00" },
    };
    private readonly Dictionary<(string, long), string> variants = new();
    private readonly Dictionary<string, (string Password, long Zid)> accounts = new();
    private readonly Dictionary<long, (string FirstName, string Image)> profiles = new();
    private readonly Dictionary<(int, string), long> networkUsers = new();

    /// <summary>The devices registered for push messages, per zid.</summary>
    public Dictionary<long, List<JsonObject>> PushContacts { get; } = new();
    /// <summary>Every push message delivered: to whom, to which device token, and the message.</summary>
    public List<(long Zid, string Token, JsonObject Message)> Pushes { get; } = new();
    /// <summary>Every install-tracker event received, in order.</summary>
    public List<(string Method, JsonObject Arguments)> InstallEvents { get; } = new();

    /// <summary>The registered devices are kept in stateFile, when one is given, so they outlive a restart.</summary>
    public DapiService(string stateFile)
    {
        this.stateFile = stateFile;
        if (stateFile != null && File.Exists(stateFile))
            foreach (var (userkey, device) in System.Text.Json.JsonSerializer.Deserialize<Dictionary<string, Device>>(File.ReadAllText(stateFile)))
                Remember(userkey, device);
    }

    private void Remember(string userkey, Device device)
    {
        devices[userkey] = device;
        tokens[device.Zid] = device.Token;
        playerIds[device.Zid] = device.PlayerId;
        nextZid = Math.Max(nextZid, device.Zid);
    }

    public bool IsToken(long zid, string token)
    {
        lock (gate)
            return tokens.TryGetValue(zid, out var expected) && expected == token;
    }

    public long? ZidOfToken(string token)
    {
        lock (gate)
            return tokens.Where(t => t.Value == token).Select(t => (long?)t.Key).FirstOrDefault();
    }

    public string PlayerIdOf(long zid)
    {
        lock (gate)
            return playerIds.TryGetValue(zid, out var playerId) ? playerId : null;
    }

    /// <summary>The network user a network's token belongs to (sessions of Facebook and Google carry those).</summary>
    public Func<int, string, string> NetworkUserOfToken { get; set; }

    /// <summary>Every tracking call received, in order, with its arguments.</summary>
    public List<(string Method, JsonObject Arguments)> Tracked { get; } = new();
    /// <summary>Every goal logged, with the player and the call's arguments.</summary>
    public List<(string Experiment, string Goal, long Zid, JsonObject Arguments)> Goals { get; } = new();

    /// <summary>Takes the form fields v and p; answers {"calls":[...]}, one entry a call, in order.</summary>
    public string Handle(HttpListenerRequest request)
    {
        var form = HttpUtility.ParseQueryString(Backend.Body(request));
        JsonObject packed;
        try
        {
            packed = JsonNode.Parse(form["p"] ?? "") as JsonObject;
        }
        catch (System.Text.Json.JsonException)
        {
            packed = null;
        }
        if (packed == null || packed["c"] is not JsonArray calls)
            return new JsonObject { ["error"] = "bad request" }.ToJsonString();

        var answers = new JsonArray();
        lock (gate)
        {
            long? caller = Caller(packed["t"] as JsonObject, out string tokenError);
            foreach (var call in calls)
            {
                try
                {
                    if (tokenError != null)
                        throw new Failure("auth.invalid", tokenError);
                    string method = (string)call["m"];
                    var args = call["al"] as JsonObject ?? new JsonObject();
                    answers.Add(new JsonObject { ["data"] = Run(method, args, caller) });
                }
                catch (Exception e)
                {
                    answers.Add(new JsonObject { ["error"] = e.Message, ["code"] = (e as Failure)?.Code ?? "call.badArguments" });
                }
            }
        }
        return new JsonObject { ["calls"] = answers }.ToJsonString();
    }

    /// <summary>The zid of a user token whose secret is the one handed out; null for a public call.</summary>
    private long? Caller(JsonObject token, out string error)
    {
        error = null;
        if (token == null || token["u"] == null)
            return null;
        long zid = (long)token["u"];
        int snid = token["n"] == null ? 0 : (int)token["n"];
        var secret = (string)(token["s"] is JsonObject fb ? fb["access_token"] : token["s"]);
        string networkUser = NetworkUserOfToken?.Invoke(snid, secret);
        bool valid = networkUser != null
            ? networkUsers.TryGetValue((snid, networkUser), out long owner) && owner == zid
            : tokens.TryGetValue(zid, out var expected) && secret == expected;
        if (!valid)
            error = "Invalid session token";
        return zid;
    }

    private JsonNode Run(string method, JsonObject args, long? caller)
    {
        if (method.StartsWith("track.", StringComparison.Ordinal))
        {
            Tracked.Add((method, (JsonObject)args.DeepClone()));
            return true;
        }
        switch (method)
        {
            case "auth.registerDevice": return RegisterDevice(args);
            case "account.createAndLogin": return CreateAccount(args);
            case "account.getOrMigrateAndLogin": return Login(args);
            case "Profile.get": return Profiles(args);
            case "Identities.getZids": return GetZids(args);
            case "pushnotification.addToContactList": return AddContact(args, caller);
            case "pushnotification.send": return SendPush(args);
            case "installtracker.publish":
            case "installTracker.adNetworkOptimize":
                InstallEvents.Add((method, (JsonObject)args.DeepClone()));
                return true;
            case "experiment.exists": return experiments.ContainsKey(Name(args));
            case "experiment.getDate":
                string type = (string)args["type"];
                if (type != "start" && type != "end")
                    throw new Failure("experiment.badType", "Unknown date type " + type);
                return type == "start" ? Find(args).Start : Find(args).End;
            case "experiment.getMetaData":
                var e = Find(args);
                return new JsonObject { ["version"] = e.Version, ["variants"] = new JsonArray(e.Variants.Select(v => (JsonNode)v).ToArray()) };
            case "experiment.get":
                return Variant(Name(args), Player(args, caller));
            case "experiment.logAndGet":
                string variant = Variant(Name(args), Player(args, caller));
                Tracked.Add((method, (JsonObject)args.DeepClone()));
                return variant;
            case "experiment.logGoal":
                Find(args);
                Goals.Add((Name(args), (string)args["goal"], Player(args, caller), (JsonObject)args.DeepClone()));
                return true;
            case "experiment.logAndGetMultiWithVariantName":
                long player = Player(args, caller);
                var result = new JsonObject();
                foreach (var name in args["experiments"] as JsonArray ?? new JsonArray())
                    if (experiments.ContainsKey((string)name))
                        result[(string)name] = Variant((string)name, player);
                return result;
            case "Identities.associate": return Associate(args["token"] as JsonObject);
            case "Identities.get": return GetIdentities(args);
            case "Identities.disassociate": return Disassociate(caller);
            case "PlayerId.assign": return AssignPlayerId(args, caller);
            case "PlayerId.remove": return RemovePlayerId(args);
            case "PlayerId.getNetworkIds": return NetworkIds(args);
            case "PlayerId.get": return PlayerIdsOf(args);
            default: throw new Failure("method.unknown", "Unknown method " + method);
        }
    }

    private JsonNode RegisterDevice(JsonObject args)
    {
        string userkey = (string)args["userkey"];
        if (string.IsNullOrEmpty(userkey))
            throw new Failure("auth.userkey", "A userkey is needed");
        if (!devices.TryGetValue(userkey, out var device))
        {
            long zid = nextZid + 1;
            Remember(userkey, device = new Device { Zid = zid, Token = Guid.NewGuid().ToString("N"), PlayerId = "p" + zid });
            if (stateFile != null)
                File.WriteAllText(stateFile, System.Text.Json.JsonSerializer.Serialize(devices));
        }
        return new JsonObject
        {
            ["zid"] = device.Zid,
            ["token"] = device.Token,
            ["playerId"] = device.PlayerId,
            ["userId"] = userkey,
            ["snid"] = AnonymousSnid,
            ["expires"] = DateTimeOffset.UtcNow.AddDays(30).ToUnixTimeSeconds().ToString(),
        };
    }

    private long NewUser(string token)
    {
        long zid = ++nextZid;
        tokens[zid] = token ?? Guid.NewGuid().ToString("N");
        return zid;
    }

    private JsonObject Session(long zid) => new JsonObject
    {
        ["zid"] = zid,
        ["token"] = tokens[zid],
        ["expires"] = DateTimeOffset.UtcNow.AddDays(30).ToUnixTimeSeconds().ToString(),
    };

    private JsonNode CreateAccount(JsonObject args)
    {
        string email = (string)args["email"], password = (string)args["password"];
        if (string.IsNullOrEmpty(email) || string.IsNullOrEmpty(password))
            throw new Failure("account.incomplete", "An email and a password are needed");
        if (accounts.ContainsKey(email))
            throw new Failure("account.exists", "There is an account for " + email);
        long zid = NewUser(null);
        accounts[email] = (password, zid);
        profiles[zid] = ((string)args["username"] ?? email, "http://127.0.0.1/pictures/" + zid);
        return Session(zid);
    }

    private JsonNode Login(JsonObject args)
    {
        string email = (string)args["email"] ?? "";
        if (!accounts.TryGetValue(email, out var account) || account.Password != (string)args["password"])
            throw new Failure("account.badLogin", "Wrong email or password");
        return Session(account.Zid);
    }

    private JsonNode Profiles(JsonObject args)
    {
        var result = new JsonObject();
        foreach (var z in args["zids"] as JsonArray ?? new JsonArray())
            if (long.TryParse(z.ToString(), out long zid) && profiles.TryGetValue(zid, out var profile))
                result[z.ToString()] = new JsonObject { ["firstName"] = profile.FirstName, ["image"] = profile.Image };
        return result;
    }

    /// <summary>The zid of each network user; one seen for the first time gets a new zid.</summary>
    private JsonNode GetZids(JsonObject args)
    {
        int snid = (int)args["snId"];
        var result = new JsonObject();
        foreach (var u in args["userIds"] as JsonArray ?? new JsonArray())
        {
            string userId = (string)u;
            if (!networkUsers.TryGetValue((snid, userId), out long zid))
            {
                networkUsers[(snid, userId)] = zid = NewUser(null);
                identities[zid] = new Dictionary<int, string> { [snid] = userId };
            }
            result[userId] = zid.ToString();
        }
        return result;
    }

    private JsonNode AddContact(JsonObject args, long? caller)
    {
        if (caller == null || !long.TryParse(args["zid"]?.ToString(), out long zid))
            throw new Failure("push.noSession", "A contact is added for a signed-in user");
        var contact = args["contact"] as JsonObject;
        if (contact == null || string.IsNullOrEmpty((string)contact["token"]))
            throw new Failure("push.noToken", "A contact needs a device token");
        contact = (JsonObject)contact.DeepClone();
        contact["transport"] = args["transport"]?.DeepClone();
        if (!PushContacts.TryGetValue(zid, out var list))
            PushContacts[zid] = list = new List<JsonObject>();
        list.RemoveAll(c => (string)c["token"] == (string)contact["token"]);
        list.Add(contact);
        return true;
    }

    /// <summary>Delivers the message to every device the receiver registered.</summary>
    private JsonNode SendPush(JsonObject args)
    {
        var receiver = args["receiver"] as JsonObject;
        if (receiver == null || !long.TryParse(receiver["zid"]?.ToString(), out long zid))
            throw new Failure("push.noReceiver", "A push needs a receiver zid");
        var contacts = PushContacts.TryGetValue(zid, out var list) ? list : new List<JsonObject>();
        foreach (var contact in contacts)
            Pushes.Add((zid, (string)contact["token"], (JsonObject)args.DeepClone()));
        return new JsonObject { ["delivered"] = contacts.Count };
    }

    private static string Name(JsonObject args) => (string)args["experimentName"];

    private Experiment Find(JsonObject args)
    {
        if (!experiments.TryGetValue(Name(args) ?? "", out var e))
            throw new Failure("experiment.unknown", "Unknown experiment " + Name(args));
        return e;
    }

    private static long Player(JsonObject args, long? caller)
    {
        if (args["zid"] != null && long.TryParse(args["zid"].ToString(), out long zid))
            return zid;
        if (caller == null)
            throw new Failure("experiment.noPlayer", "No player to answer for");
        return caller.Value;
    }

    /// <summary>A player keeps the variant first given to them; new players are spread over the variants in turn.</summary>
    private string Variant(string name, long zid)
    {
        if (!experiments.TryGetValue(name ?? "", out var e))
            throw new Failure("experiment.unknown", "Unknown experiment " + name);
        if (!variants.TryGetValue((name, zid), out var v))
        {
            v = e.Variants[variants.Keys.Count(k => k.Item1 == name) % e.Variants.Length];
            variants[(name, zid)] = v;
        }
        return v;
    }

    private JsonNode Associate(JsonObject token)
    {
        if (token == null || !long.TryParse(token["userId"]?.ToString(), out long zid))
            throw new Failure("identity.badToken", "The token needs a userId");
        int snid = (int)token["snId"];
        var session = token["session"];
        string networkUserId = session is JsonObject s ? (string)s["user_id"] : session != null ? (string)session : zid.ToString();
        if (!identities.TryGetValue(zid, out var map))
            identities[zid] = map = new Dictionary<int, string>();
        map[snid] = networkUserId;
        return new JsonObject { ["zid"] = zid, ["snId"] = snid, ["userId"] = networkUserId };
    }

    private JsonNode GetIdentities(JsonObject args)
    {
        var snids = (args["snids"] as JsonArray)?.Select(n => (int)n).ToList();
        var result = new JsonObject();
        foreach (var z in args["zids"] as JsonArray ?? new JsonArray())
        {
            var found = new JsonObject();
            if (long.TryParse(z.ToString(), out long zid) && identities.TryGetValue(zid, out var map))
                foreach (var pair in map.Where(p => snids == null || snids.Contains(p.Key)))
                    found[pair.Key.ToString()] = pair.Value;
            result[z.ToString()] = found;
        }
        return result;
    }

    private JsonNode Disassociate(long? caller)
    {
        if (caller == null)
            throw new Failure("identity.noSession", "Disassociate needs a user session");
        var removed = new JsonArray();
        if (identities.Remove(caller.Value, out var map))
            foreach (var snid in map.Keys)
                removed.Add(snid);
        return new JsonObject { ["zid"] = caller.Value, ["removed"] = removed };
    }

    private JsonNode AssignPlayerId(JsonObject args, long? caller)
    {
        long zid;
        if (args["networkId"] != null)
            zid = long.Parse(args["networkId"].ToString());
        else if (caller != null)
            zid = caller.Value;
        else
            throw new Failure("playerId.noNetworkId", "No networkId to assign to");
        string playerId = (string)args["playerId"] ?? (playerIds.TryGetValue(zid, out var had) ? had : "p" + zid);
        playerIds[zid] = playerId;
        return new JsonObject { ["zid"] = zid, ["playerId"] = playerId };
    }

    private JsonNode RemovePlayerId(JsonObject args)
    {
        string playerId = (string)args["playerId"];
        var owner = playerIds.Where(p => p.Value == playerId).Select(p => (long?)p.Key).FirstOrDefault();
        if (owner == null)
            throw new Failure("playerId.unknown", "Unknown playerId " + playerId);
        playerIds.Remove(owner.Value);
        return new JsonObject { ["zid"] = owner.Value, ["playerId"] = playerId };
    }

    private JsonNode NetworkIds(JsonObject args)
    {
        var result = new JsonObject();
        foreach (var id in args["playerIds"] as JsonArray ?? new JsonArray())
            foreach (var pair in playerIds.Where(p => p.Value == (string)id))
                result[(string)id] = pair.Key.ToString();
        return result;
    }

    private JsonNode PlayerIdsOf(JsonObject args)
    {
        var result = new JsonObject();
        foreach (var z in args["networkIds"] as JsonArray ?? new JsonArray())
            if (long.TryParse(z.ToString(), out long zid) && playerIds.TryGetValue(zid, out var playerId))
                result[z.ToString()] = playerId;
        return result;
    }
}

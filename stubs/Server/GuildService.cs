// Stand-in for the game's guild service (not the real service): the routes the GuildsV2 client
// builds under app/{appId}/, answered from the guilds, members, bans, pending players, attributes,
// currencies, meta and player data that earlier requests stored.
using System.Collections.Specialized;
using System.Net;
using System.Text.Json.Nodes;

namespace StandInServer;

public sealed class GuildService
{
    private sealed class Failure : Exception
    {
        public int Status { get; }
        public string Code { get; }
        public Failure(int status, string code, string message) : base(message) { Status = status; Code = code; }
    }

    private sealed class Guild
    {
        public string Id, Name, InviteStatus;
        public JsonObject Attributes = new(), Meta = new();
        public Dictionary<string, long> Currencies = new();
        public Dictionary<string, List<string>> Members = new();
        public HashSet<string> Banned = new();
        public Dictionary<string, string> Pending = new();
    }

    private sealed class Player
    {
        public string Id;
        public bool SystemBanned;
        public Dictionary<string, JsonObject> Sections = new();
        public JsonObject Section(string guild, string name)
        {
            string key = (guild ?? "") + "/" + name;
            if (!Sections.TryGetValue(key, out var section))
                Sections[key] = section = new JsonObject();
            return section;
        }
    }

    private readonly object gate = new object();
    private readonly DapiService dapi;
    private JsonObject config = new JsonObject { ["maxMembers"] = 50, ["defaultRole"] = "member" };
    private readonly Dictionary<string, Guild> guilds = new();
    private readonly Dictionary<string, Player> players = new();
    private int nextGuild;

    public GuildService(DapiService dapi)
    {
        this.dapi = dapi;
    }

    public Reply Handle(HttpListenerRequest request)
    {
        var parts = request.Url.AbsolutePath.Trim('/').Split('/').Select(Uri.UnescapeDataString).ToArray();
        string body = Backend.Body(request);
        lock (gate)
        {
            try
            {
                string caller = Authenticate(request.Headers);
                if (parts.Length < 4 || parts[1] != "app")
                    throw new Failure(404, "APPLICATION_NOT_FOUND", "No such application");
                var path = parts.Skip(3).ToArray();
                var payload = body.Length == 0 ? null : JsonNode.Parse(body);
                var (code, data) = Route(request.HttpMethod, path, request.QueryString, payload, caller);
                return Answer(200, "success", code, "", data);
            }
            catch (Failure f)
            {
                return Answer(f.Status, "fail", f.Code, f.Message, null);
            }
            catch (Exception e)
            {
                return Answer(400, "fail", "INVALID_PARAMETERS", e.Message, null);
            }
        }
    }

    private static Reply Answer(int status, string outcome, string code, string message, JsonNode data) =>
        new Reply(status, new JsonObject { ["status"] = outcome, ["code"] = code, ["message"] = message, ["data"] = data }.ToJsonString());

    /// <summary>The calling player for user auth, null for app auth.</summary>
    private string Authenticate(NameValueCollection h)
    {
        if (string.IsNullOrEmpty(h["app-id"]))
            throw new Failure(401, "INVALID_AUTH_MISSING_APPID", "No app-id");
        if (h["auth-type"] == "app")
            return null;
        if (h["auth-type"] != "user" || !long.TryParse(h["zid"], out long zid) || h["player-id"] == null || dapi.PlayerIdOf(zid) != h["player-id"])
            throw new Failure(401, "INVALID_TOKEN", "The player is not signed in");
        PlayerOf(h["player-id"], true);
        return h["player-id"];
    }

    private (string, JsonNode) Route(string method, string[] p, NameValueCollection query, JsonNode payload, string caller)
    {
        string first = p[0];
        if (first == "config")
        {
            if (method == "POST")
                config = (JsonObject)payload.DeepClone();
            return ("SUCCESS", config.DeepClone());
        }
        if (first == "guild" && p.Length == 1 && method == "POST")
            return CreateGuild((JsonObject)payload, caller);
        if (first == "guild" && p.Length >= 2 && p[1] == "search")
            return ("SUCCESS", Search(p.Length > 2 ? payload as JsonArray : null, query));
        if (first == "guild" && p.Length == 1 && method == "GET")
            return GuildRoute(method, OwnGuild(caller), p.Skip(1).ToArray(), query, payload, caller);
        if (first == "guild")
            return GuildRoute(method, GuildOf(p[1]), p.Skip(2).ToArray(), query, payload, caller);
        if (first == "player")
            return PlayerRoute(method, p.Skip(1).ToArray(), payload);
        throw new Failure(404, "NOT_IMPLEMENTED", "Unknown path " + string.Join("/", p));
    }

    private Guild GuildOf(string id) =>
        guilds.TryGetValue(id, out var g) ? g : throw new Failure(404, "GUILD_NOT_FOUND", "No guild " + id);

    /// <summary>The caller's guild, for a get that names none.</summary>
    private Guild OwnGuild(string caller) =>
        GuildOf((caller == null ? null : GuildIdOf(caller)) ?? throw new Failure(404, "PLAYER_NOT_IN_GUILD", caller + " is in no guild"));

    private Player PlayerOf(string id, bool create = false)
    {
        if (!players.TryGetValue(id ?? "", out var player))
        {
            if (!create || string.IsNullOrEmpty(id))
                throw new Failure(404, "PLAYER_NOT_FOUND", "No player " + id);
            players[id] = player = new Player { Id = id };
        }
        return player;
    }

    private string GuildIdOf(string playerId) => guilds.Values.FirstOrDefault(g => g.Members.ContainsKey(playerId))?.Id;

    private (string, JsonNode) CreateGuild(JsonObject parameters, string caller)
    {
        string name = (string)parameters["name"];
        if (string.IsNullOrEmpty(name))
            throw new Failure(400, "CONFIG_VALIDATION_FAILED", "A guild needs a name");
        if (guilds.Values.Any(g => g.Name == name))
            throw new Failure(409, "GUILD_NAME_IN_USE", name + " is taken");
        string creator = (string)parameters["creatorPlayerId"] ?? caller;
        if (creator != null && GuildIdOf(creator) != null)
            throw new Failure(409, "PLAYER_ALREADY_IN_GUILD", creator + " is in a guild");
        if (creator != null && players.TryGetValue(creator, out var founder) && founder.SystemBanned)
            throw new Failure(403, "PLAYER_IS_BANNED_FROM_CREATING", creator + " is banned from creating guilds");
        var guild = new Guild { Id = "g" + (++nextGuild), Name = name, InviteStatus = (string)parameters["inviteStatus"] ?? "OPEN" };
        guilds[guild.Id] = guild;
        if (creator != null)
        {
            PlayerOf(creator, true);
            guild.Members[creator] = new List<string> { "leader" };
        }
        return ("CREATE_SUCCESS", new JsonObject { ["id"] = guild.Id, ["object"] = Full(guild) });
    }

    private JsonObject Plain(Guild g) => new JsonObject
    {
        ["id"] = g.Id,
        ["name"] = g.Name,
        ["inviteStatus"] = g.InviteStatus,
        ["memberCount"] = g.Members.Count,
        ["attributes"] = g.Attributes.DeepClone(),
        ["meta"] = g.Meta.DeepClone(),
    };

    private JsonObject Full(Guild g)
    {
        var full = Plain(g);
        full["members"] = Members(g, g.Members.Keys);
        full["currencies"] = Longs(g.Currencies);
        return full;
    }

    private static JsonObject Longs(Dictionary<string, long> values)
    {
        var o = new JsonObject();
        foreach (var (k, v) in values)
            o[k] = v;
        return o;
    }

    private static JsonArray Members(Guild g, IEnumerable<string> ids) =>
        new JsonArray(ids.Select(id => (JsonNode)new JsonObject { ["playerId"] = id, ["guildId"] = g.Id, ["roles"] = new JsonArray(g.Members[id].Select(r => (JsonNode)r).ToArray()) }).ToArray());

    private static string[] Csv(string csv) => csv.Split(',', StringSplitOptions.RemoveEmptyEntries);

    private static JsonObject Subset(JsonObject source, string[] keys)
    {
        var o = new JsonObject();
        foreach (var k in keys.Where(source.ContainsKey))
            o[k] = source[k].DeepClone();
        return o;
    }

    private static void Merge(JsonObject into, JsonNode payload)
    {
        foreach (var (k, v) in (JsonObject)payload)
            into[k] = v?.DeepClone();
    }

    private (string, JsonNode) GuildRoute(string method, Guild g, string[] p, NameValueCollection query, JsonNode payload, string caller)
    {
        string section = p.Length > 0 ? p[0] : "";
        switch (section, method, p.Length)
        {
            case ("", "GET", 0): return ("SUCCESS", Plain(g));
            case ("", "DELETE", 0): guilds.Remove(g.Id); return ("SUCCESS", new JsonObject { ["id"] = g.Id });
            case ("full", "GET", 1): return ("SUCCESS", Full(g));
            case ("attributes", "GET", 1): return ("SUCCESS", g.Attributes.DeepClone());
            case ("attributes", "GET", 2): return ("SUCCESS", Subset(g.Attributes, Csv(p[1])));
            case ("attributes", "PUT", 1): Merge(g.Attributes, payload); return ("UPDATE_SUCCESS", Plain(g));
            case ("currencies", "PUT", 1):
                foreach (var (k, v) in (JsonObject)payload)
                    g.Currencies[k] = (long)v;
                return ("UPDATE_SUCCESS", Longs(g.Currencies));
            case ("currencies", "POST", 2) when p[1] == "transaction":
                return ("SUCCESS", new JsonObject { ["currencies"] = Transact(g.Currencies, (JsonArray)payload) });
            case ("currencies", "GET", 2):
                var names = Csv(p[1]);
                if (names.Any(n => !g.Currencies.ContainsKey(n)))
                    throw new Failure(404, "CURRENCY_NAME_NOT_FOUND", "No currency " + p[1]);
                return ("SUCCESS", Longs(names.ToDictionary(n => n, n => g.Currencies[n])));
            case ("meta", _, _): return ("SUCCESS", MetaRoute(method, g.Meta, p.Skip(1).ToArray(), payload, () => Plain(g)));
            case ("members", _, _): return MembersRoute(method, g, p.Skip(1).ToArray());
            case ("pending", "GET", 1):
                bool exclude = query["excludeOtherGuildMembers"] == "true";
                var pending = g.Pending.Where(e => !exclude || GuildIdOf(e.Key) == null).ToList();
                return ("SUCCESS", new JsonObject
                {
                    ["requests"] = new JsonArray(pending.Where(e => e.Value == "request").Select(e => (JsonNode)e.Key).ToArray()),
                    ["invites"] = new JsonArray(pending.Where(e => e.Value == "invite").Select(e => (JsonNode)e.Key).ToArray()),
                });
            case ("pending", "POST", 3): return Pend(g, p[2], caller);
            case ("pending", "DELETE", 3):
                if (!g.Pending.Remove(p[2]))
                    throw new Failure(404, "PLAYER_WAS_NOT_INVITED_OR_REQUESTED", p[2] + " is not pending");
                return ("SUCCESS", new JsonObject { ["playerId"] = p[2] });
        }
        throw new Failure(404, "NOT_IMPLEMENTED", "Unknown guild path " + string.Join("/", p));
    }

    /// <summary>Each action adds its amount to its currency; an action that would leave it below zero fails the lot.</summary>
    private static JsonObject Transact(Dictionary<string, long> currencies, JsonArray actions)
    {
        var after = new Dictionary<string, long>(currencies);
        foreach (var action in actions)
        {
            string name = (string)action["currency"];
            after[name] = after.GetValueOrDefault(name) + (long)action["amount"];
            if (after[name] < 0)
                throw new Failure(400, "INCOMPLETE_TRANSACTION", "Not enough " + name);
        }
        foreach (var (k, v) in after)
            currencies[k] = v;
        return Longs(after.Where(a => actions.Any(x => (string)x["currency"] == a.Key)).ToDictionary(a => a.Key, a => a.Value));
    }

    /// <summary>meta, meta/{keys}, meta/{group} (PUT) and meta/{group}/{keys}; the answer after a change is whole.</summary>
    private static JsonNode MetaRoute(string method, JsonObject meta, string[] p, JsonNode payload, Func<JsonNode> whole)
    {
        switch (method, p.Length)
        {
            case ("GET", 0): return meta.DeepClone();
            case ("PUT", 0): Merge(meta, payload); return whole();
            case ("GET", 1): return Subset(meta, Csv(p[0]));
            case ("DELETE", 1):
                foreach (var k in Csv(p[0]))
                    meta.Remove(k);
                return whole();
            case ("PUT", 1):
                if (meta[p[0]] is not JsonObject group)
                    meta[p[0]] = group = new JsonObject();
                Merge(group, payload);
                return whole();
            case ("GET", 2): return Subset(meta[p[0]] as JsonObject ?? new JsonObject(), Csv(p[1]));
            case ("DELETE", 2):
                foreach (var k in Csv(p[1]))
                    (meta[p[0]] as JsonObject)?.Remove(k);
                return whole();
        }
        throw new Failure(404, "NOT_IMPLEMENTED", "Unknown meta path");
    }

    private (string, JsonNode) MembersRoute(string method, Guild g, string[] p)
    {
        if (p.Length == 0 && method == "GET")
            return ("SUCCESS", new JsonObject { ["members"] = Members(g, g.Members.Keys) });
        if (p.Length == 1 && p[0] == "banned" && method == "GET")
            return ("SUCCESS", Banned(g));
        if (p.Length == 2 && p[0] == "roles" && method == "GET")
        {
            var roles = Csv(p[1]);
            return ("SUCCESS", new JsonObject { ["members"] = Members(g, g.Members.Where(m => m.Value.Intersect(roles).Any()).Select(m => m.Key)) });
        }
        if (p.Length < 2 || p[0] != "player")
            throw new Failure(404, "NOT_IMPLEMENTED", "Unknown members path");
        string id = p[1];
        switch (method, p.Length > 2 ? p[2] : "")
        {
            case ("PUT", ""):
                if (g.Banned.Contains(id))
                    throw new Failure(403, "PLAYER_WAS_BANNED", id + " is banned");
                if (GuildIdOf(id) != null)
                    throw new Failure(409, "PLAYER_ALREADY_IN_GUILD", id + " is in a guild");
                if (g.Members.Count >= (int)config["maxMembers"])
                    throw new Failure(409, "GUILD_IS_FULL", g.Name + " is full");
                PlayerOf(id, true);
                g.Pending.Remove(id);
                g.Members[id] = new List<string> { (string)config["defaultRole"] };
                return ("SUCCESS", Members(g, new[] { id })[0].DeepClone());
            case ("GET", ""):
                return ("SUCCESS", Members(g, new[] { Member(g, id) })[0].DeepClone());
            case ("DELETE", ""):
                g.Members.Remove(Member(g, id));
                return ("SUCCESS", new JsonObject { ["members"] = Members(g, g.Members.Keys) });
            case ("PUT", "role"):
                var roles = g.Members[Member(g, id)];
                if (!roles.Contains(p[3]))
                    roles.Add(p[3]);
                return ("UPDATE_SUCCESS", new JsonObject { ["members"] = Members(g, g.Members.Keys) });
            case ("DELETE", "role"):
                g.Members[Member(g, id)].Remove(p[3]);
                return ("UPDATE_SUCCESS", new JsonObject { ["members"] = Members(g, g.Members.Keys) });
            case ("PUT", "banned"):
                if (!g.Banned.Add(id))
                    throw new Failure(409, "PLAYER_IS_ALREADY_BANNED", id + " is banned");
                g.Members.Remove(id);
                g.Pending.Remove(id);
                return ("SUCCESS", Banned(g));
            case ("DELETE", "banned"):
                if (!g.Banned.Remove(id))
                    throw new Failure(404, "PLAYER_IS_NOT_BANNED", id + " is not banned");
                return ("SUCCESS", Banned(g));
        }
        throw new Failure(404, "NOT_IMPLEMENTED", "Unknown members path");
    }

    private static string Member(Guild g, string id) =>
        g.Members.ContainsKey(id) ? id : throw new Failure(404, "GUILD_MEMBER_NOT_FOUND", id + " is not a member");

    private static JsonObject Banned(Guild g) => new JsonObject { ["banned"] = new JsonArray(g.Banned.Select(b => (JsonNode)b).ToArray()) };

    /// <summary>A player asking for themselves is a request (an open guild takes them at once); anyone else is invited.</summary>
    private (string, JsonNode) Pend(Guild g, string id, string caller)
    {
        if (g.Banned.Contains(id))
            throw new Failure(403, "PLAYER_WAS_BANNED", id + " is banned");
        if (g.Members.ContainsKey(id))
            throw new Failure(409, "PLAYER_ALREADY_IN_GUILD", id + " is a member");
        PlayerOf(id, true);
        if (id == caller)
        {
            if (g.InviteStatus == "OPEN")
            {
                if (GuildIdOf(id) != null)
                    throw new Failure(409, "PLAYER_ALREADY_IN_GUILD", id + " is in a guild");
                g.Members[id] = new List<string> { (string)config["defaultRole"] };
                return ("REQUEST_JOIN_OPEN_GUILD_SUCCEEDED", new JsonObject { ["members"] = Members(g, g.Members.Keys) });
            }
            if (g.Pending.TryGetValue(id, out var kind) && kind == "request")
                throw new Failure(409, "PLAYER_ALREADY_REQUESTED", id + " has asked already");
            g.Pending[id] = "request";
            return ("REQUEST_JOIN_CLOSED_GUILD_SUCCEEDED", new JsonObject { ["members"] = Members(g, g.Members.Keys) });
        }
        if (g.Pending.TryGetValue(id, out var had) && had == "invite")
            throw new Failure(409, "PLAYER_ALREADY_INVITED", id + " is invited already");
        g.Pending[id] = "invite";
        return ("SUCCESS", new JsonObject { ["members"] = Members(g, g.Members.Keys) });
    }

    private JsonObject PlayerData(Player player, string guild) => new JsonObject
    {
        ["playerId"] = player.Id,
        ["guildId"] = GuildIdOf(player.Id),
        ["systemBanned"] = player.SystemBanned,
        ["attributes"] = player.Section(guild, "attributes").DeepClone(),
        ["meta"] = player.Section(guild, "meta").DeepClone(),
    };

    private (string, JsonNode) PlayerRoute(string method, string[] p, JsonNode payload)
    {
        var player = PlayerOf(p[0]);
        string guild = null;
        var rest = p.Skip(1).ToArray();
        if (rest.Length >= 2 && rest[0] == "guild")
        {
            guild = GuildOf(rest[1]).Id;
            rest = rest.Skip(2).ToArray();
        }
        string section = rest.Length > 0 ? rest[0] : "";
        switch (section, method)
        {
            case ("", "GET"): return ("SUCCESS", PlayerData(player, guild));
            case ("guildid", "GET"):
                return GuildIdOf(player.Id) is string id ? ("SUCCESS", new JsonObject { ["guildId"] = id }) : throw new Failure(404, "PLAYER_NOT_IN_GUILD", player.Id + " is in no guild");
            case ("invites", "GET"):
                return ("SUCCESS", new JsonObject { ["guildIds"] = new JsonArray(guilds.Values.Where(g => g.Pending.GetValueOrDefault(player.Id) == "invite").Select(g => (JsonNode)g.Id).ToArray()) });
            case ("requests", "GET"):
                return ("SUCCESS", new JsonArray(guilds.Values.Where(g => g.Pending.GetValueOrDefault(player.Id) == "request").Select(g => (JsonNode)g.Id).ToArray()));
            case ("start", "GET"):
                string own = GuildIdOf(player.Id);
                return ("SUCCESS", new JsonObject
                {
                    ["player"] = PlayerData(player, null),
                    ["guild"] = own == null ? null : Full(guilds[own]),
                    ["invites"] = new JsonArray(guilds.Values.Where(g => g.Pending.GetValueOrDefault(player.Id) == "invite").Select(g => (JsonNode)g.Id).ToArray()),
                });
            case ("systemban", "PUT"):
                if (player.SystemBanned)
                    throw new Failure(409, "PLAYER_ALREADY_BANNED_FROM_CREATING", player.Id + " is banned");
                player.SystemBanned = true;
                return ("SUCCESS", PlayerData(player, null));
            case ("systemban", "DELETE"):
                if (!player.SystemBanned)
                    throw new Failure(404, "PLAYER_IS_NOT_BANNED_FROM_CREATING", player.Id + " is not banned");
                player.SystemBanned = false;
                return ("SUCCESS", PlayerData(player, null));
            case ("currencies", "POST") when rest.Length == 2 && rest[1] == "transaction":
                var balances = player.Section(guild, "currencies").ToDictionary(c => c.Key, c => (long)c.Value);
                var changed = Transact(balances, (JsonArray)payload);
                foreach (var (k, v) in balances)
                    player.Section(guild, "currencies")[k] = v;
                return ("SUCCESS", new JsonObject { ["currencies"] = changed });
            case ("attributes" or "currencies" or "meta", _):
                var data = player.Section(guild, section);
                var answer = MetaRoute(method, data, rest.Skip(1).ToArray(), payload, () => section == "currencies" ? data.DeepClone() : PlayerData(player, guild));
                return ("SUCCESS", answer);
        }
        throw new Failure(404, "NOT_IMPLEMENTED", "Unknown player path");
    }

    private JsonObject Search(JsonArray playerIds, NameValueCollection query)
    {
        IEnumerable<Guild> found = playerIds != null
            ? guilds.Values.Where(g => playerIds.Any(id => g.Members.ContainsKey((string)id)))
            : guilds.Values.Where(g => g.Name.Contains(query["search"] ?? "", StringComparison.OrdinalIgnoreCase));
        var all = found.ToList();
        int offset = int.TryParse(query["offset"], out int o) ? o : 0;
        int limit = int.TryParse(query["limit"], out int l) ? l : 20;
        var page = all.Skip(offset).Take(limit).Select(g => (JsonNode)(playerIds != null ? Full(g) : Plain(g))).ToArray();
        return new JsonObject { ["total"] = all.Count, ["results"] = new JsonArray(page) };
    }
}

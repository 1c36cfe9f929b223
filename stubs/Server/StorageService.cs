// Stand-in for the game's mobile storage service (not the real service): plain blobs with their
// CAS, append blobs and multi-user gets, for callers holding a session the DAPI stand-in handed out.
using System.Net;
using System.Text.Json.Nodes;

namespace StandInServer;

public sealed class StorageService
{
    private const string Success = "1.0", StaleCas = "3.0", BlobFailure = "4.0";

    private sealed class Blob
    {
        public long Cas;
        public JsonNode Value;
        public List<JsonNode> Appended = new();
    }

    private readonly object gate = new object();
    private readonly DapiService dapi;
    private readonly Dictionary<(string App, string Type, string Name, string Zid), Blob> blobs = new();

    public StorageService(DapiService dapi)
    {
        this.dapi = dapi;
    }

    /// <summary>/storage/{app}/{blob|appendBlob}/{name}/user/{zid} or …/users/get, with {"payload":{…}}.</summary>
    public Reply Handle(HttpListenerRequest request)
    {
        string auth = request.Headers["Authorization"] ?? "";
        if (!auth.StartsWith("Token ") || dapi.ZidOfToken(auth.Substring(6)) == null)
            return new Reply(401, "{}", new Dictionary<string, string> { ["Error-Category"] = "auth.invalid" });
        var p = request.Url.AbsolutePath.Trim('/').Split('/').Select(Uri.UnescapeDataString).ToArray();
        if (p.Length < 6 || (p[2] != "blob" && p[2] != "appendBlob"))
            return Status(BlobFailure);
        var payload = (JsonNode.Parse(Backend.Body(request) is { Length: > 0 } body ? body : "null") as JsonObject)?["payload"] as JsonObject ?? new JsonObject();
        string app = p[1], type = p[2], name = p[3];
        bool deleteOnGet = request.QueryString["delete-on-get"] == "true";
        lock (gate)
        {
            if (p[4] == "users" && p[5] == "get" && request.HttpMethod == "POST")
                return Data(name, (payload["ids"] as JsonArray ?? new JsonArray()).Select(z => (string)z).ToDictionary(z => z, z => Get(app, type, name, z, deleteOnGet)));
            if (p[4] != "user")
                return Status(BlobFailure);
            string zid = p[5];
            var key = (app, type, name, zid);
            blobs.TryGetValue(key, out var blob);
            switch (request.HttpMethod)
            {
                case "GET":
                    var got = Get(app, type, name, zid, deleteOnGet);
                    return (string)got["status_code"] == Success ? Data(name, new() { [zid] = got }) : Status((string)got["status_code"]);
                case "POST":
                    if (blob != null)
                        return Status(BlobFailure);
                    blobs[key] = blob = new Blob { Cas = 1 };
                    if (type == "blob")
                        blob.Value = payload["value"]?.DeepClone();
                    else if (payload["value"] != null)
                        blob.Appended.Add(payload["value"].DeepClone());
                    return Data(name, new() { [zid] = Entry(type, blob) });
                case "PUT":
                    if (blob == null)
                        return Status(BlobFailure);
                    if (type == "blob")
                    {
                        if ((string)payload["cas"] != blob.Cas.ToString())
                            return Status(StaleCas);
                        blob.Value = payload["value"]?.DeepClone();
                    }
                    else
                        blob.Appended.Add(payload["value"]?.DeepClone());
                    blob.Cas++;
                    return Data(name, new() { [zid] = Entry(type, blob) });
                case "DELETE":
                    if (!blobs.Remove(key))
                        return Status(BlobFailure);
                    return Data(name, new() { [zid] = new JsonObject { ["status_code"] = Success } });
            }
            return Status(BlobFailure);
        }
    }

    private JsonObject Get(string app, string type, string name, string zid, bool deleteOnGet)
    {
        if (!blobs.TryGetValue((app, type, name, zid), out var blob))
            return new JsonObject { ["status_code"] = BlobFailure };
        var entry = Entry(type, blob);
        if (deleteOnGet)
        {
            blob.Appended.Clear();
            blob.Cas++;
        }
        return entry;
    }

    private static JsonObject Entry(string type, Blob blob) => new JsonObject
    {
        ["status_code"] = Success,
        ["data"] = new JsonObject
        {
            ["cas"] = blob.Cas.ToString(),
            ["value"] = type == "blob" ? blob.Value?.DeepClone() : new JsonArray(blob.Appended.Select(v => v?.DeepClone()).ToArray()),
        },
    };

    private static Reply Status(string code) => new Reply(200, new JsonObject { ["status_code"] = code }.ToJsonString());

    private static Reply Data(string name, Dictionary<string, JsonObject> entries)
    {
        var byZid = new JsonObject();
        foreach (var (zid, entry) in entries)
            byZid[zid] = entry;
        return new Reply(200, new JsonObject { ["status_code"] = Success, ["data"] = new JsonObject { [name] = byZid } }.ToJsonString());
    }
}

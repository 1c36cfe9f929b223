// Stand-in for the game's backend (not the real service): an HTTP listener on 127.0.0.1 at a free port.
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace StandInServer;

/// <summary>A route's answer: status, body and any extra headers.</summary>
public sealed record Reply(int Status, string Body, Dictionary<string, string> Headers = null);

public sealed class Backend : IDisposable
{
    private readonly HttpListener listener = new HttpListener();
    private readonly Dictionary<string, Func<HttpListenerRequest, Reply>> routes = new();

    public string Url { get; }
    public DapiService Dapi { get; }
    public SocialService Social { get; }
    public GraphService Graph { get; } = new GraphService();
    public GoogleService Google { get; } = new GoogleService();
    public GuildService Guilds { get; }
    public string GuildsUrl => Url + "guilds";
    public StorageService Storage { get; }
    public string StorageUrl => Url + "storage";

    /// <summary>The setting STAND_IN_HOSTS that sends the outside hosts the game calls here.</summary>
    public string HostMap => $"https://graph.facebook.com={Url}graph;https://games.googleapis.com={Url}google;http://127.0.0.1={Url}local";
    public string DapiUrl => Url + "dapi";
    /// <summary>The path of every request received, in order, with when it came.</summary>
    public List<(string Path, DateTime At)> Requests { get; } = new();

    private Backend(int port, string stateFile)
    {
        Dapi = new DapiService(stateFile);
        Url = $"http://127.0.0.1:{port}/";
        Social = new SocialService(Dapi);
        routes["dapi"] = request => new Reply(200, Dapi.Handle(request));
        routes["social"] = Social.Handle;
        routes["viral"] = Social.AcceptViral;
        Guilds = new GuildService(Dapi);
        routes["guilds"] = Guilds.Handle;
        Storage = new StorageService(Dapi);
        routes["storage"] = Storage.Handle;
        routes["graph"] = Graph.Handle;
        routes["google"] = Google.SignIn;
        routes["local"] = Google.Profile;
        Dapi.NetworkUserOfToken = (snid, token) => snid == 1 ? Graph.UserOfToken(token) : snid == 21 ? Google.PlayerOfToken(token) : null;
        listener.Prefixes.Add(Url);
    }

    /// <summary>stateFile, when given, keeps what the services must remember across restarts.</summary>
    public static Backend Start(string stateFile = null)
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        var backend = new Backend(port, stateFile);
        backend.listener.Start();
        Task.Run(backend.Serve);
        return backend;
    }

    private async Task Serve()
    {
        while (listener.IsListening)
        {
            HttpListenerContext context;
            try
            {
                context = await listener.GetContextAsync();
            }
            catch (Exception) when (!listener.IsListening)
            {
                return;
            }
            _ = Task.Run(() => Answer(context));
        }
    }

    private void Answer(HttpListenerContext context)
    {
        var response = context.Response;
        try
        {
            lock (Requests)
                Requests.Add((context.Request.Url.AbsolutePath, DateTime.UtcNow));
            string route = context.Request.Url.AbsolutePath.Trim('/').Split('/')[0];
            if (routes.TryGetValue(route, out var handler))
            {
                var reply = handler(context.Request);
                foreach (var header in reply.Headers ?? new Dictionary<string, string>())
                    response.AddHeader(header.Key, header.Value);
                Write(response, reply.Status, reply.Body);
            }
            else
            {
                Write(response, 404, "not found");
            }
        }
        catch (Exception e)
        {
            Write(response, 500, e.Message);
        }
    }

    public static string Body(HttpListenerRequest request)
    {
        using var reader = new StreamReader(request.InputStream, Encoding.UTF8);
        return reader.ReadToEnd();
    }

    private static void Write(HttpListenerResponse response, int status, string body)
    {
        var bytes = Encoding.UTF8.GetBytes(body);
        response.StatusCode = status;
        response.ContentType = "application/json";
        response.ContentLength64 = bytes.Length;
        response.OutputStream.Write(bytes);
        response.Close();
    }

    public void Dispose()
    {
        listener.Close();
    }
}

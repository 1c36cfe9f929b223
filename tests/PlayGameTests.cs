/*
 * Drives the PlayGameAPI wrapper against its plug-in side. It covers sign-in and silent init,
 * callback receiver objects, rooms with messaging, invitations, and lenient parsing of plug-in
 * replies. Await turns a callback into a return value, Recorder collects listener message types,
 * and RoomEvents records room delegates as ordered strings. Handlers added to delegates are
 * removed in finally blocks.
 */
using Xunit;
using JavaSide = com.games.playgames.PlayGameAPI;

public class PlayGameTests
{
    /// <summary>
    /// Implements both listener interfaces, so one object can serve as either kind of listener, and
    /// keeps the message types in arrival order.
    /// </summary>
    private sealed class Recorder : OnPlayGameGlobalListener, OnPlayGameListener
    {
        public readonly List<string> Types = new List<string>();
        public void OnPlayGameMessage(string type, SDKMessage message) => Types.Add(type);
    }

    /// <summary>
    /// Because T is a class, null means the callback has not fired yet, so a callback that passes
    /// null would never end the wait.
    /// </summary>
    private static T Await<T>(Action<Action<T>> call) where T : class
    {
        T result = null;
        call(r => result = r);
        Game.Frames(() => result != null);
        return result;
    }

    /// <summary>
    /// The bool from the login callback is boxed into object to meet Await's class constraint, then
    /// unboxed.
    /// </summary>
    private static bool SignIn() => (bool)Await<object>(cb => PlayGameAPI.SignAPI.loginPlayGame(ok => cb(ok)));

    [Fact]
    public void InitSignsInSilentlyOnlyAfterAnEarlierSignIn()
    {
        _ = Game.Backend;
        Assert.True(SignIn());
        var listener = new Recorder();
        string player = null;
        Action<string, string, PlayGameUserInfo> seen = (id, name, info) => player = info.playerId;
        PlayGameAPI.GlobalDelegate.OnGetPlayerIdDelegate += seen;
        try
        {
            // After an earlier sign-in, Init returns true and reports the player id through both
            // the global delegate and the listener. After logout it returns false, and the test
            // signs in again at the end.
            Assert.True((bool)Await<object>(cb => PlayGameAPI.Init(listener, ok => cb(ok))));
            Game.Frames(() => player != null);
        }
        finally
        {
            PlayGameAPI.GlobalDelegate.OnGetPlayerIdDelegate -= seen;
        }
        Assert.Equal("g200000001", player);
        Assert.Contains("OnGetPlayerId", listener.Types);

        var signedOut = Await<Tuple<bool, string>>(cb => PlayGameAPI.SignAPI.logoutPlayGame((ok, text) => cb(Tuple.Create(ok, text))));
        Assert.Equal(Tuple.Create(true, "signed out"), signedOut);
        Assert.False((bool)Await<object>(cb => PlayGameAPI.Init(null, ok => cb(ok))));
        Assert.True(SignIn());
    }

    [Fact]
    public void ACallWithoutACallbackCreatesNoReceiver()
    {
        _ = Game.Backend;
        // Without a callback, LastReceiver stays empty. With one, a GameObject named with the
        // sign-result prefix is found in the scene.
        PlayGameAPI.SignAPI.loginPlayGame(null);
        Assert.Equal("", JavaSide.LastReceiver);
        PlayGameAPI.SignAPI.loginPlayGame(ok => { });
        Assert.StartsWith("GoogleGame_Sign_Result_", JavaSide.LastReceiver);
        Assert.NotNull(UnityEngine.GameObject.Find(JavaSide.LastReceiver));
    }

    /// <summary>Records the room events, in order, while the body runs.</summary>
    private static List<string> RoomEvents(Action<List<string>> body)
    {
        var events = new List<string>();
        // Each handler appends one formatted line, and the tests parse these formats, such as
        // "peers a,b" and "message from: text".
        Action<string> created = r => events.Add("created " + r), left = r => events.Add("left " + r), joined = r => events.Add("joined " + r);
        Action<string, List<string>> connected = (r, peers) => events.Add("peers " + string.Join(",", peers));
        Action start = () => events.Add("start");
        Action<string, string, string> message = (r, text, from) => events.Add("message " + from + ": " + text);
        PlayGameAPI.GameDelegate.OnRoomCreatedDelegate += created;
        PlayGameAPI.GameDelegate.OnJoinedRoomDelegate += joined;
        PlayGameAPI.GameDelegate.OnPeersConnectedDelegate += connected;
        PlayGameAPI.GameDelegate.OnGameStartDelegate += start;
        PlayGameAPI.GameDelegate.OnMessageDelegate += message;
        PlayGameAPI.GameDelegate.OnLeftRoomDelegate += left;
        try
        {
            body(events);
        }
        finally
        {
            PlayGameAPI.GameDelegate.OnRoomCreatedDelegate -= created;
            PlayGameAPI.GameDelegate.OnJoinedRoomDelegate -= joined;
            PlayGameAPI.GameDelegate.OnPeersConnectedDelegate -= connected;
            PlayGameAPI.GameDelegate.OnGameStartDelegate -= start;
            PlayGameAPI.GameDelegate.OnMessageDelegate -= message;
            PlayGameAPI.GameDelegate.OnLeftRoomDelegate -= left;
        }
        return events;
    }

    [Fact]
    public void AQuickGameOpensARoomWhosePeersAnswerMessages()
    {
        _ = Game.Backend;
        Assert.True(SignIn());
        var listener = new Recorder();
        var events = RoomEvents(e =>
        {
            PlayGameAPI.RealGameAPI.startQuickGame(1, 2, listener);
            Game.Frames(() => e.Contains("start"));
            // events[1] reads like "peers peer7_1,peer7_2". Splitting on space and comma gives
            // "peers" and then each id, so index 1 is the first peer.
            string peer = e[1].Split(' ', ',')[1];
            PlayGameAPI.RealGameAPI.sendMessageToPlayer(peer, "hi");
            PlayGameAPI.RealGameAPI.sendMessageToPlayer(peer, (byte)7);
            PlayGameAPI.RealGameAPI.sendMessageToRoom(new byte[] { 1, 2 });
            PlayGameAPI.RealGameAPI.sendMessageToRoom("all");
            // Six replies are expected: one each for the text and the byte sent to the peer, and
            // two each for the room bytes and the room text, one per peer.
            Game.Frames(() => e.Count(x => x.StartsWith("message")) == 6);
            PlayGameAPI.RealGameAPI.startLeaveRoom();
            Game.Frames(() => e.Last().StartsWith("left"));
        });
        Assert.StartsWith("created room", events[0]);
        Assert.Matches("^peers peer\\d+_1,peer\\d+_2$", events[1]);
        Assert.Equal("start", events[2]);
        // Each reply is cut after ": " and then after its first word, leaving text such as got
        // "hi". The byte payloads echo as a byte count followed by Base64 text.
        var messages = events.Where(x => x.StartsWith("message")).Select(x => x.Substring(x.IndexOf(':') + 2)).ToList();
        Assert.Equal(new[] { "got \"hi\"", "got 1 bytes Bw==", "got 2 bytes AQI=", "got 2 bytes AQI=", "got \"all\"", "got \"all\"" }, messages.Select(m => m.Substring(m.IndexOf(' ') + 1)));
        // Substring(8) drops "created " from the first event, so the leave event must name the
        // same room.
        Assert.Equal("left " + events[0].Substring(8), events.Last());
        Assert.Equal(new[] { "OnRoomCreated", "OnRoomConnecting", "OnPeerJoined", "OnPeersConnected" }, listener.Types.Take(4));
    }

    [Fact]
    public void AnInviteGameAndAnAcceptedInvitation()
    {
        _ = Game.Backend;
        Assert.True(SignIn());
        var invite = RoomEvents(e =>
        {
            PlayGameAPI.RealGameAPI.startInvite(1, 1, new Recorder());
            Game.Frames(() => e.Contains("start"));
        });
        Assert.Equal(("created", "start"), (invite[0].Split(' ')[0], invite.Last()));

        string invitation = null, inviter = null, removed = null;
        Action<string, string> received = (id, from) => (invitation, inviter) = (id, from);
        Action<string> gone = id => removed = id;
        PlayGameAPI.GlobalDelegate.OnInvitationReceivedDelegate += received;
        PlayGameAPI.GlobalDelegate.OnInvitationRemovedDelegate += gone;
        try
        {
            PlayGameAPI.RealGameAPI.startSeeInvites(new Recorder());
            Game.Frames(() => invitation != null);
            var accepted = RoomEvents(e =>
            {
                PlayGameAPI.RealGameAPI.startAcceptInvites(inviter, new Recorder());
                Game.Frames(() => e.Contains("start"));
            });
            // The removed invitation id must equal the received one, and the joined room's only
            // peer is the inviter.
            Assert.Equal(invitation, removed);
            Assert.StartsWith("joined room", accepted[0]);
            Assert.Equal("peers " + inviter, accepted[1]);
        }
        finally
        {
            PlayGameAPI.GlobalDelegate.OnInvitationReceivedDelegate -= received;
            PlayGameAPI.GlobalDelegate.OnInvitationRemovedDelegate -= gone;
        }
    }

    [Fact]
    public void PluginRepliesParseLeniently()
    {
        var message = SDKMessage.Parse("{\"status\":1,\"data\":\"x\",\"roomId\":\"r1\",\"n\":5}");
        // Numbers read through tryGet come back as strings, and tryGet("status", "none") returns
        // its default although status is present. Null values become -1 or empty strings rather
        // than the default.
        Assert.Equal((1, "x", "r1", "5", "none"), (message.status, message.data, message.tryGet("roomId"), message.tryGet("n"), message.tryGet("status", "none")));
        var blank = SDKMessage.Parse("{\"status\":null,\"data\":null,\"roomId\":null}");
        Assert.Equal((-1, "", ""), (blank.status, blank.data, blank.tryGet("roomId", "d")));
        // Null, empty, array or non-JSON input gives an empty message whose lookups return the
        // supplied default.
        foreach (var bad in new[] { null, "", "[1,2]", "not json" })
        {
            var empty = SDKMessage.Parse(bad);
            Assert.Equal((-1, "", "d"), (empty.status, empty.data, empty.tryGet("roomId", "d")));
        }

        // PlayGameUserInfo fills missing or null names with empty strings, but returns null for
        // input that is not a JSON object.
        var info = PlayGameUserInfo.Parse("{\"displayName\":\"Ann\",\"playerId\":\"g1\"}");
        Assert.Equal(("Ann", "g1", ""), (info.displayName, info.playerId, info.name));
        Assert.Equal("", PlayGameUserInfo.Parse("{\"name\":null}").name);
        Assert.Null(PlayGameUserInfo.Parse("[]"));
        Assert.Null(PlayGameUserInfo.Parse("nonsense"));
    }
}

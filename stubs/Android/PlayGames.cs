// Stand-in for the Java side of the PlayGame SDK and Google Play Games' real-time service (not the
// real ones): a stand-in player's sign-in, rooms of stand-in peers who answer messages, and
// invitations. It answers the game by JSON messages ({"status", "data", "type", …}) to the
// receiver objects the game names, method "OnResult".
using System.Text;
using System.Text.Json;

namespace com.games.playgames
{
    public static class PlayGameAPI
    {
        private const string Player = "g200000001";
        private static bool signedIn;
        private static bool signedInBefore = true;
        private static string globalReceiver = "";
        private static string roomReceiver = "";
        private static string room;
        private static List<string> peers = new List<string>();
        private static readonly List<(string Id, string Inviter)> invitations = new List<(string, string)>();
        private static int nextId;

        /// <summary>The receiver name of the last call that takes one; "" when the game gave none.</summary>
        public static string LastReceiver { get; private set; }

        private static void Send(string receiver, string type, int status, string data, Dictionary<string, string> extra = null)
        {
            if (string.IsNullOrEmpty(receiver))
                return;
            var message = new Dictionary<string, object> { ["status"] = status, ["data"] = data ?? "" };
            if (type != null)
                message["type"] = type;
            foreach (var e in extra ?? new Dictionary<string, string>())
                message[e.Key] = e.Value;
            com.unity3d.player.UnityPlayer.UnitySendMessage(receiver, "OnResult", JsonSerializer.Serialize(message));
        }

        private static Dictionary<string, string> RoomKeys(params (string, string)[] more)
        {
            var keys = new Dictionary<string, string> { ["roomId"] = room ?? "", ["peers"] = string.Join(",", peers) };
            foreach (var (k, v) in more)
                keys[k] = v;
            return keys;
        }

        private static string PlayerInfo() =>
            JsonSerializer.Serialize(new Dictionary<string, string> { ["displayName"] = "Stand-in Player", ["playerId"] = Player, ["name"] = "Stand-in Player" });

        /// <summary>Signs the player in without asking, if they signed in before; then tells the global listener who they are.</summary>
        public static void doInit(android.app.Activity activity, string silentReceiver, string globalListener)
        {
            globalReceiver = globalListener;
            signedIn = signedInBefore;
            Send(silentReceiver, null, signedIn ? 1 : 0, signedIn ? Player : "");
            if (signedIn)
                Send(globalReceiver, "OnGetPlayerId", 1, PlayerInfo());
        }

        public static void doPlayGamesSignManual(string receiver)
        {
            LastReceiver = receiver;
            signedIn = signedInBefore = true;
            Send(receiver, null, 1, Player);
            Send(globalReceiver, "OnGetPlayerId", 1, PlayerInfo());
        }

        public static void doPlayGamesLogout(string receiver)
        {
            LastReceiver = receiver;
            bool was = signedIn;
            signedIn = signedInBefore = false;
            Send(receiver, null, was ? 1 : 0, was ? "signed out" : "not signed in");
        }

        /// <summary>A room with the most peers asked for, who join, connect and start the game.</summary>
        private static void OpenRoom(int maxOtherPlayers, string receiver)
        {
            LastReceiver = receiver;
            if (!signedIn)
            {
                Send(receiver, "OnNoLogin", 0, "");
                return;
            }
            roomReceiver = receiver;
            room = "room" + (++nextId);
            peers = Enumerable.Range(1, Math.Max(1, maxOtherPlayers)).Select(i => "peer" + nextId + "_" + i).ToList();
            Send(receiver, "OnRoomCreated", 1, room, RoomKeys());
            Send(receiver, "OnRoomConnecting", 1, room, RoomKeys());
            Send(receiver, "OnPeerJoined", 1, room, RoomKeys());
            Send(receiver, "OnPeersConnected", 1, room, RoomKeys());
            Send(receiver, "OnConnectedToRoom", 1, room, RoomKeys());
            Send(receiver, "OnRoomConnected", 1, room, RoomKeys());
            Send(receiver, "OnGameStart", 1, room, RoomKeys());
        }

        public static void doQuickGame(int minOtherPlayers, int maxOtherPlayers, string receiver)
        {
            OpenRoom(maxOtherPlayers, receiver);
        }

        public static void doInvite(int minOtherPlayers, int maxOtherPlayers, string receiver)
        {
            OpenRoom(maxOtherPlayers, receiver);
        }

        /// <summary>The inbox: a stand-in friend invites the player.</summary>
        public static void doSeeInvites(string receiver)
        {
            LastReceiver = receiver;
            var invitation = ("inv" + (++nextId), "friend" + nextId);
            invitations.Add(invitation);
            Send(receiver, "OnInvitationReceived", 1, invitation.Item1, new Dictionary<string, string> { ["inviter"] = invitation.Item2 });
        }

        /// <summary>Accepting the invitation of the inviter with this player id takes it out and joins the inviter's room.</summary>
        public static void doAcceptInvites(string inviterId, string receiver)
        {
            LastReceiver = receiver;
            int index = invitations.FindIndex(i => i.Inviter == inviterId);
            if (index < 0 || !signedIn)
            {
                Send(receiver, signedIn ? "OnError" : "OnNoLogin", 0, "No invitation from " + inviterId);
                return;
            }
            var invitation = invitations[index];
            invitations.RemoveAt(index);
            Send(receiver, "OnInvitationRemoved", 1, invitation.Id);
            roomReceiver = receiver;
            room = "room" + (++nextId);
            peers = new List<string> { invitation.Inviter };
            Send(receiver, "OnJoinedRoom", 1, room, RoomKeys());
            Send(receiver, "OnPeersConnected", 1, room, RoomKeys());
            Send(receiver, "OnRoomConnected", 1, room, RoomKeys());
            Send(receiver, "OnGameStart", 1, room, RoomKeys());
        }

        public static void doLeaveRoom()
        {
            if (room == null)
                return;
            Send(roomReceiver, "OnLeftRoom", 1, room, RoomKeys());
            room = null;
            peers = new List<string>();
        }

        /// <summary>Each peer that gets a message answers whom it came from and what it held.</summary>
        private static void Deliver(IEnumerable<string> to, string what)
        {
            if (room == null)
            {
                Send(roomReceiver, "OnInRoomError", 0, "Not in a room");
                return;
            }
            foreach (var peer in to.Where(peers.Contains).ToList())
                Send(roomReceiver, "OnMessage", 1, peer + " got " + what, RoomKeys(("sender", peer)));
        }

        private static string Bytes(byte[] bytes) => bytes.Length + " bytes " + Convert.ToBase64String(bytes);

        public static void sendMessageToPlayer(string playerId, string message) => Deliver(new[] { playerId }, "\"" + message + "\"");
        public static void sendMessageToPlayer(string playerId, byte[] messages) => Deliver(new[] { playerId }, Bytes(messages));
        public static void sendMessageToRoom(string message) => Deliver(peers, "\"" + message + "\"");
        public static void sendMessageToRoom(byte[] messages) => Deliver(peers, Bytes(messages));
    }
}

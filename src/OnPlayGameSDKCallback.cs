/*
 * Turns each plug-in message into a call on the matching PlayGameAPI delegate, then passes the
 * parsed message on to up to two listeners. OnResult parses the JSON once and pulls out the room
 * id and peer list that many events share. It then dispatches on the type string through the Raise
 * helpers, which skip delegates nobody has set. The global listener always hears a message before
 * the per-game listener, including types the switch does not know.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Receives the plug-in's messages, sent to this object by name: each is JSON with "status",
/// "data" and the extra key "type" naming the event. It raises the matching PlayGameAPI event and
/// hands the message to its listener.
/// </summary>
public class OnPlayGameSDKCallback : MonoBehaviour
{
    public OnPlayGameGlobalListener mGlobalListener;
    public OnPlayGameListener mListener;

    void Awake()
    {
        // Kept across scene loads so that messages addressed to this object keep arriving.
        DontDestroyOnLoad(gameObject);
    }

    public void OnResult(string result)
    {
        SDKMessage message = SDKMessage.Parse(result);
        string type = message.tryGet("type");
        string room = message.tryGet("roomId");
        // Peers come as one comma-separated string with empty pieces dropped, so "p1,,p2" gives p1
        // and p2, and an empty string gives an empty list.
        List<string> peers = new List<string>(message.tryGet("peers").Split(new[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries));
        switch (type)
        {
            case "OnInvitationReceived": Raise(PlayGameAPI.GlobalDelegate.___OnInvitationReceivedDelegate, message.data, message.tryGet("inviter")); break;
            case "OnInvitationRemoved": Raise(PlayGameAPI.GlobalDelegate.___OnInvitationRemovedDelegate, message.data); break;
            // The data must parse into user info; when it does not, the delegate is skipped, but
            // the listeners still get the message.
            case "OnGetPlayerId":
                PlayGameUserInfo info = PlayGameUserInfo.Parse(message.data);
                if (PlayGameAPI.GlobalDelegate.___OnGetPlayerIdDelegate != null && info != null)
                    PlayGameAPI.GlobalDelegate.___OnGetPlayerIdDelegate(info.playerId, info.displayName, info);
                break;
            case "OnNoLogin": Raise(PlayGameAPI.GameDelegate.___OnNoLoginDelegate); break;
            case "OnInRoomError": Raise(PlayGameAPI.GameDelegate.___OnInRoomErrorDelegate); break;
            case "OnRoomCreated": Raise(PlayGameAPI.GameDelegate.___OnRoomCreatedDelegate, room); break;
            case "OnPeerJoined": Raise(PlayGameAPI.GameDelegate.___OnPeerJoinedDelegate, room, peers); break;
            case "OnRoomConnecting": Raise(PlayGameAPI.GameDelegate.___OnRoomConnectingDelegate, room); break;
            case "OnConnectedToRoom": Raise(PlayGameAPI.GameDelegate.___OnConnectedToRoomDelegate, room); break;
            case "OnPeersConnected": Raise(PlayGameAPI.GameDelegate.___OnPeersConnectedDelegate, room, peers); break;
            case "OnRoomConnected": Raise(PlayGameAPI.GameDelegate.___OnRoomConnectedDelegate, room); break;
            case "OnGameStart": Raise(PlayGameAPI.GameDelegate.___OnGameStartDelegate); break;
            case "OnPeerLeft": Raise(PlayGameAPI.GameDelegate.___OnPeerLeftDelegate, room, peers); break;
            case "OnPeersDisconnected": Raise(PlayGameAPI.GameDelegate.___OnPeersDisconnectedDelegate, room, peers); break;
            case "OnJoinedRoom": Raise(PlayGameAPI.GameDelegate.___OnJoinedRoomDelegate, room); break;
            case "OnLeftRoom": Raise(PlayGameAPI.GameDelegate.___OnLeftRoomDelegate, room); break;
            case "OnDisconnectedFromRoom": Raise(PlayGameAPI.GameDelegate.___OnDisconnectedFromRoomDelegate, room); break;
            // A room message carries the room id, the raw data and the sender's id.
            case "OnMessage": Raise(PlayGameAPI.GameDelegate.___OnMessageDelegate, room, message.data, message.tryGet("sender")); break;
            case "OnError": Raise(PlayGameAPI.GameDelegate.___OnErrorDelegate, message.data); break;
        }
        // Listeners run after the delegates, for every type, known or not.
        if (mGlobalListener != null)
            mGlobalListener.OnPlayGameMessage(type, message);
        if (mListener != null)
            mListener.OnPlayGameMessage(type, message);
    }

    /// <summary>
    /// Each Raise overload calls its delegate only when one is set, so an event nobody subscribed
    /// to is dropped silently.
    /// </summary>
    private static void Raise(System.Action handler)
    {
        if (handler != null)
            handler();
    }

    private static void Raise<T>(System.Action<T> handler, T arg)
    {
        if (handler != null)
            handler(arg);
    }

    private static void Raise<T1, T2>(System.Action<T1, T2> handler, T1 arg1, T2 arg2)
    {
        if (handler != null)
            handler(arg1, arg2);
    }

    private static void Raise<T1, T2, T3>(System.Action<T1, T2, T3> handler, T1 arg1, T2 arg2, T3 arg3)
    {
        if (handler != null)
            handler(arg1, arg2, arg3);
    }
}

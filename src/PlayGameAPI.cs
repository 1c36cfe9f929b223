/*
 * Wraps the Java class com.games.playgames.PlayGameAPI so Unity C# code can drive Play Games
 * sign-in and real-time rooms on Android. Each call that wants an answer first creates a fresh
 * GameObject carrying a receiver component, then passes that object's name to the Java method so
 * the reply has a named target. Calls made without a listener pass an empty name instead. String
 * replies are read with SDKMessage.Parse, which yields a status and a data field. Init is meant to
 * run once before the first scene loads, and the GlobalDelegate and GameDelegate classes hold
 * event subscribers that other code in the assembly can invoke through their internal backing
 * fields.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// 这里用于提供PlayGame SDK的C#调用接口
/// </summary>
public class PlayGameAPI
{
    /// <summary>
    /// 获取Java类
    /// </summary>
    private static AndroidJavaClass mJava = null;

    /// <summary>
    /// Builds a new AndroidJavaClass on every call and overwrites mJava with it, so each public
    /// method below gets a freshly constructed wrapper rather than a cached one; a method that
    /// calls getJava twice builds two wrappers.
    /// </summary>
    private static AndroidJavaClass getJava()
    {

		mJava = new AndroidJavaClass("com.games.playgames.PlayGameAPI");
		return mJava;
    }

    /// <summary>
    /// 初始化PlayGameSDKAPI
    /// 此方法必须在游戏Application.LoadLevel(xx)进入游戏第一个场景之前被调用一次
    /// </summary>
    /// <param name="listener">初始化成功后的回调句柄</param>
    public static void Init(OnPlayGameGlobalListener listener, System.Action<bool> silentLoginCallback)
    {
        if (getJava() == null)
            return;
        // One tick string is shared by both receiver objects, so the pair made by a single Init
        // call carries the same suffix, while an Init at a later tick gets different names.
        string suffix = DateTime.Now.Ticks + "";
        // This object holds the global listener, and its name is the last argument of doInit.
        GameObject go = new GameObject("GoogleGame_Init_Result_" + suffix);
        OnPlayGameSDKCallback callback = go.AddComponent<OnPlayGameSDKCallback>();
        callback.mGlobalListener = listener;

        // A separate receiver for the silent sign-in reply; its name goes to doInit as the second
        // argument, ahead of the global receiver's name.
        GameObject silentGo = new GameObject("GoogleGame_SignSlient_Result_" + suffix);
        OnStringResult silentResult = silentGo.AddComponent<OnStringResult>();
        // Runs when the plugin answers the silent sign-in. A null silentLoginCallback is allowed,
        // and then the reply is dropped.
        silentResult.callback = (result) =>
        {
            if (silentLoginCallback == null)
                return;
            SDKMessage message = SDKMessage.Parse(result);
            // Silent sign-in counts as successful only when the reply's data field is non-empty,
            // and status is not read, so a reply of {"status":1,"data":""} yields false.
            silentLoginCallback(!string.IsNullOrEmpty(message.data));
        };


        // Both receivers are created before this call, so they already exist when the plugin is
        // first asked to reply; the using blocks dispose the local references to UnityPlayer and
        // the current activity once doInit returns.
        using (AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
        using (AndroidJavaObject activity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity"))
        {
            getJava().CallStatic("doInit", activity, silentGo.name, go.name);
        }
    }



    /// <summary>
    /// 登录PlayGame相关API
    /// </summary>
    public static class SignAPI
    {
        /// <summary>
        /// 登录PlayGames账号
        /// </summary>
        /// <param name="callback"></param>
        public static void loginPlayGame(System.Action<bool> callback)
        {
            if (getJava() == null)
                return;
            // Stays empty when callback is null, so the plugin is given an empty receiver name and
            // no GameObject is made.
            string receiverName = "";
            if (callback != null)
            {
                // The tick count is only a suffix used to make the object name differ between
                // calls made at different ticks.
                receiverName = DateTime.Now.Ticks + "";
                GameObject go = new GameObject("GoogleGame_Sign_Result_" + receiverName);
                OnStringResult receiver = go.AddComponent<OnStringResult>();
                receiver.callback = (result) =>
                {
                    if (callback == null)
                        return;
                    SDKMessage message = SDKMessage.Parse(result);
                    // As with silent sign-in, success means non-empty data and the status field is
                    // ignored, so {"status":0,"data":"abc"} still reports true.
                    callback(!string.IsNullOrEmpty(message.data));
                };
                // receiverName is replaced by the full object name, which is what the plugin
                // receives; for a tick of 42 it becomes GoogleGame_Sign_Result_42, not 42.
                receiverName = go.name;
            }
            getJava().CallStatic("doPlayGamesSignManual", receiverName);
        }

        /// <summary>
        ///登出
        /// </summary>
        /// <param name="callback"></param>
        public static void logoutPlayGame(System.Action<bool, string> callback)
        {
            if (getJava() == null)
                return;
            // Empty when callback is null, meaning no receiver is created for the reply.
            string receiverName = "";
            if (callback != null)
            {
                receiverName = DateTime.Now.Ticks + "";
                GameObject go = new GameObject("GoogleGame_Signout_Result_" + receiverName);
                OnStringResult receiver = go.AddComponent<OnStringResult>();
                receiver.callback = (result) =>
                {
                    if (callback == null)
                        return;
                    SDKMessage message = SDKMessage.Parse(result);
                    // Unlike sign-in, logout success means status == 1, and data is passed on
                    // whatever the status; a reply with no status key keeps the default of -1 and
                    // reports false.
                    callback(message.status == 1, message.data);
                };
                receiverName = go.name;
            }
            getJava().CallStatic("doPlayGamesLogout", receiverName);
        }
    }

    /// <summary>
    /// Real-time room operations. The four start methods share one pattern: an optional listener is
    /// attached to a fresh OnPlayGameSDKCallback object whose name goes to the Java method as its
    /// last argument. The leave and send methods create no receiver and return nothing.
    /// </summary>
    public static class RealGameAPI
    {
        /// <summary>
        /// 发起快速游戏
        /// </summary>
        /// <param name="minOtherPlayer">可接受的最小玩家数量</param>
        /// <param name="maxOtherPlayer">可接受的最大玩家数量</param>
        /// <param name="listener">快速游戏回调接口</param>
        public static void startQuickGame(int minOtherPlayer, int maxOtherPlayer, OnPlayGameListener listener)
        {
            if (getJava() == null)
                return;
            string receiverName = "";
            if (listener != null)
            {
                // A null listener skips the receiver and sends an empty name, so the room request
                // is still made but no C# receiver is created for its results.
                receiverName = DateTime.Now.Ticks + "";
                GameObject go = new GameObject("GoogleGame_Quickgame_Result_" + receiverName);
                OnPlayGameSDKCallback callback = go.AddComponent<OnPlayGameSDKCallback>();
                callback.mListener = listener;
                receiverName = go.name;
            }
            // The player counts are passed through unchanged; nothing here checks that min is at
            // most max or that either is non-negative.
            getJava().CallStatic("doQuickGame", minOtherPlayer, maxOtherPlayer, receiverName);
        }

        /// <summary>
        /// 发起邀请游戏
        /// </summary>
        /// <param name="minOtherPlayer">可邀请的最小玩家数量</param>
        /// <param name="maxOtherPlayer">可邀请的最大玩家数量</param>
        /// <param name="listener">邀请游戏回调接口</param>
        public static void startInvite(int minOtherPlayer, int maxOtherPlayer, OnPlayGameListener listener)
        {
            if (getJava() == null)
                return;
            string receiverName = "";
            if (listener != null)
            {
                receiverName = DateTime.Now.Ticks + "";
                GameObject go = new GameObject("GoogleGame_Invite_Result_" + receiverName);
                OnPlayGameSDKCallback callback = go.AddComponent<OnPlayGameSDKCallback>();
                callback.mListener = listener;
                receiverName = go.name;
            }
            getJava().CallStatic("doInvite", minOtherPlayer, maxOtherPlayer, receiverName);
        }

        /// <summary>
        /// 查看邀请
        /// </summary>
        /// <param name="listener"></param>
        public static void startSeeInvites(OnPlayGameListener listener)
        {
            if (getJava() == null)
                return;
            string receiverName = "";
            if (listener != null)
            {
                receiverName = DateTime.Now.Ticks + "";
                GameObject go = new GameObject("GoogleGame_SeeInvite_Result_" + receiverName);
                OnPlayGameSDKCallback callback = go.AddComponent<OnPlayGameSDKCallback>();
                callback.mListener = listener;
                receiverName = go.name;
            }
            getJava().CallStatic("doSeeInvites", receiverName);
        }

        /// <summary>
        /// 接受邀请进入游戏
        /// </summary>
        /// <param name="invitorId">邀请者的pid</param>
        /// <param name="listener">邀请加入游戏的结果回调</param>
        public static void startAcceptInvites(string invitorId, OnPlayGameListener listener)
        {
            if (getJava() == null)
                return;
            string receiverName = "";
            if (listener != null)
            {
                receiverName = DateTime.Now.Ticks + "";
                GameObject go = new GameObject("GoogleGame_AcceptInvite_Result_" + receiverName);
                OnPlayGameSDKCallback callback = go.AddComponent<OnPlayGameSDKCallback>();
                callback.mListener = listener;
                receiverName = go.name;
            }
            // invitorId goes to the plugin exactly as given, ahead of the receiver name.
            getJava().CallStatic("doAcceptInvites", invitorId, receiverName);
        }

        /// <summary>
        /// 退出房间
        /// </summary>
        public static void startLeaveRoom()
        {
            if (getJava() == null)
                return;
            // No receiver is created, so this call itself reports nothing back to C#.
            getJava().CallStatic("doLeaveRoom");
        }

        /// <summary>
        /// 给玩家发送消息
        /// </summary>
        /// <param name="playerId">目标玩家id</param>
        /// <param name="message">消息</param>
        public static void sendMessageToPlayer(string playerId, string message)
        {
            if (getJava() == null)
                return;
            // The string and byte[] overloads call the same Java method name; CallStatic builds
            // the Java signature from the argument types, so a String and a byte array target
            // different Java signatures.
            getJava().CallStatic("sendMessageToPlayer", playerId, message);
        }

        /// <summary>
        /// 给玩家发送消息
        /// </summary>
        /// <param name="playerId">目标玩家id</param>
        /// <param name="message">消息</param>
        public static void sendMessageToPlayer(string playerId, byte message)
        {
            // Wraps the single byte in a one-element array, so 7 becomes {7}, and reuses the
            // byte[] overload, which does its own Java check.
            sendMessageToPlayer(playerId, new byte[] { message });
        }

        /// <summary>
        /// 给玩家发送消息
        /// </summary>
        /// <param name="playerId">目标玩家id</param>
        /// <param name="messages">消息</param>
        public static void sendMessageToPlayer(string playerId, byte[] messages)
        {
            if (getJava() == null)
                return;
            getJava().CallStatic("sendMessageToPlayer", playerId, messages);
        }

        /// <summary>
        /// 给房间里的其他玩家发消息
        /// </summary>
        /// <param name="message"></param>
        public static void sendMessageToRoom(string message)
        {
            if (getJava() == null)
                return;
            getJava().CallStatic("sendMessageToRoom", message);
        }

        /// <summary>
        /// 给房间里的其他玩家发消息
        /// </summary>
        /// <param name="message"></param>
        public static void sendMessageToRoom(byte message)
        {
            // Same wrapping as the single-byte player overload, so a room message of one byte is
            // sent as a one-element array.
            sendMessageToRoom(new byte[] { message });
        }

        /// <summary>
        /// 给房间里的其他玩家发消息
        /// </summary>
        /// <param name="messages"></param>
        public static void sendMessageToRoom(byte[] messages)
        {
			if (getJava() == null)
				return;
			getJava().CallStatic("sendMessageToRoom", messages);
        }
    }

    /// <summary>
    /// 主要提供给留存页面使用的代理函数
    /// </summary>
    public static class GlobalDelegate
    {
        /// <summary>
        /// The events below only add and remove handlers, and C# lets an event be invoked only
        /// inside its own class; these internal fields let other code in the assembly invoke the
        /// handlers. Each field is null while nobody is subscribed, so invoking it needs a null
        /// check first.
        /// </summary>
        internal static Action<string, string> ___OnInvitationReceivedDelegate;
        internal static Action<string> ___OnInvitationRemovedDelegate;
        internal static Action<string, string, PlayGameUserInfo> ___OnGetPlayerIdDelegate;

        /// <summary>
        /// 已收到来自玩家pid的邀请,可调用加入游戏Api
        /// </summary>
        public static event Action<string, string> OnInvitationReceivedDelegate
        {
            // Handlers combine in subscription order, and removing one that was never added leaves
            // the field unchanged.
            add { ___OnInvitationReceivedDelegate += value; }
            remove { ___OnInvitationReceivedDelegate -= value; }
        }

        /// <summary>
        /// 参数:邀请函id
        /// 来自玩家pid的邀请被移除了
        /// </summary>
        public static event Action<string> OnInvitationRemovedDelegate
        {
            add { ___OnInvitationRemovedDelegate += value; }
            remove { ___OnInvitationRemovedDelegate -= value; }
        }

        /// <summary>
        /// 通过google服务器获得玩家信息
        /// </summary>
        public static event Action<string, string, PlayGameUserInfo> OnGetPlayerIdDelegate
        {
            add { ___OnGetPlayerIdDelegate += value; }
            remove { ___OnGetPlayerIdDelegate -= value; }
        }
    }

    /// <summary>
    /// 提供给游戏 页面使用的函数代理
    /// </summary>
    public static class GameDelegate
    {
        /// <summary>
        /// Same pattern as GlobalDelegate: internal backing fields that are null until a handler is
        /// added and that other code in the assembly can invoke.
        /// </summary>
        internal static Action ___OnNoLoginDelegate;
        internal static Action ___OnInRoomErrorDelegate;
        internal static Action<string> ___OnRoomCreatedDelegate;
        /// <summary>
        /// A multicast invocation hands every handler the same List&lt;string&gt; instance, so a
        /// handler that changes the list changes what later handlers see.
        /// </summary>
        internal static Action<string, List<string>> ___OnPeerJoinedDelegate;
        internal static Action<string> ___OnRoomConnectingDelegate;
        internal static Action<string> ___OnConnectedToRoomDelegate;
        internal static Action<string, List<string>> ___OnPeersConnectedDelegate;
        internal static Action<string> ___OnRoomConnectedDelegate;
        internal static Action ___OnGameStartDelegate;
        internal static Action<string, List<string>> ___OnPeerLeftDelegate;
        internal static Action<string, List<string>> ___OnPeersDisconnectedDelegate;
        internal static Action<string> ___OnJoinedRoomDelegate;
        internal static Action<string> ___OnLeftRoomDelegate;
        internal static Action<string> ___OnDisconnectedFromRoomDelegate;
        internal static Action<string, string, string> ___OnMessageDelegate;
        internal static Action<string> ___OnErrorDelegate;

        /// <summary>
        /// 请先登录
        /// </summary>
        public static event Action OnNoLoginDelegate
        {
            // Adding the same handler twice makes it run twice per invocation, and one remove
            // takes out only one copy.
            add { ___OnNoLoginDelegate += value; }
            remove { ___OnNoLoginDelegate -= value; }
        }
        /// <summary>
        /// 房间发生错误
        /// </summary>
        public static event Action OnInRoomErrorDelegate
        {
            add { ___OnInRoomErrorDelegate += value; }
            remove { ___OnInRoomErrorDelegate -= value; }
        }
        /// <summary>
        /// 房间已创建
        /// </summary>
        public static event Action<string> OnRoomCreatedDelegate
        {
            add { ___OnRoomCreatedDelegate += value; }
            remove { ___OnRoomCreatedDelegate -= value; }
        }
        /// <summary>
        /// 玩家加入某个房间
        /// </summary>
        public static event Action<string, List<string>> OnPeerJoinedDelegate
        {
            add { ___OnPeerJoinedDelegate += value; }
            remove { ___OnPeerJoinedDelegate -= value; }
        }
        /// <summary>
        /// 在连接到房间的过程中
        /// </summary>
        public static event Action<string> OnRoomConnectingDelegate
        {
            add { ___OnRoomConnectingDelegate += value; }
            remove { ___OnRoomConnectingDelegate -= value; }
        }
        /// <summary>
        /// 连接成功
        /// </summary>
        public static event Action<string> OnConnectedToRoomDelegate
        {
            add { ___OnConnectedToRoomDelegate += value; }
            remove { ___OnConnectedToRoomDelegate -= value; }
        }
        /// <summary>
        /// 玩家连接到某房间
        /// </summary>
        public static event Action<string, List<string>> OnPeersConnectedDelegate
        {
            add { ___OnPeersConnectedDelegate += value; }
            remove { ___OnPeersConnectedDelegate -= value; }
        }
        /// <summary>
        /// 房间已连接
        /// </summary>
        public static event Action<string> OnRoomConnectedDelegate
        {
            add { ___OnRoomConnectedDelegate += value; }
            remove { ___OnRoomConnectedDelegate -= value; }
        }
        /// <summary>
        /// 开始游戏了
        /// </summary>
        public static event Action OnGameStartDelegate
        {
            add { ___OnGameStartDelegate += value; }
            remove { ___OnGameStartDelegate -= value; }
        }
        /// <summary>
        /// 参数:房间号、玩家id列表<br />
        /// 玩家离开房间了
        /// </summary>
        public static event Action<string, List<string>> OnPeerLeftDelegate
        {
            add { ___OnPeerLeftDelegate += value; }
            remove { ___OnPeerLeftDelegate -= value; }
        }
        /// <summary>
        /// 参数:房间号、玩家id列表<br />
        /// 玩家断开与某个房间的连接
        /// </summary>
        public static event Action<string, List<string>> OnPeersDisconnectedDelegate
        {
            add { ___OnPeersDisconnectedDelegate += value; }
            remove { ___OnPeersDisconnectedDelegate -= value; }
        }
        /// <summary>
        /// 加入房间 方法参数会传入房间ID
        /// </summary>
        public static event Action<string> OnJoinedRoomDelegate
        {
            add { ___OnJoinedRoomDelegate += value; }
            remove { ___OnJoinedRoomDelegate -= value; }
        }
        /// <summary>
        /// 退出游戏后会被调用
        /// </summary>
        public static event Action<string> OnLeftRoomDelegate
        {
            add { ___OnLeftRoomDelegate += value; }
            remove { ___OnLeftRoomDelegate -= value; }
        }
        /// <summary>
        /// 与房间断开连接
        /// </summary>
        public static event Action<string> OnDisconnectedFromRoomDelegate
        {
            add { ___OnDisconnectedFromRoomDelegate += value; }
            remove { ___OnDisconnectedFromRoomDelegate -= value; }
        }
        /// <summary>
        /// 参数:房间ID,消息内容,消息发送方的Pid
        /// <br />  其他玩家发送来的信息
        /// </summary>
        public static event Action<string, string, string> OnMessageDelegate
        {
            add { ___OnMessageDelegate += value; }
            remove { ___OnMessageDelegate -= value; }
        }
        /// <summary>
        /// 发生错误
        /// </summary>
        public static event Action<string> OnErrorDelegate
        {
            add { ___OnErrorDelegate += value; }
            remove { ___OnErrorDelegate -= value; }
        }

    }
}

/*
 * Runs the account, viral, HTTP and push flows against the backend that Game.Backend gives, and
 * turns each asynchronous callback into a blocking wait by stepping frames with Game.Frames until
 * the callback's result is stored. Several tests change state that the whole process shares, such
 * as the current session, the WebViralURL runtime setting and the stored preferences, and they put
 * it back in finally blocks so that later tests still start from the device session. The
 * social/whoami replies are read as JSON objects whose auth, zid, method, contentType and body
 * fields are then checked.
 */
using CYRINO.Dravalin;
using Xunit;

public class AccountTests
{
    /// <summary>
    /// Posts the payload under the given auth mode and steps frames until the callback stores the
    /// request. It returns that request whatever its status, so callers can check a 401 as well as
    /// a reply.
    /// </summary>
    private static HTTP.Request Zsr(string payload, ZSR.AuthMode mode)
    {
        HTTP.Request done = null;
        ZSR.Call("post", Game.Backend.Url + "social/whoami", payload, mode, r => done = r);
        Game.Frames(() => done != null);
        return done;
    }

    /// <summary>
    /// The cast throws unless the reply text deserializes to a JSON object.
    /// </summary>
    private static Dictionary<string, object> Json(HTTP.Request r)
    {
        return (Dictionary<string, object>)CYRINO.Dravalin.ZMiniJSON.Json.Deserialize(r.response.Text);
    }

    [Fact]
    public void ZsrSignsEachAuthModeAsTheServiceExpects()
    {
        // The zid of the signed-in session, which both user-signed modes must report back.
        long zid = Game.Dapi.Zid;
        var token = Json(Zsr("{\"a\":1}", ZSR.AuthMode.TokenUser));
        Assert.Equal("token", token["auth"]);
        Assert.Equal(zid, token["zid"]);
        Assert.Equal("POST", token["method"]);
        Assert.Equal("application/json", token["contentType"]);
        Assert.Equal("{\"a\":1}", token["body"]);

        Assert.Equal("app", Json(Zsr(null, ZSR.AuthMode.DirectApp))["auth"]);
        var user = Json(Zsr(null, ZSR.AuthMode.DirectUser));
        Assert.Equal("user", user["auth"]);
        Assert.Equal(zid, user["zid"]);
        // A null payload arrives at the service as an empty body rather than a missing one.
        Assert.Equal("", user["body"]);

        var session = Game.Dapi.CurrentSessionObject;
        // With a player id that no longer matches the signed-in player, the user-signed call must
        // be refused. The finally block reloads the id from the key store so that the shared
        // session stays usable for the other tests.
        session.PlayerId = "someone else";
        try
        {
            Assert.Equal(401, Zsr(null, ZSR.AuthMode.DirectUser).response.status);
        }
        finally
        {
            session.PlayerId = LTUserKeyStore.Singleton.RetrieveStoredUserKeyData().playerId;
        }
    }

    [Fact]
    public void AViralIsAcceptedOnceByAFacebookPlayer()
    {
        var backend = Game.Backend;
        var device = Game.Dapi.CurrentSessionObject;
        // This adds a second session beside the device one. The finally block suspends it and
        // re-adds the device session, so later tests sign as the device again.
        var facebook = new LTUsersession(ZDKSNID.Facebook, LTConstants.AppId) { Zid = 4242, UserId = "fb-4242", SessionToken = "t" };
        LTUsersessionManager.Singleton.AddSession(facebook);
        var answers = new List<bool>();
        try
        {
            backend.Social.OfferViral("gift-7");
            ZSR.AcceptViral("gift-7", answers.Add);
            Game.Frames(() => answers.Count == 1);
            ZSR.AcceptViral("gift-7", answers.Add);
            ZSR.AcceptViral("no-such-gift", answers.Add);
            // The second and third answers may arrive in either order. Both must be false, so the
            // order assertion below still holds.
            Game.Frames(() => answers.Count == 3);
            // A port nothing listens on: the request fails.
            var closed = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            // Port 0 makes the system pick a free port, and stopping the listener straight away
            // leaves that port refusing connections.
            closed.Start();
            closed.Stop();
            SVZRuntime.Current["WebViralURL"] = "http://" + closed.LocalEndpoint + "/viral";
            ZSR.AcceptViral("gift-7", answers.Add);
            Game.Frames(() => answers.Count == 4);
        }
        finally
        {
            SVZRuntime.Current["WebViralURL"] = backend.Url + "viral";
            facebook.Suspended = true;
            LTUsersessionManager.Singleton.AddSession(device);
        }
        // The answers run as follows: the first accept of gift-7 succeeds, a repeat of gift-7
        // fails, an unknown gift fails, and an unreachable service fails.
        Assert.Equal(new[] { true, false, false, false }, answers);
    }

    [Fact]
    public void TheThreeHttpCallFormsReachTheServiceSigned()
    {
        string url = Game.Backend.Url + "social/whoami";
        var answers = new List<HTTP.Request>();
        var go = new UnityEngine.GameObject("Calls");
        go.AddComponent<LTHttpCall>().ZGCall(url, new Dictionary<string, object> { { "n", 1 } }, "post", answers.Add);
        go.AddComponent<LTHttpCall>().ZGCallEncodedPayload(url, "a=1", "put", answers.Add);
        go.AddComponent<LTHttpCall>().ZGCallExternalEncodedPayload(url, "b=2", "delete", answers.Add);
        Game.Frames(() => answers.Count == 3);
        UnityEngine.Object.Destroy(go);

        // The replies are keyed by method because the three calls may finish in any order.
        // ToDictionary would throw if two replies reported the same method.
        var replies = answers.Select(Json).ToDictionary(r => (string)r["method"]);
        // ZGCall signs as the user and sends the dictionary as JSON.
        Assert.Equal("user", replies["POST"]["auth"]);
        Assert.Equal("{\"n\":1}", replies["POST"]["body"]);
        // The encoded form signs with a token and sends the payload as a form body. The external
        // form sends it unsigned.
        Assert.Equal("token", replies["PUT"]["auth"]);
        Assert.Equal("application/x-www-form-urlencoded", replies["PUT"]["contentType"]);
        Assert.Equal("a=1", replies["PUT"]["body"]);
        Assert.Equal("none", replies["DELETE"]["auth"]);
        Assert.Equal("b=2", replies["DELETE"]["body"]);
    }

    [Fact]
    public void AnEmailAccountIsCreatedAndSignsIn()
    {
        _ = Game.Backend;
        var device = Game.Dapi.CurrentSessionObject;
        // The address is unique on every run, so creating the account never collides with one made
        // earlier on the same backend.
        string email = "player" + Guid.NewGuid().ToString("N") + "@example.org";
        string result = null;
        // Clearing the name first means the later check proves that sign-in set it.
        LTMiSocial.PlayerName = null;
        try
        {
            LTMiSocialWFN.CreateAccountAndLogin(email, "secret", "Robin", DRAVALINComponent.RegisterCallback(() => result = "ok", () => result = "failed"));
            Game.Frames(() => result != null);
            Assert.Equal("ok", result);
            var session = Game.Dapi.CurrentSessionObject;
            Assert.Equal(ZDKSNID.LTWithFriends, session.SnId);
            // The new account gets its own zid, which differs from the device session's.
            Assert.NotEqual(device.Zid, session.Zid);
            Assert.Same(session, LTUsersessionManager.Singleton.GetSession(ZDKSNID.LTWithFriends, false));
            Assert.Equal("Robin", LTMiSocial.PlayerName);
            Assert.Equal(email, Preferences.GetString("wfnEmail"));
            // Only the email is kept in preferences; the password must not be.
            Assert.False(Preferences.HasKey("wfnPassword"));

            result = null;
            LTMiSocialWFN.Login(email, "wrong", DRAVALINComponent.RegisterCallback(() => result = "ok", () => result = "failed"));
            Game.Frames(() => result != null);
            Assert.Equal("failed", result);
            // A failed login must leave the account session current.
            Assert.Same(session, Game.Dapi.CurrentSessionObject);
        }
        finally
        {
            LTUsersessionManager.Singleton.AddSession(device);
        }
    }

    [Fact]
    public void PushRegistrationThenAPushToThatZid()
    {
        var backend = Game.Backend;
        Dictionary<string, object> registered = null;
        // An error is wrapped in a dictionary, so the wait below ends in either case and the
        // result assertion then shows the error.
        LTPushNotification.RegisterForRemoteNotifications("sender-1", (data, error) => registered = data ?? new Dictionary<string, object> { { "error", error } });
        Game.Frames(() => registered != null);
        Assert.Equal("success", registered["result"]);
        long zid = long.Parse(LTPushNotification.GetPushNotifZid());
        // Assert.Single requires exactly one contact for this zid. A second registration on the
        // same backend would fail it.
        var contact = Assert.Single(backend.Dapi.PushContacts[zid]);
        Assert.Equal("sender-1", (string)contact["appId"]);
        Assert.Equal("GCM", (string)contact["transport"]);

        DapiResponse sent = null;
        var note = new LTPushNotification.PushNotification { message = "Your crops are ready", title = "Farm" };
        LTPushNotification.SendPushNotificationToZid(zid, 3, note, r => sent = r);
        Game.Frames(() => sent != null);
        Assert.False(sent.Error);
        // Out of every push the backend recorded, this picks the single push sent to this zid.
        var push = Assert.Single(backend.Dapi.Pushes, p => p.Zid == zid);
        Assert.Equal((string)contact["token"], push.Token);
        // The text sits under messageBody, then android, then message.
        Assert.Equal("Your crops are ready", (string)push.Message["messageBody"]["android"]["message"]);
    }
}

/*
 * Exercises the social layer against the test backend: Facebook login, friends, requests and story
 * posting, Google Play login and achievements, and local notifications. Callback-based calls are
 * awaited by pumping game frames until a captured result is set. Facebook tests run inside
 * AsFacebookPlayer, which logs in, passes the Facebook session to the body, then suspends that
 * session and adds the device session back, so the current session is restored for later tests.
 * Static switches such as FacebookBridge.Declines, GoogleSymble.isGoogle, the runtime batch limit
 * and event handlers are set inside try blocks and undone in finally.
 */
using CYRINO.Dravalin;
using com.lv.supermaket.facebook;
using com.lv.supermaket.localnotification;
using Xunit;

public class SocialTests
{
    /// <summary>
    /// Runs an operation that takes a callback key from DRAVALINComponent.RegisterCallback. It
    /// waits until one of the two registered actions fires and returns ok or failed depending on
    /// which one did.
    /// </summary>
    private static string Await(Action<string> call)
    {
        string result = null;
        call(DRAVALINComponent.RegisterCallback(() => result = "ok", () => result = "failed"));
        Game.Frames(() => result != null);
        return result;
    }

    /// <summary>Runs the body signed in to Facebook, then puts the device session back.</summary>
    private static void AsFacebookPlayer(Action<LTMiSocialFacebook, LTUsersession> body)
    {
        _ = Game.Backend;
        // The device session is captured before login so that it can be made current again
        // afterwards.
        var device = Game.Dapi.CurrentSessionObject;
        var facebook = new LTMiSocialFacebook();
        try
        {
            Assert.Equal("ok", Await(facebook.Login));
            body(facebook, LTUsersessionManager.Singleton.GetSession(ZDKSNID.Facebook, false));
        }
        finally
        {
            // The session is looked up here with true as the second argument, unlike the false
            // used when passing it to the body. If a Facebook session exists it is suspended, and
            // then the device session is added back.
            var session = LTUsersessionManager.Singleton.GetSession(ZDKSNID.Facebook, true);
            if (session != null)
                session.Suspended = true;
            LTUsersessionManager.Singleton.AddSession(device);
        }
    }

    [Fact]
    public void FacebookLoginGivesASessionWithTheProfile()
    {
        AsFacebookPlayer((facebook, session) =>
        {
            // Logging in makes the Facebook session the current one of Game.Dapi and fills the
            // static profile fields from the backend's test profile.
            Assert.Same(session, Game.Dapi.CurrentSessionObject);
            Assert.True(session.Zid > 0);
            Assert.Equal("Player " + session.UserId, LTMiSocial.PlayerName);
            Assert.Equal("female", LTMiSocial.Gender);
            Assert.Equal("Austin", LTMiSocial.City);
            Assert.Equal(21, LTMiSocial.MinAge);

            DapiResponse answer = null;
            // A raw Dapi call made under the new session must succeed.
            Game.Dapi.CallImmediate("experiment.exists", new Dictionary<string, object> { { "experimentName", "ftue_flow" } }, r => answer = r);
            Game.Frames(() => answer != null);
            Assert.False(answer.Error);
        });
    }

    [Fact]
    public void ARefusedFacebookSignInFails()
    {
        _ = Game.Backend;
        int loginErrors = 0;
        LTMiSocialFacebook.FacebookLoginErrorHandler counted = code => loginErrors++;
        LTMiSocialFacebook.FacebookLoginError += counted;
        // Declines makes the bridge refuse the sign-in, so EnsureRead must report failed and
        // FacebookLoginError must be raised exactly once.
        FacebookBridge.Declines = true;
        try
        {
            Assert.Equal("failed", Await(new LTMiSocialFacebook().EnsureRead));
        }
        finally
        {
            FacebookBridge.Declines = false;
            LTMiSocialFacebook.FacebookLoginError -= counted;
        }
        Assert.Equal(1, loginErrors);
    }

    [Fact]
    public void FacebookFriendsComeBackAcrossPages()
    {
        AsFacebookPlayer((facebook, session) =>
        {
            var graph = Game.Backend.Graph;
            // Five friends are added, with the third argument true for the even indexes 0, 2 and
            // 4. That is why friend 4 carries an installed key and friend 3 does not.
            var added = Enumerable.Range(0, 5).Select(i => graph.AddFriend(session.UserId, "Friend " + i, i % 2 == 0)).ToList();
            Dictionary<string, Dictionary<string, string>> friends = null;
            // With a batch limit of 2, the five friends come back in three pages of 2, 2 and 1, so
            // Friends must follow the paging to return all of them. The key is removed in finally
            // so later tests use the default.
            SVZRuntime.Current["FacebookBatchLimitFriends"] = 2;
            try
            {
                facebook.Friends((snid, found) => friends = found);
                Game.Frames(() => friends != null);
            }
            finally
            {
                SVZRuntime.Current.Remove("FacebookBatchLimitFriends");
            }
            // Superset allows the result to hold friends the graph already had. Each key is the
            // friend id, and its snUid is that id prefixed with 1:.
            Assert.Superset(new HashSet<string>(added), new HashSet<string>(friends.Keys));
            Assert.Equal("1:" + added[4], friends[added[4]]["snUid"]);
            Assert.Equal("Friend 4", friends[added[4]]["name"]);
            Assert.True(friends[added[4]].ContainsKey("installed"));
            Assert.False(friends[added[3]].ContainsKey("installed"));
        });
    }

    [Fact]
    public void AFacebookRequestIsSentListedAndDeleted()
    {
        AsFacebookPlayer((facebook, session) =>
        {
            string friend = Game.Backend.Graph.AddFriend(session.UserId, "Pen Pal", true);
            List<string> sent = null;
            // The request goes to the player and one friend. The success callback receives the
            // sent ids; the failure callback sets an empty list so the wait still ends and the
            // count check fails.
            facebook.Request(new[] { session.UserId, friend }, "Help", "Water my crops", new Dictionary<string, string> { { "gift", "seed" } }, ids => sent = ids, () => sent = new List<string>());
            Game.Frames(() => sent != null);
            Assert.Equal(2, sent.Count);

            List<object> listed = null;
            facebook.GetRequests(list => listed = list);
            Game.Frames(() => listed != null);
            // Exactly one request is listed back, and it carries the message that was sent.
            var mine = (Dictionary<string, object>)Assert.Single(listed);
            Assert.Equal("Water my crops", mine["message"]);

            facebook.DeleteRequest((string)mine["id"]);
            // Deletion is not awaited, so this loop re-lists the requests each frame, waiting for
            // each listing inside, until the list comes back empty.
            Game.Frames(() =>
            {
                List<object> now = null;
                facebook.GetRequests(list => now = list);
                Game.Frames(() => now != null);
                return now.Count == 0;
            });
        });
    }

    [Fact]
    public void AStoryPostsOnlyWithThePublishPermission()
    {
        AsFacebookPlayer((facebook, session) =>
        {
            var stories = Game.Backend.Graph.Stories;
            bool? posted = null;
            // Without the publish permission the post reports false and stores no story for this
            // user. EnsurePost grants the permission, after which the same post succeeds.
            facebook.PostStory("me/farm:harvest", "crop", "http://example.org/corn", ok => posted = ok);
            Game.Frames(() => posted != null);
            Assert.False(posted);
            Assert.DoesNotContain(stories, s => s.UserId == session.UserId);

            Assert.Equal("ok", Await(facebook.EnsurePost));
            posted = null;
            facebook.PostStory("me/farm:harvest", "crop", "http://example.org/corn", ok => posted = ok);
            Game.Frames(() => posted != null);
            Assert.True(posted);
            var story = Assert.Single(stories, s => s.UserId == session.UserId);
            // The story is stored with its action and with a form field, named by the object
            // argument, that holds the URL.
            Assert.Equal(("me/farm:harvest", "http://example.org/corn"), (story.Action, story.Form["crop"]));
        });
    }

    [Fact]
    public void GooglePlayLoginGivesASessionProfileAndAchievements()
    {
        _ = Game.Backend;
        var device = Game.Dapi.CurrentSessionObject;
        var google = new LTMiSocialGooglePlay();
        try
        {
            // Read permission is requested before Login, and the session's user id must match
            // Unity's Social.localUser.
            Assert.Equal("ok", Await(google.EnsureRead));
            Assert.Equal("ok", Await(google.Login));
            var session = LTUsersessionManager.Singleton.GetSession(ZDKSNID.Google, false);
            Assert.Equal(UnityEngine.Social.localUser.id, session.UserId);
            Assert.True(session.Zid > 0);
            // The picture URL is filled in later than the login callback, so the test waits for it
            // instead of asserting at once.
            Game.Frames(() => LTMiSocial.PictureURL == "http://127.0.0.1/pictures/" + session.UserId);
            Assert.Equal(UnityEngine.Social.localUser.userName, LTMiSocial.PlayerName.Trim());

            google.ReportProgress("ach_first_harvest", 40f, false);
            SODictionary<float> loaded = null;
            // The result is read without pumping frames, which works only because the callback has
            // already run by the time LoadAchievements returns.
            google.LoadAchievements(a => loaded = a);
            Assert.Equal(40f, loaded["ach_first_harvest"]);

            Assert.Equal("ok", Await(google.Logout));
            // After logout CouldConnect is still true; pausing the social layer is what makes it
            // false.
            Assert.True(LTMiSocialGooglePlay.CouldConnect());
            LTMiSocial.Pause(true);
            Assert.False(LTMiSocialGooglePlay.CouldConnect());
        }
        finally
        {
            LTUsersessionManager.Singleton.GetSession(ZDKSNID.Google, true).Suspended = true;
            LTUsersessionManager.Singleton.AddSession(device);
        }
    }

    [Fact]
    public void ADueLocalNotificationReachesTheGame()
    {
        _ = Game.Backend;
        // The notification fires one second from now, and the handler records the first three
        // values passed to the game.
        var now = SVTime.CurrentUnix();
        (string, string, string)? received = null;
        Action<string, string, string, long> seen = (type, creative, track, at) => received = (type, creative, track);
        UnityMessageReceiver.OnAndroidLocalNotificationReceived += seen;
        try
        {
            LTLocalNotifications.QueueNotification(new LTLocalNotifications.UILocalNotification
            {
                firedateunixts = (now + 1).ToString(),
                alertBody = "Your crops are ready",
                userInfo = new Dictionary<string, string> { { "trackerClass", "harvest" }, { "creativeId", "c7" }, { "trackData", "d1" } },
            });
            Game.Frames(() => received != null);
        }
        finally
        {
            UnityMessageReceiver.OnAndroidLocalNotificationReceived -= seen;
        }
        // The tracker class, creative id and track data from userInfo arrive as the first three
        // handler arguments.
        Assert.Equal(("harvest", "c7", "d1"), received);
    }

    [Fact]
    public void CancelAllAndTheGoogleBuildKeepNothingQueued()
    {
        _ = Game.Backend;
        // The notification is set an hour ahead so it stays queued while the queue is inspected.
        var later = new LTLocalNotifications.UILocalNotification { firedateunixts = (SVTime.CurrentUnix() + 3600).ToString(), alertBody = "later" };
        LTLocalNotifications.QueueNotification(later);
        Assert.Contains(LocalNotification.Queued, n => (string)n["alertBody"] == "later");
        // CancelAllLocalNotifications clears the whole queue, not just this notification.
        LTLocalNotifications.CancelAllLocalNotifications();
        Assert.Empty(LocalNotification.Queued);

        // With isGoogle set, queueing the same notification adds nothing, so the queue stays
        // empty.
        GoogleSymble.isGoogle = true;
        try
        {
            LTLocalNotifications.QueueNotification(later);
        }
        finally
        {
            GoogleSymble.isGoogle = false;
        }
        Assert.Empty(LocalNotification.Queued);
    }
}

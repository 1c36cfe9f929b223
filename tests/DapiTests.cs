/*
 * Drives the API client against the test backend. It covers immediate calls, batched calls sent
 * with the flush after a connection update, and log-count calls merged into one multi-count. It
 * also covers tracking written to disk while offline and replayed once back online, and retries of
 * failed tracking calls. Tests that change runtime settings or the API address restore them in
 * finally or through Game.WithDapiUrl. Tracked calls are counted from the size of the backend's
 * Tracked list taken at the start, because other tests add to the same list.
 */
using CYRINO.Dravalin;
using UnityEngine;
using Xunit;

public class DapiTests
{
    [Fact]
    public void AnImmediateCallIsAnsweredByTheBackend()
    {
        DapiResponse answer = null, unknown = null;
        // A callback that throws must not stop later calls from being answered.
        Game.Dapi.CallImmediate("experiment.exists", new Dictionary<string, object> { { "experimentName", "ftue_flow" } }, r => throw new InvalidOperationException("callback"));
        Game.Dapi.CallImmediate("experiment.exists", new Dictionary<string, object> { { "experimentName", "store_layout" } }, r => answer = r);
        // An unknown method comes back as an error response naming the method, not as an
        // exception.
        Game.Dapi.CallImmediate("no.such.method", new Dictionary<string, object>(), r => unknown = r);
        Game.Frames(() => answer != null && unknown != null);
        Assert.False(answer.Error);
        Assert.Equal(true, answer.Data);
        Assert.True(unknown.Error);
        Assert.Contains("no.such.method", unknown.ErrorMessage);

        // As the app itself, with no user session.
        var device = Game.Dapi.CurrentSessionObject;
        answer = null;
        try
        {
            // Switching to public and then to the app context with a secret leaves the user
            // session. The device session captured above is added back in finally, so later tests
            // run as the user again.
            Game.Dapi.SetToPublic();
            Game.Dapi.SetToAppContext("app-secret");
            Game.Dapi.CallImmediate("experiment.exists", new Dictionary<string, object> { { "experimentName", "ftue_flow" } }, r => answer = r);
            Game.Frames(() => answer != null);
            Assert.Equal(true, answer.Data);
        }
        finally
        {
            LTUsersessionManager.Singleton.AddSession(device);
        }
    }

    [Fact]
    public void ABatchedCallWaitsForTheFlushAfterAConnectionUpdate()
    {
        var dapi = Game.Dapi;
        DapiResponse answer = null;
        bool updatedBeforeAnswer = false;
        // Records whether ConnectionUpdated fired while no answer had arrived yet. The |= keeps
        // the flag true once it is set.
        Action seen = () => updatedBeforeAnswer |= answer == null;
        SVEngineNotifications.ConnectionUpdated += seen;
        try
        {
            dapi.CallBatched("experiment.exists", new Dictionary<string, object> { { "experimentName", "ftue_flow" } }, r => answer = r);
            // After one step the batched call is still unanswered, unlike an immediate call. It
            // goes out only with the flush that follows a connection update.
            Host.Step();
            Assert.Null(answer);
            Game.Frames(() => answer != null);
        }
        finally
        {
            SVEngineNotifications.ConnectionUpdated -= seen;
        }
        Assert.True(updatedBeforeAnswer);
        Assert.Equal(true, answer.Data);
    }

    [Fact]
    public void LogCountCallsGoOutAsOneLogMultiCount()
    {
        var backend = Game.Backend;
        int before = backend.Dapi.Tracked.Count;
        var answers = new List<DapiResponse>();
        for (int i = 0; i < 3; i++)
        {
            // Three logCount calls for the same counter, with values 0, 1 and 2, are queued
            // without being sent.
            var args = new Dictionary<string, object> { { "clientId", 3 }, { "counter", "visits" }, { "value", i } };
            Game.Dapi.Call(new DAPICallV2_Track("track.logCount", args, string.Empty, answers.Add), false);
        }
        // The flush must send them as a single track.logMultiCount whose logs keep the queued
        // order, with zid and clientId carried as strings. Each original callback still gets its
        // own successful answer.
        Game.Dapi.CheckInternetConnectionAndFlush();
        Game.Frames(() => answers.Count == 3);

        var sent = backend.Dapi.Tracked.Skip(before).ToList();
        var multi = Assert.Single(sent);
        Assert.Equal("track.logMultiCount", multi.Method);
        Assert.Equal(Game.Dapi.Zid.ToString(), (string)multi.Arguments["zid"]);
        Assert.Equal("3", (string)multi.Arguments["clientId"]);
        Assert.Equal(new[] { 0, 1, 2 }, multi.Arguments["logs"].AsArray().Select(l => (int)l["value"]));
        Assert.All(answers, a => Assert.False(a.Error));
    }

    [Fact]
    public void OfflineTrackingIsKeptOnDiskAndSentOnceOnlineAgain()
    {
        var backend = Game.Backend;
        var dapi = Game.Dapi;
        int before = backend.Dapi.Tracked.Count;
        DapiResponse failedAtOnce = null;
        Game.WithDapiUrl("http://127.0.0.1:1/dapi", () =>
        {
            // Waits until the network status reports offline for this address, so the calls below
            // take the offline path.
            Game.Frames(() => !SVNetStatus.IsOnline());
            LTTrack.Singleton.LogMilestone(new Dictionary<string, object> { { "milestone", "first" }, { "value", "1" } });
            // Offline, an immediate call fails at once with the no-connection message, and its
            // callback has already run when the call returns.
            dapi.CallImmediate("experiment.exists", new Dictionary<string, object> { { "experimentName", "ftue_flow" } }, r => failedAtOnce = r);
            Assert.Equal("No internet connection found.", failedAtOnce.ErrorMessage);
            Assert.True(File.Exists(dapi.QueuedSaveStatsFilePath));

            // The store key chooses the file. This key appends to the persistent file, which then
            // holds two lines: the first milestone and this one. The temp key writes a separate
            // file.
            dapi.Call(new DAPICallV2_Track("track.logMilestone", new Dictionary<string, object> { { "milestone", "second" } }, "ztrackCallsToBeSavedOffline", null), true);
            dapi.Call(new DAPICallV2_Track("track.logMilestone", new Dictionary<string, object> { { "milestone", "temp" } }, "ztrackCallsToBeTempSavedOffline", null), true);
            Assert.Equal(2, File.ReadAllLines(dapi.QueuedSaveStatsFilePath).Length);
            Assert.True(File.Exists(dapi.QueuedTempSaveStatsFilePath));
        });

        // Back on the real address, all three milestones arrive in any order and both files are
        // deleted. Both tracker counters in PlayerPrefs.json return to "0".
        Game.Frames(() => backend.Dapi.Tracked.Count >= before + 3);
        var milestones = backend.Dapi.Tracked.Skip(before).Select(t => (string)t.Arguments["milestone"]).OrderBy(m => m);
        Assert.Equal(new[] { "first", "second", "temp" }, milestones);
        Assert.False(File.Exists(dapi.QueuedSaveStatsFilePath));
        Assert.False(File.Exists(dapi.QueuedTempSaveStatsFilePath));
        var saved = System.Text.Json.JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(Path.Combine(Application.persistentDataPath, "PlayerPrefs.json")));
        Assert.Equal(("0", "0"), (saved["saveStatsTrackerKey"], saved["tempSaveStatsTrackerKey"]));
    }

    [Fact]
    public void TheTempFileIsDroppedOnlyWhenItsOwnCountReachesTheLimit()
    {
        var backend = Game.Backend;
        var dapi = Game.Dapi;
        // With the limit at 1, each of two rounds queues one temp entry offline. Both entries must
        // be delivered and no offline_loststats event may appear, so a count of one in the temp
        // file's own counter does not drop it.
        SVZRuntime.Current["DapiBatchLimitStats"] = 1;
        try
        {
            for (int round = 0; round < 2; round++)
            {
                int before = backend.Dapi.Tracked.Count;
                Game.WithDapiUrl("http://127.0.0.1:1/dapi", () =>
                {
                    Game.Frames(() => !SVNetStatus.IsOnline());
                    dapi.Call(new DAPICallV2_Track("track.logMilestone", new Dictionary<string, object> { { "milestone", "round" + round } }, "ztrackCallsToBeTempSavedOffline", null), true);
                    Assert.True(File.Exists(dapi.QueuedTempSaveStatsFilePath));
                });
                Game.Frames(() => backend.Dapi.Tracked.Skip(before).Any(t => (string)t.Arguments["milestone"] == "round" + round));
                Assert.DoesNotContain(backend.Dapi.Tracked.Skip(before), t => (string)t.Arguments["milestone"] == "offline_loststats");
            }
        }
        finally
        {
            SVZRuntime.Current.Remove("DapiBatchLimitStats");
        }
    }

    [Fact]
    public void AFailedTrackingCallIsRetriedWithAGrowingDelay()
    {
        var backend = Game.Backend;
        // With two retries and an interval increment of 2, the call is sent three times in all.
        // The gaps between sends grow, and then the callback gets the error.
        SVZRuntime.Current["StatsCallMaxRetries"] = 2;
        SVZRuntime.Current["StatsCallRetryIntervalInc"] = 2;
        DapiResponse answer = null;
        try
        {
            Game.WithDapiUrl(backend.Url + "gone", () =>
            {
                Game.Dapi.Call(new DAPICallV2_Track("track.logMilestone", new Dictionary<string, object> { { "milestone", "retried" } }, string.Empty, r => answer = r), true);
                Game.Frames(() => answer != null);
            });
        }
        finally
        {
            SVZRuntime.Current.Remove("StatsCallMaxRetries");
            SVZRuntime.Current.Remove("StatsCallRetryIntervalInc");
        }
        List<DateTime> sends;
        // The request list is copied under its lock so the backend cannot change it during the
        // query.
        lock (backend.Requests)
            sends = backend.Requests.Where(r => r.Path == "/gone").Select(r => r.At).ToList();
        Assert.True(answer.Error);
        Assert.Equal(3, sends.Count);
        // Whole seconds: the first retry waits 2 s after the failing second began, the next 4 s.
        Assert.True(sends[1] - sends[0] > TimeSpan.FromSeconds(1));
        Assert.True(sends[2] - sends[1] > TimeSpan.FromSeconds(3));
    }
}

/*
 * Checks that the install tracker sends each event once, with the arguments recorded in
 * Dapi.InstallEvents. EventsAfter runs an action and collects the events recorded after it, which
 * the tests then compare with the expected methods and argument values.
 */
using CYRINO.Dravalin;
using UnityEngine;
using Xunit;

public class InstallTrackerTests
{
    /// <summary>
    /// Counts the events first, runs the action, and waits until at least the expected number of
    /// new events exist. It then runs frames for a further 0.3 with a predicate that never ends
    /// early, so late or duplicate events are also caught. With expected set to 0, only that extra
    /// run remains.
    /// </summary>
    private static List<(string Method, System.Text.Json.Nodes.JsonObject Arguments)> EventsAfter(Action act, int expected)
    {
        var events = Game.Backend.Dapi.InstallEvents;
        int before = events.Count;
        act();
        Game.Frames(() => events.Count >= before + expected);
        Program.RunFrames(() => false, 0.3);
        return events.Skip(before).ToList();
    }

    [Fact]
    public void EachEventIsSentOnceWithTheDefaultArguments()
    {
        var tracker = LTInstalltracker.Singleton;
        var first = Assert.Single(EventsAfter(tracker.FirstLaunch, 1));
        Assert.Equal("installtracker.publish", first.Method);
        Assert.Equal("AppFireFirstTime", (string)first.Arguments["userAction"]);
        Assert.Equal("24", (string)first.Arguments["snId"]);
        Assert.Equal(LTConstants.AppId, (string)first.Arguments["sourceGameId"]);
        Assert.Equal((int)LTConstants.ClientId, (int)first.Arguments["clientId"]);
        Assert.Equal("Unity-1.0", (string)first.Arguments["itVersion"]);
        Assert.Equal(LTConstants.GameSkuVersion, (string)first.Arguments["appVersion"]);
        Assert.Equal(16, ((string)first.Arguments["deviceId"]).Length);
        // Once a one-time event is sent, its PlayerPrefs flag reaches 1 and calling the same
        // method again must send nothing; FTUE and the download confirmation repeat this check.
        Game.Frames(() => PlayerPrefs.GetInt("app_first_fire") == 1);
        Assert.Empty(EventsAfter(tracker.FirstLaunch, 0));

        Assert.Equal("FTUEComplete", (string)Assert.Single(EventsAfter(tracker.FTUEComplete, 1)).Arguments["userAction"]);
        Game.Frames(() => PlayerPrefs.GetInt("ftue_complete") == 1);
        Assert.Empty(EventsAfter(tracker.FTUEComplete, 0));

        var conversion = Assert.Single(EventsAfter(tracker.AdNetworkConfirmDownload, 1));
        Assert.Equal(("installTracker.adNetworkOptimize", "conversion"), (conversion.Method, (string)conversion.Arguments["userAction"]));
        Game.Frames(() => PlayerPrefs.GetInt("installTracker.adNetworkConfirmDownload") == 1);
        Assert.Empty(EventsAfter(tracker.AdNetworkConfirmDownload, 0));

        var rest = EventsAfter(() =>
        {
            tracker.TrackAppOpen();
            tracker.TrackAppClose();
            tracker.TrackPaymentEventForAmount(4.99f);
            tracker.ReportAdClick(77, "other game", "feed", "aff", "banner", "spring");
            tracker.NetworkMapForUser("fb-9", ZDKSNID.Facebook);
            tracker.AdNetworkOptimize("install");
        }, 6);
        // ToDictionary throws on a repeated userAction, so this also proves that each of the six
        // events arrived once. The ordinal sort puts "AdClick" ahead of the lowercase keys.
        var byAction = rest.ToDictionary(e => (string)e.Arguments["userAction"], e => e.Arguments);
        Assert.Equal(new[] { "AdClick", "close", "install", "networkMap", "open", "payment" }, byAction.Keys.OrderBy(k => k, StringComparer.Ordinal));
        // The float 4.99 is compared to three decimal places because it does not widen to exactly
        // 4.99 as a double.
        Assert.Equal(4.99, (double)byAction["payment"]["paymentAmount"], 3);
        Assert.Equal("spring", (string)byAction["AdClick"]["campaign"]);
        Assert.Equal(1, (int)byAction["networkMap"]["gameNetworkId"]);
        Assert.All(rest, e => Assert.Equal("24", (string)e.Arguments["snId"]));
    }

    [Fact]
    public void TheAndroidIdComesFromThePlugIn()
    {
        _ = Game.Backend;
        string id = null;
        LTInstalltracker.FetchAndroidId((data, error) => id = LTInstalltracker.DecodeAndroidId(data, error));
        Game.Frames(() => id != null);
        Assert.Equal(id, LTInstalltracker.GetDeviceId());
        Assert.Matches("^[0-9a-f]{16}$", id);
    }
}

/*
 * Checks that the experiment and identity managers answer their callback-based calls with values
 * from the in-process test backend. Each call goes through a helper that gives the manager a
 * callback capturing the (data, error) pair, then pumps game frames until that callback fires, so
 * every assertion sees a settled answer. The tests share the backend's state: the experiment test
 * reads a logged goal back from the backend's Dapi record, and the identity test must run its
 * steps in order, because later lookups depend on earlier associations and removals.
 */
using CYRINO.Dravalin;
using Xunit;

public class ServiceTests
{
    /// <summary>
    /// Turns a callback-style experiment call into a direct result. The nullable tuple stays null
    /// until the callback runs, and Game.Frames keeps the game loop running until it is set, so
    /// answer.Value is never read while empty.
    /// </summary>
    private static (string Data, string Error) Ask(Action<LTExperimentManager.LTExperimentManagerCallback> call)
    {
        (string, string)? answer = null;
        call((data, error) => answer = (data, error));
        Game.Frames(() => answer != null);
        return answer.Value;
    }

    [Fact]
    public void ExperimentCallsAreAnsweredFromTheBackend()
    {
        var backend = Game.Backend;
        var experiments = LTExperimentManager.Singleton;
        string zid = Game.Dapi.Zid.ToString();

        // Experiment answers come back as strings, so existence is reported as the text True or
        // False rather than as a bool.
        Assert.Equal(("True", null), Ask(cb => experiments.ExperimentExists("ftue_flow", callback: cb)));
        Assert.Equal(("False", null), Ask(cb => experiments.ExperimentExists("nothing", callback: cb)));
        Assert.Equal(("2026-01-01 00:00:00", null), Ask(cb => experiments.ExperimentGetDate("ftue_flow", "start", callback: cb)));
        Assert.Equal(("{\"version\":2,\"variants\":[\"control\",\"short\"]}", null), Ask(cb => experiments.ExperimentGetMetaData("ftue_flow", callback: cb)));

        // The variant is one of several arms, so only membership is checked; LogAndGet must then
        // return the same variant for this player.
        var variant = Ask(cb => experiments.GetExperimentStatus("store_layout", sendImmediately: true, callback: cb));
        Assert.Contains(variant.Data, new[] { "control", "grid", "list" });
        Assert.Equal(variant, Ask(cb => experiments.LogAndGet("store_layout", zid: zid, sendImmediately: true, callback: cb)));
        Assert.Equal(("True", null), Ask(cb => experiments.LogGoal("store_layout", "purchase", zid: zid, valueOfTheGoal: "250", callback: cb)));
        // The goal's value reaches the backend inside the arguments dictionary under the key
        // value, still as the string that was passed in.
        Assert.Contains(backend.Dapi.Goals, g => g.Goal == "purchase" && g.Zid == Game.Dapi.Zid && (string)g.Arguments["value"] == "250");

        Dictionary<string, object> multi = null;
        // The multi call has a dictionary callback, so it cannot use Ask and waits on its own. The
        // unknown experiment is left out of the result, which leaves a single entry.
        experiments.LogAndGetMultiWithVariantName(new[] { "store_layout", "nothing" }, sendImmediately: true, callback: (data, error) => multi = data);
        Game.Frames(() => multi != null);
        Assert.Equal(variant.Data, Assert.Single(multi).Value);

        // An unknown experiment answers with null data and an error that names it, unlike
        // ExperimentExists, which answers False with no error.
        var unknown = Ask(cb => experiments.GetExperimentStatus("nothing", sendImmediately: true, callback: cb));
        Assert.Null(unknown.Data);
        Assert.Contains("nothing", unknown.Error);
    }

    /// <summary>
    /// Uses the same wait-for-callback pattern as Ask, for identity calls whose data is a
    /// dictionary.
    /// </summary>
    private static (Dictionary<string, object> Data, string Error) Identity(Action<LTIdentityManager.LTIdentityManagerCallback> call)
    {
        (Dictionary<string, object>, string)? answer = null;
        call((data, error) => answer = (data, error));
        Game.Frames(() => answer != null);
        return answer.Value;
    }

    [Fact]
    public void IdentityCallsAreAnsweredFromTheBackend()
    {
        // Game.Backend is read only for its side effect, which brings the backend up before the
        // managers are used.
        _ = Game.Backend;
        var identities = LTIdentityManager.Singleton;
        string zid = Game.Dapi.Zid.ToString();

        var associated = Identity(cb => identities.Associate(zid, ZDKSNID.Facebook, "fb-77", "fb-token", cb));
        Assert.Equal("fb-77", associated.Data["userId"]);
        var found = Identity(cb => identities.GetAllIdentitiesForZid(new List<string> { zid }, null, cb));
        // Identities for a zid are keyed by network number as a string, so the Facebook identity
        // sits under 1.
        Assert.Equal("fb-77", ((Dictionary<string, object>)found.Data[zid])["1"]);

        string other = "777777";
        Identity(cb => identities.AssignPlayerIdToZid(LTConstants.AppId, other, "player-x", false, cb));
        var networkIds = Identity(cb => identities.GetNetworkIdsForPlayerIds(new List<string> { "player-x" }, null, false, cb));
        Assert.Equal(other, networkIds.Data["player-x"]);
        var players = Identity(cb => identities.GetUserPlayerIdsInNetwork(new List<string> { other }, null, null, false, cb));
        Assert.Equal("player-x", players.Data[other]);
        // After removal the lookup is empty, and removing the same player id a second time is an
        // error that names the id.
        Identity(cb => identities.RemovePlayerId(LTConstants.AppId, "player-x", false, cb));
        Assert.Empty(Identity(cb => identities.GetUserPlayerIdsInNetwork(new List<string> { other }, null, null, false, cb)).Data);
        Assert.Contains("player-x", Identity(cb => identities.RemovePlayerId(LTConstants.AppId, "player-x", false, cb)).Error);
        (Dictionary<string, object> Data, string Error)? unreadable = null, beside = null;
        // These two calls are issued together with no wait in between. The checks below show that
        // a bad zid in one request leaves the other request's answer free of error.
        identities.AssignPlayerIdToZid(LTConstants.AppId, "not-a-zid", "player-y", false, (data, error) => unreadable = (data, error));
        identities.GetAllIdentitiesForZid(new List<string> { zid }, null, (data, error) => beside = (data, error));
        Game.Frames(() => unreadable != null && beside != null);
        Assert.Contains("not-a-zid", unreadable.Value.Error);
        Assert.Null(beside.Value.Error);

        var removed = Identity(cb => identities.Disassociate(cb));
        // Disassociate reports the removed network ids as a list of longs; here the only one is 1,
        // for the Facebook identity associated above.
        Assert.Equal(new List<object> { 1L }, removed.Data["removed"]);
        Assert.Empty((Dictionary<string, object>)Identity(cb => identities.GetAllIdentitiesForZid(new List<string> { zid }, null, cb)).Data[zid]);
    }
}

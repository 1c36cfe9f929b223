/*
 * Parses leaderboard replies from JSON and checks how tier and bucket nesting is flattened into
 * tagged entries, and where error data is read from.
 */
using CYRINO.Dravalin.LeaderboardsV2Model;
using Xunit;

public class LeaderboardTests
{
    [Fact]
    public void TiersAndBucketsFlattenIntoTaggedEntries()
    {
        // A tier that maps straight to a list gives entries with a null bucket. A tier holding
        // named buckets tags each entry with its bucket, and document order is kept.
        var reply = ResponseContainer<LeaderboardTierBucketInfo>.FromJson(
            "{\"status_code\":\"ok\",\"data\":{\"weekly\":{\"gold\":[{\"playerId\":\"p1\",\"score\":90}]," +
            "\"silver\":{\"b2\":[{\"playerId\":\"p2\",\"score\":40},{\"playerId\":\"p3\",\"score\":30}]}}}}");
        Assert.Equal("ok", reply.StatusCode);
        var entries = reply.Data.Entries.Select(e => (e.Leaderboard, e.Tier, e.Bucket, e.PlayerId, e.Score));
        Assert.Equal(new[] { ("weekly", "gold", (string)null, "p1", 90L), ("weekly", "silver", "b2", "p2", 40L), ("weekly", "silver", "b2", "p3", 30L) }, entries);

        // A single entry without a playerId leaves the whole Data null.
        Assert.Null(ResponseContainer<LeaderboardTierBucketInfo>.FromJson("{\"data\":{\"weekly\":{\"gold\":[{\"score\":1}]}}}").Data);
    }

    [Fact]
    public void ItsErrorDataIsFoundWhereverItIsNested()
    {
        var reply = ResponseContainer<LeaderboardTierBucketInfo>.FromJson(
            "{\"status_code\":\"fail\",\"error_data\":{\"request\":{\"category\":\"leaderboard\",\"code\":404,\"msg\":\"no such board\"}}}");
        Assert.Equal(("leaderboard", (LeaderboardErrorCode)404, "no such board"), (reply.ErrorData.Category, reply.ErrorData.Code, reply.ErrorData.Msg));
        Assert.Null(reply.Data);
    }
}

/*
 * Runs the guild service through GuildsV2 from end to end. Each test starts asynchronous calls,
 * waits for their callbacks through Call or Ok, and then asserts on the returned data or result
 * codes. WithGuild gives most tests a fresh guild led by the session player and deletes it after
 * the body runs. Failures are checked by pairing GuildsV2.Result, which separates network failures
 * from method failures, with a ResultCode. The last test changes the static failure and latency
 * switches on GuildsV2 and resets each one in a finally block.
 */
using CYRINO.Dravalin;
using CYRINO.Dravalin.GuildsModelV2;
using Xunit;

public class GuildTests
{
    /// <summary>
    /// Starts a GuildsV2 call with a callback that stores its arguments, then hands Game.Frames the
    /// condition that those arguments have arrived, and returns them. Nothing is asserted here, so
    /// failed results reach the caller unchanged.
    /// </summary>
    private static GuildsV2.CallbackArgs<T> Call<T>(Action<GuildsV2.Callback<T>> call) where T : ILoadJson, new()
    {
        GuildsV2.CallbackArgs<T> result = null;
        call(args => result = args);
        Game.Frames(() => result != null);
        return result;
    }

    /// <summary>
    /// Wraps Call for calls that must succeed. Any result other than Success fails the test, with
    /// the arguments' text as the message; otherwise the payload inside ResponseContainer is
    /// returned.
    /// </summary>
    private static T Ok<T>(Action<GuildsV2.Callback<T>> call) where T : ILoadJson, new()
    {
        var args = Call(call);
        Assert.True(GuildsV2.Result.Success == args.Result, args.ToString());
        return args.ResponseContainer.Data;
    }

    private static string Me => Game.Dapi.PlayerId;

    /// <summary>A new guild led by the session player, deleted afterwards.</summary>
    private static void WithGuild(Action<string> body, GuildInviteStatus status = GuildInviteStatus.OPEN)
    {
        // Game.Backend is read only for the effect of reading it, and its value is thrown away;
        // the other tests begin the same way.
        _ = Game.Backend;
        // The name takes the first six of the GUID's 32 hex digits, as in "Growers 3f9a1c", so the
        // name search further down can expect a single hit.
        var create = new GuildCreateParameters { Name = "Growers " + Guid.NewGuid().ToString("N").Substring(0, 6), InviteStatus = status };
        var created = Ok<CreatedObject<FullGuildDataModel>>(cb => GuildsV2.Guild.Create(create, cb));
        // No creator was set above, so this expects Create to have filled CreatorPlayerId with the
        // session player.
        Assert.Equal(Me, create.CreatorPlayerId);
        try
        {
            body(created.Id);
        }
        finally
        {
            // Deletion goes through Call rather than Ok, so its result is not asserted and a
            // failed delete cannot replace the body's own assertion failure.
            Call<GenericDataModel>(cb => GuildsV2.Guild.Delete(created.Id, cb));
        }
    }

    [Fact]
    public void AppConfigIsReadAndWritten()
    {
        _ = Game.Backend;
        var config = Ok<GuildApplicationConfigDataModel>(GuildsV2.Config.Get);
        // The write is checked against the MaxMembers value that Post echoes back. Afterwards 50
        // is posted, and only the success of that second post is checked.
        config.MaxMembers = 3;
        Assert.Equal(3, Ok<GuildApplicationConfigDataModel>(cb => GuildsV2.Config.Post(config, cb)).MaxMembers);
        config.MaxMembers = 50;
        Ok<GuildApplicationConfigDataModel>(cb => GuildsV2.Config.Post(config, cb));
    }

    [Fact]
    public void AGuildIsCreatedReadAndDeleted()
    {
        // The id is copied out of the body so that the deleted guild can still be queried after
        // WithGuild returns.
        string id = null;
        WithGuild(guild =>
        {
            id = guild;
            var plain = Ok<GuildDataModel>(cb => GuildsV2.Guild.Get(guild, cb));
            Assert.StartsWith("Growers", plain.Name);
            // A new guild holds only its leader, so the count is 1 and the full view lists the
            // session player with the single role "leader".
            Assert.Equal(1, plain.MemberCount);
            var full = Ok<FullGuildDataModel>(cb => GuildsV2.Guild.GetWithFullInformation(guild, cb));
            Assert.Equal(new[] { "leader" }, Assert.Single(full.Members, m => m.PlayerId == Me).Roles);
            // A null guild id makes Get return the session player's own guild, which here is the
            // one just created.
            Assert.Equal(guild, Ok<GuildDataModel>(cb => GuildsV2.Guild.Get(null, cb)).Id);
        });
        // After deletion, a lookup by id fails as MethodFail with GUILD_NOT_FOUND. The null-id
        // lookup reports PLAYER_NOT_IN_GUILD because the player's guild went with it.
        var gone = Call<GuildDataModel>(cb => GuildsV2.Guild.Get(id, cb));
        Assert.Equal(GuildsV2.Result.MethodFail, gone.Result);
        Assert.Equal(ResultCode.GUILD_NOT_FOUND, gone.ResponseCodeAsEnum);
        Assert.Equal(ResultCode.PLAYER_NOT_IN_GUILD, Call<GuildDataModel>(cb => GuildsV2.Guild.Get(null, cb)).ResponseCodeAsEnum);
    }

    [Fact]
    public void GuildAttributesCurrenciesAndMeta()
    {
        WithGuild(guild =>
        {
            Ok<GuildDataModel>(cb => GuildsV2.Guild.Attributes.Put(guild, new Dictionary<string, object> { { "motto", "Grow" }, { "level", 3 } }, cb));
            Assert.Equal("Grow", Ok<GenericDataModel>(cb => GuildsV2.Guild.Attributes.Get(guild, cb)).Data["motto"]);
            // Asking for "level" and the unknown "none" returns only the key that exists.
            Assert.Equal(new[] { "level" }, Ok<GenericDataModel>(cb => GuildsV2.Guild.Attributes.GetSubset(guild, new[] { "level", "none" }, cb)).Data.Keys);

            // Traced amounts: the values are set to gold 10 and gems 2, and one transaction of +5
            // gives gold 15. A batch of gold −15 and gems +1 then gives gold 0 and gems 3.
            Ok<GenericDataModel>(cb => GuildsV2.Guild.Currencies.PutValues(guild, new Dictionary<string, long> { { "gold", 10 }, { "gems", 2 } }, cb));
            var one = Ok<GuildCurrencyTransactionDataModel>(cb => GuildsV2.Guild.Currencies.PostTransaction(guild, new CurrencyActionParameters { Currency = "gold", Amount = 5 }, cb));
            Assert.Equal(15, one.Currencies["gold"]);
            var several = new[] { new CurrencyActionParameters { Currency = "gold", Amount = -15 }, new CurrencyActionParameters { Currency = "gems", Amount = 1 } };
            Assert.Equal(new Dictionary<string, long> { { "gold", 0 }, { "gems", 3 } }, Ok<GuildCurrencyTransactionDataModel>(cb => GuildsV2.Guild.Currencies.PostTransactions(guild, several, cb)).Currencies);
            // Taking 1 more gold from a balance of 0 is refused with INCOMPLETE_TRANSACTION. The
            // gems amount read next is still 3 and comes back as a long.
            var overdrawn = Call<GuildCurrencyTransactionDataModel>(cb => GuildsV2.Guild.Currencies.PostTransaction(guild, new CurrencyActionParameters { Currency = "gold", Amount = -1 }, cb));
            Assert.Equal(ResultCode.INCOMPLETE_TRANSACTION, overdrawn.ResponseCodeAsEnum);
            Assert.Equal(3L, Ok<GenericDataModel>(cb => GuildsV2.Guild.Currencies.GetAmount(guild, "gems", cb)).Data["gems"]);
            Assert.Equal(2, Ok<GenericDataModel>(cb => GuildsV2.Guild.Currencies.GetAmounts(guild, new[] { "gold", "gems" }, cb)).Data.Count);

            Ok<GuildDataModel>(cb => GuildsV2.Guild.Meta.Put(guild, new Dictionary<string, object> { { "banner", "red" }, { "motd", "hi" } }, cb));
            Assert.Equal("hi", Ok<GenericDataModel>(cb => GuildsV2.Guild.Meta.GetSubset(guild, "motd", cb)).Data["motd"]);
            // Deleting "motd" returns the guild with only "banner" left in Meta.
            Assert.Equal(new[] { "banner" }, Ok<GuildDataModel>(cb => GuildsV2.Guild.Meta.Delete(guild, "motd", cb)).Meta.Keys);
            // A meta group stores a nested dictionary under its own key, "event", and its numbers
            // come back as long, hence 9L. Deleting "goal" from the group keeps "event" in Meta
            // beside "banner", while a group read of "goal" then comes back empty.
            Ok<GuildDataModel>(cb => GuildsV2.Guild.MetaGroup.Put(guild, "event", new Dictionary<string, object> { { "round", 1 }, { "goal", 9 } }, cb));
            Assert.Equal(9L, Ok<GenericDataModel>(cb => GuildsV2.Guild.MetaGroup.Get(guild, "event", new[] { "goal" }, cb)).Data["goal"]);
            Ok<GuildDataModel>(cb => GuildsV2.Guild.MetaGroup.Delete(guild, "event", new[] { "goal" }, cb));
            Assert.Equal(new[] { "banner", "event" }, Ok<GenericDataModel>(cb => GuildsV2.Guild.Meta.Get(guild, cb)).Data.Keys);
            Assert.Empty(Ok<GenericDataModel>(cb => GuildsV2.Guild.MetaGroup.Get(guild, "event", new[] { "goal" }, cb)).Data);
        });
    }

    [Fact]
    public void MembersRolesAndBans()
    {
        WithGuild(guild =>
        {
            // A random id keeps this player apart from other runs, and the add is expected to
            // succeed and echo that id.
            string friend = "p-friend-" + Guid.NewGuid().ToString("N").Substring(0, 6);
            Assert.Equal(friend, Ok<GuildMembershipDataModel>(cb => GuildsV2.Members.AddPlayerToGuild(guild, friend, cb)).PlayerId);
            Ok<GuildMembersDataModel>(cb => GuildsV2.Members.AddRole(guild, friend, "officer", cb));
            // A null role is refused as MethodFail with INVALID_PARAMETERS; comparing tuples
            // checks both parts in one assert.
            var noRole = Call<GuildMembersDataModel>(cb => GuildsV2.Members.AddRole(guild, friend, null, cb));
            Assert.Equal((GuildsV2.Result.MethodFail, ResultCode.INVALID_PARAMETERS), (noRole.Result, noRole.ResponseCodeAsEnum));
            // Added players carry the role "member", so after "officer" is added the roles are
            // member and officer. A query for officer or leader then matches two players: the
            // friend and the session player.
            Assert.Equal(new[] { "member", "officer" }, Ok<GuildMembershipDataModel>(cb => GuildsV2.Members.GetPlayerData(guild, friend, cb)).Roles);
            Assert.Equal(friend, Assert.Single(Ok<GuildMembersDataModel>(cb => GuildsV2.Members.GetPlayersWithRole(guild, "officer", cb)).Members).PlayerId);
            Assert.Equal(2, Ok<GuildMembersDataModel>(cb => GuildsV2.Members.GetPlayersWithRoles(guild, new[] { "officer", "leader" }, cb)).Members.Count);
            Ok<GuildMembersDataModel>(cb => GuildsV2.Members.RemoveRole(guild, friend, "officer", cb));
            Assert.Empty(Ok<GuildMembersDataModel>(cb => GuildsV2.Members.GetPlayersWithRole(guild, "officer", cb)).Members);

            // Ban and GetBannedPlayers both return the banned ids. While the player is banned,
            // adding them fails with PLAYER_WAS_BANNED. Unban returns an empty list, so the add
            // after it succeeds.
            Assert.Equal(new[] { friend }, Ok<GuildBannedUsersDataModel>(cb => GuildsV2.Members.Ban(guild, friend, cb)).PlayerIds);
            Assert.Equal(new[] { friend }, Ok<GuildBannedUsersDataModel>(cb => GuildsV2.Members.GetBannedPlayers(guild, cb)).PlayerIds);
            Assert.Equal(ResultCode.PLAYER_WAS_BANNED, Call<GuildMembershipDataModel>(cb => GuildsV2.Members.AddPlayerToGuild(guild, friend, cb)).ResponseCodeAsEnum);
            Assert.Empty(Ok<GuildBannedUsersDataModel>(cb => GuildsV2.Members.Unban(guild, friend, cb)).PlayerIds);
            Ok<GuildMembershipDataModel>(cb => GuildsV2.Members.AddPlayerToGuild(guild, friend, cb));
            // Once the friend is removed only the session player remains, and a lookup of the
            // friend's membership reports GUILD_MEMBER_NOT_FOUND.
            Ok<GuildMembersDataModel>(cb => GuildsV2.Members.RemovePlayerFromGuild(guild, friend, cb));
            Assert.Equal(new[] { Me }, Ok<GuildMembersDataModel>(cb => GuildsV2.Members.Get(guild, cb)).Members.Select(m => m.PlayerId));
            Assert.Equal(ResultCode.GUILD_MEMBER_NOT_FOUND, Call<GuildMembershipDataModel>(cb => GuildsV2.Members.GetPlayerData(guild, friend, cb)).ResponseCodeAsEnum);
        });
    }

    [Fact]
    public void PendingRequestsAndInvites()
    {
        WithGuild(guild =>
        {
            string invited = "p-invited-" + Guid.NewGuid().ToString("N").Substring(0, 6);
            // The asserts show that posting for a player outside the guild makes an entry in
            // Invites, and that the invited player's own invite list then names this guild.
            Ok<GuildMembersDataModel>(cb => GuildsV2.Pending.PostRequestOrInvite(guild, invited, cb));
            var pending = Ok<GuildPendingUsersDataModel>(cb => GuildsV2.Pending.Get(guild, 0, 10, false, cb));
            Assert.Equal(new[] { invited }, pending.Invites);
            Assert.Equal(new[] { guild }, Ok<GenericDataModel>(cb => GuildsV2.Player.GetInvites(invited, cb)).Data.GetStrings("guildIds"));
            Ok<GenericDataModel>(cb => GuildsV2.Pending.DeleteRequestOrInvite(guild, invited, cb));
            // Pending.Get accepts every optional argument as null. After the delete the invite
            // list is empty, and a second delete fails with PLAYER_WAS_NOT_INVITED_OR_REQUESTED.
            Assert.Empty(Ok<GuildPendingUsersDataModel>(cb => GuildsV2.Pending.Get(guild, null, null, null, cb)).Invites);
            Assert.Equal(ResultCode.PLAYER_WAS_NOT_INVITED_OR_REQUESTED, Call<GenericDataModel>(cb => GuildsV2.Pending.DeleteRequestOrInvite(guild, invited, cb)).ResponseCodeAsEnum);

            // A second, open guild is created with the invited player as its creator. Posting the
            // session player to it fails with PLAYER_ALREADY_IN_GUILD, because that player already
            // belongs to the guild from WithGuild.
            var open = new GuildCreateParameters { Name = "Open " + invited, InviteStatus = GuildInviteStatus.OPEN, CreatorPlayerId = invited };
            string other = Ok<CreatedObject<FullGuildDataModel>>(cb => GuildsV2.Guild.Create(open, cb)).Id;
            Assert.Equal(ResultCode.PLAYER_ALREADY_IN_GUILD, Call<GuildMembersDataModel>(cb => GuildsV2.Pending.PostRequestOrInvite(other, Me, cb)).ResponseCodeAsEnum);
            Call<GenericDataModel>(cb => GuildsV2.Guild.Delete(other, cb));
        });
    }

    [Fact]
    public void PlayerDataAndSystemBan()
    {
        string me = null;
        WithGuild(guild =>
        {
            // Me is captured inside the body so that the ban checks below, which run after the
            // guild is gone, use the same id.
            me = Me;
            // Throughout this body a null player id stands for the session player, as the
            // comparisons with Me and guild show.
            Assert.Equal(guild, Ok<PlayerDataModel>(cb => GuildsV2.Player.Get(null, cb)).GuildId);
            Assert.Equal(guild, Ok<GuildIdDataModel>(cb => GuildsV2.Player.GetGuildId(null, cb)).GuildId);
            Assert.Empty(Ok<StringDataModel>(cb => GuildsV2.Player.GetRequests(null, cb)).Values);
            var start = Ok<SessionStartDataModel>(cb => GuildsV2.Player.Start(null, cb));
            Assert.Equal((me, guild), (start.Player.PlayerId, start.Guild.Id));

            // Player attributes are scoped by guild id: they are put, read as a subset, and
            // deleted by key list, after which a full read is empty.
            Ok<PlayerDataModel>(cb => GuildsV2.Player.Attributes.Put(null, guild, new Dictionary<string, object> { { "rank", "farmer" } }, cb));
            Assert.Equal("farmer", Ok<GenericDataModel>(cb => GuildsV2.Player.Attributes.GetSubset(null, guild, new[] { "rank" }, cb)).Data["rank"]);
            Ok<GenericDataModel>(cb => GuildsV2.Player.Attributes.Delete(null, guild, new[] { "rank" }, cb));
            Assert.Empty(Ok<GenericDataModel>(cb => GuildsV2.Player.Attributes.Get(null, guild, cb)).Data);

            // With both ids null, the seeds balance goes from 4 minus 3 to 1. The transaction
            // reply, the subset read and the full read all show that 1.
            Ok<GenericDataModel>(cb => GuildsV2.Player.Currencies.Put(null, null, new Dictionary<string, object> { { "seeds", 4 } }, cb));
            var spent = Ok<GuildCurrencyTransactionDataModel>(cb => GuildsV2.Player.Currencies.PostTransaction(null, null, new[] { new CurrencyActionParameters { Currency = "seeds", Amount = -3 } }, cb));
            Assert.Equal(1, spent.Currencies["seeds"]);
            Assert.Equal(1L, Ok<GenericDataModel>(cb => GuildsV2.Player.Currencies.GetSubset(null, null, new[] { "seeds" }, cb)).Data["seeds"]);
            Assert.Equal(1L, Ok<GenericDataModel>(cb => GuildsV2.Player.Currencies.Get(null, null, cb)).Data["seeds"]);
            Ok<GenericDataModel>(cb => GuildsV2.Player.Currencies.Delete(null, null, new[] { "seeds" }, cb));

            Assert.Equal("x", Ok<PlayerDataModel>(cb => GuildsV2.Player.Meta.Put(null, null, new Dictionary<string, object> { { "tag", "x" } }, cb)).Meta["tag"]);
            Assert.Equal("x", Ok<GenericDataModel>(cb => GuildsV2.Player.Meta.GetSubset(null, null, new[] { "tag" }, cb)).Data["tag"]);
            Assert.Empty(Ok<PlayerDataModel>(cb => GuildsV2.Player.Meta.Delete(null, null, new[] { "tag" }, cb)).Meta);
            Assert.Empty(Ok<GenericDataModel>(cb => GuildsV2.Player.Meta.Get(null, null, cb)).Data);
        });
        // SystemBan must report systemBanned as true; the default of false makes a missing flag
        // fail. The create that follows sets no creator and is refused with
        // PLAYER_IS_BANNED_FROM_CREATING, and SystemUnban must then report false.
        Assert.True(Ok<GenericDataModel>(cb => GuildsV2.Player.SystemBan(me, cb)).Data.GetOrDefault("systemBanned", false));
        var banned = new GuildCreateParameters { Name = "Banned " + me };
        Assert.Equal(ResultCode.PLAYER_IS_BANNED_FROM_CREATING, Call<CreatedObject<FullGuildDataModel>>(cb => GuildsV2.Guild.Create(banned, cb)).ResponseCodeAsEnum);
        Assert.False(Ok<GenericDataModel>(cb => GuildsV2.Player.SystemUnban(me, cb)).Data.GetOrDefault("systemBanned", true));
        Assert.Equal(ResultCode.PLAYER_NOT_FOUND, Call<PlayerDataModel>(cb => GuildsV2.Player.Get("nobody", cb)).ResponseCodeAsEnum);
    }

    [Fact]
    public void SearchByNameAndByPlayer()
    {
        WithGuild(guild =>
        {
            string name = Ok<GuildDataModel>(cb => GuildsV2.Guild.Get(guild, cb)).Name;
            // Substring(8) skips the eight characters of "Growers ", so "Growers 3f9a1c" is
            // searched as "3f9a1c" and only this guild should match.
            var byName = Ok<SearchResultSet<GuildDataModel>>(cb => GuildsV2.Search.SearchByGuildName(name.Substring(8), false, null, 0, 5, null, null, null, null, cb));
            Assert.Equal(guild, Assert.Single(byName.Results).Id);
            var byPlayer = Ok<SearchResultSet<FullGuildDataModel>>(cb => GuildsV2.Search.SearchByPlayerIds(new List<string> { Me }, false, null, null, null, null, null, null, null, cb));
            Assert.Equal(guild, Assert.Single(byPlayer.Results).Id);
        });
    }

    [Fact]
    public void TheResultTellsNetworkFromMethodFailures()
    {
        _ = Game.Backend;
        // The current session object is kept so that the finally block can return to the user
        // context. SetToPublic makes the next call come back as NetworkFail with OFFLINE.
        var device = Game.Dapi.CurrentSessionObject;
        Game.Dapi.SetToPublic();
        try
        {
            var offline = Call<GuildApplicationConfigDataModel>(GuildsV2.Config.Get);
            Assert.Equal((GuildsV2.Result.NetworkFail, ResultCode.OFFLINE), (offline.Result, offline.ResponseCodeAsEnum));
        }
        finally
        {
            Game.Dapi.SetToUserContext(device);
        }

        // FailNextRequest affects one request: that call fails as NetworkFail and the next one
        // succeeds. FailEveryRequest stays on until it is cleared, so two calls in a row fail.
        GuildsV2.FailNextRequest = true;
        Assert.Equal(GuildsV2.Result.NetworkFail, Call<GuildApplicationConfigDataModel>(GuildsV2.Config.Get).Result);
        Assert.Equal(GuildsV2.Result.Success, Call<GuildApplicationConfigDataModel>(GuildsV2.Config.Get).Result);
        GuildsV2.FailEveryRequest = true;
        try
        {
            Assert.Equal(GuildsV2.Result.NetworkFail, Call<GuildApplicationConfigDataModel>(GuildsV2.Config.Get).Result);
            Assert.Equal(GuildsV2.Result.NetworkFail, Call<GuildApplicationConfigDataModel>(GuildsV2.Config.Get).Result);
        }
        finally
        {
            GuildsV2.FailEveryRequest = false;
        }

        // With 300 ms of simulated latency the call still succeeds, and the wall time measured
        // from before the call must be at least 300 ms.
        GuildsV2.SimulateLatencyMS = 300;
        var started = DateTime.UtcNow;
        try
        {
            Assert.Equal(GuildsV2.Result.Success, Call<GuildApplicationConfigDataModel>(GuildsV2.Config.Get).Result);
        }
        finally
        {
            GuildsV2.SimulateLatencyMS = 0;
        }
        Assert.True(DateTime.UtcNow - started >= TimeSpan.FromMilliseconds(300));

        // A guild id that is not found gives MethodFail rather than NetworkFail, together with
        // GUILD_NOT_FOUND and HTTP status 404.
        var unknown = Call<GuildDataModel>(cb => GuildsV2.Guild.Get("no-such-guild", cb));
        Assert.Equal((GuildsV2.Result.MethodFail, ResultCode.GUILD_NOT_FOUND, 404), (unknown.Result, unknown.ResponseCodeAsEnum, unknown.HttpStatus));
    }
}

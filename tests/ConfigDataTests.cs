/*
 * Exercises the prototype config database loaded from the bundled resource. It covers typed
 * lookups by id, a protobuf round trip over every registered subtype, RPN expression evaluation,
 * level-dependent prices and buyability, tutorial quest order, and construction sites. It also
 * checks helpers for URIs, IP addresses and query strings. Tests that depend on the player's level
 * change it only through AtLevel, which puts the old level back afterwards so later tests are
 * unaffected.
 */
using System.Net.Sockets;
using UnityEngine;
using Xunit;

public class ConfigDataTests
{
    /// <summary>
    /// Reads Game.Backend first so the database is loaded before the lookup. An id of another type,
    /// or a null id, yields null, as the first test expects.
    /// </summary>
    private static T Data<T>(string id) where T : ProtoData
    {
        _ = Game.Backend;
        return SVProtoDatabase.GetDataByTypeAndId<T>(id);
    }

    /// <summary>
    /// Builds an expression straight from RPN tokens, with operands before their operator, so
    /// "2","3","+" means 2+3.
    /// </summary>
    private static ProtoExpression E(params string[] tokens) => new ProtoExpression { rpnStream = tokens };

    /// <summary>Runs the body with the player at that level.</summary>
    private static void AtLevel(int level, Action body)
    {
        _ = Game.Backend;
        // The level is kept as a count in the "currency" inventory, so it is set by adding the
        // difference. At level 1, asking for 3 adds 2, and the finally block adds -2 back even if
        // the body throws.
        var currency = SVPlayer.Instance.GetInventory("currency");
        int was = currency.GetCount("level");
        currency.Add("level", level - was, "test", false);
        try
        {
            body();
        }
        finally
        {
            currency.Add("level", was - level, "test", false);
        }
    }

    [Fact]
    public void TheDatabaseLoadsAtStartAndRoundTripsEverySubtype()
    {
        Assert.Equal(25, Data<ProtoLevel>("level_3").boostCoinPriceMultiplier);
        Assert.Equal("level_3", Data<ProtoLevel>("level_3").id);
        // A deep clone typed as the base class must keep the id, so the concrete subtype survives
        // polymorphic serialization.
        Assert.Equal("level_3", ProtoBuf.Serializer.DeepClone<ProtoData>(Data<ProtoLevel>("level_3")).id);
        Assert.Null(Data<ProtoLevel>("coin"));
        Assert.Null(Data<ProtoLevel>(null));
        Assert.Equal("cash", SVProtoDatabase.GetSetting("HardCostCurrency"));

        var bytes = Resources.Load<TextAsset>("Config/ProtoDatabase").bytes;
        var first = ProtoBuf.Serializer.Deserialize<ProtoDatabase>(new MemoryStream(bytes));
        var copy = new MemoryStream();
        ProtoBuf.Serializer.Serialize(copy, first);
        copy.Position = 0;
        var second = ProtoBuf.Serializer.Deserialize<ProtoDatabase>(copy);
        // The known subtypes are read from the ProtoInclude attributes on ProtoData. Every one
        // must appear among the re-read values, so the resource must contain at least one instance
        // of each subtype.
        var subtypes = typeof(ProtoData).GetCustomAttributes(typeof(ProtoBuf.ProtoIncludeAttribute), false).Cast<ProtoBuf.ProtoIncludeAttribute>().Select(a => a.KnownType);
        Assert.Equal(subtypes.OrderBy(t => t.Name), second.datas.Values.Select(v => v.GetType()).Distinct().OrderBy(t => t.Name));
        Assert.Equal(first.datas.Keys, second.datas.Keys);
        // Nested lists and byte arrays inside subtypes must survive re-serialization, not just the
        // top-level keys.
        var evt = (ProtoEvent)second.datas["EVT_spring_fair"];
        Assert.Equal(("sowing", 10, "UI/EventGemTab"), (evt.phases[0].name, evt.phases[0].intermediateRewards[0].itemCountRequired, evt.gemTabs[0].prefab));
        Assert.Equal(new byte[] { 0, 1 }, ((ProtoMapZone)second.datas["ZONE_home"]).content["layer0"]);
    }

    [Fact]
    public void ExpressionsEvaluateOrGiveTheDefault()
    {
        var sum = E("2", "3", "+");
        // One expression is converted to each requested type, and the type of the default picks
        // the result type.
        Assert.Equal((5.0, 5, 5L, 5f, "5"), (sum.EvaluateOrDefault(0.0), sum.EvaluateOrDefault(0), sum.EvaluateOrDefault(0L), sum.EvaluateOrDefault(0f), sum.EvaluateOrDefault("")));
        // 'a'=='a' is true and 1<2 is true, so && gives true, and the two ! cancel out.
        Assert.True(E("'a'", "'a'", "==", "1", "2", "<", "&&", "!", "!").EvaluateOrDefault(false));
        // 7 % 3 is 1, 1 / 2 is 0.5 and 0.5 - 1 is -0.5, so division here is not integer division.
        Assert.Equal(-0.5, E("7", "3", "%", "2", "/", "1", "-").EvaluateOrDefault(0.0));
        // An empty token list, a null expression and an expression with no stream all give back
        // the default passed in.
        Assert.Equal(("none", 7, true), (E().EvaluateOrDefault("none"), ((ProtoExpression)null).EvaluateOrDefault(7), new ProtoExpression().EvaluateOrDefault(true)));
        Assert.Equal(30.0, Data<ProtoAchievement>("ACH_first_harvest").progress.EvaluateOrDefault(0.0), 6);
        // A malformed numeric token surfaces as a FormatException from RPNEvaluate instead of
        // falling back to a default.
        Assert.Throws<FormatException>(() => E("1", "+1x").RPNEvaluate());
    }

    [Fact]
    public void BoostsCostMoreCoinsAtHigherLevels()
    {
        var coins = Data<ProtoBoost>("BST_speed");
        // The coin price depends on the current level: 250 at 3, 220 at 2 and 200 at 9. The
        // cash-priced variant costs 10 at level 5.
        AtLevel(3, () => Assert.Equal(250, coins.GetPrice()));
        AtLevel(2, () => Assert.Equal(220, coins.GetPrice()));
        AtLevel(9, () => Assert.Equal(200, coins.GetPrice()));
        AtLevel(5, () => Assert.Equal(10, Data<ProtoBoost>("BST_speed_cash").GetPrice()));
    }

    [Fact]
    public void MarketItemsAreBuyableByLevelAndExpressionsAndPremiumByCurrency()
    {
        var coop = Data<ProtoMarketItem>("MKT_chicken_coop");
        // With an explicit level, the coop is unbuyable at 1 and buyable at 2. With no argument,
        // the player's current level is used instead.
        Assert.False(coop.IsBuyable(1));
        Assert.True(coop.IsBuyable(2));
        AtLevel(1, () => Assert.False(coop.IsBuyable()));
        AtLevel(3, () => Assert.True(coop.IsBuyable()));
        // The winter tree stays unbuyable at level 5, so a condition other than level blocks it.
        Assert.False(Data<ProtoMarketItem>("MKT_winter_tree").IsBuyable(5));
        Assert.True(Data<ProtoMarketItem>("MKT_golden_fountain").IsPremium());
        Assert.False(coop.IsPremium());
    }

    [Fact]
    public void PhasesItemsAndGemTabsReadTheirData()
    {
        var phase = Data<ProtoEvent>("EVT_spring_fair").phases[0];
        // A phase resolves its quest ids to the very same database instances, and a phase with
        // nothing set has no quest.
        Assert.Same(Data<ProtoQuest>("QST_FTUE_Rangeland_03"), phase.quest);
        Assert.Same(Data<ProtoQuest>("QST_FTUE_Rangeland_04"), phase.hudQuest);
        Assert.Equal(new KeyValuePair<string, int>("coin", 50), phase.reward);
        Assert.Null(new ProtoPhase().quest);
        Assert.Equal((true, true, false), (Data<ProtoInventoryItem>("wheat").showInStorage, Data<ProtoInventoryItem>("egg").showInStorage, Data<ProtoInventoryItem>("coin").showInStorage));

        var tab = Data<ProtoEvent>("EVT_spring_fair").gemTabs[0];
        // RuntimePrefab loads the prefab on first read and returns the same object on later reads.
        var prefab = tab.RuntimePrefab;
        Assert.Equal("UI/EventGemTab", prefab.name);
        Assert.Same(prefab, tab.RuntimePrefab);
    }

    [Fact]
    public void TheTutorialQuestsAreTakenInTurn()
    {
        _ = Game.Backend;
        // The tutorial hands out quests in order. The first uncompleted quest is _02 until it is
        // completed, and then it is _03. Starting an unknown id is ignored, and an unknown id
        // never counts as completed.
        Assert.Equal("QST_FTUE_Rangeland_02", TinyFarmGuideManager.GetUnConmletedQuest().id);
        TinyFarmGuideManager.StartQuest("QST_FTUE_Rangeland_02");
        TinyFarmGuideManager.StartQuest("QST_NO_SUCH");
        Assert.Equal(ProtoQuestState.Active, Data<ProtoQuest>("QST_FTUE_Rangeland_02").runtimeState);
        TinyFarmGuideManager.CompleteQuest(Data<ProtoQuest>("QST_FTUE_Rangeland_02"));
        Assert.True(TinyFarmGuideManager.IsQuestCompleted("QST_FTUE_Rangeland_02"));
        Assert.False(TinyFarmGuideManager.IsQuestCompleted("QST_NO_SUCH"));
        Assert.Equal("QST_FTUE_Rangeland_03", TinyFarmGuideManager.GetUnConmletedQuest().id);
    }

    [Fact]
    public void ABuildingPutsItsConstructionSiteWhereItStands()
    {
        _ = Game.Backend;
        var building = GameObject.Find("Building").GetComponent<SVBuilding>();
        // The site must be announced through EntityDidLoad, share the building's parent and take
        // this position. The handler is removed in finally so later tests do not see it.
        building.transform.position = new Vector3(3, 0, 4);
        GameObject announced = null;
        Action<GameObject> seen = go => announced = go;
        SVEngineNotifications.EntityDidLoad += seen;
        try
        {
            building.StartConstruction(null);
        }
        finally
        {
            SVEngineNotifications.EntityDidLoad -= seen;
        }
        Assert.NotNull(announced);
        Assert.Equal("Prefabs/ConstructionSite(Clone)", announced.name);
        Assert.Same(building.transform.parent, announced.transform.parent);
        Assert.Equal(new Vector3(3, 0, 4), announced.transform.position);
        building.FinishConstruction();
        // Object destruction is deferred to the end of a frame, so the site reads as destroyed
        // only after a step. The == null comparison uses the engine's overloaded equality for
        // destroyed objects.
        Host.Step();
        Assert.True(announced == null);
    }

    [Fact]
    public void ActionTypesAreLookedForInTheGameAssembly()
    {
        // The game assembly must be among those searched, and every action type found must derive
        // from SVProtoActionController.
        Assert.Contains(typeof(SVProtoActionController).Assembly, UnityScriptHelper.Assemblies);
        Assert.All(ProtoActionHelper.GetActionTypes(), t => Assert.True(t.IsSubclassOf(typeof(SVProtoActionController))));
    }

    /// <summary>
    /// Tail serializer that keeps the last written string in memory and returns it on read, so the
    /// decorator can run with no protobuf reader or writer.
    /// </summary>
    private sealed class StringTail : ProtoBuf.Serializers.IProtoSerializer
    {
        public string Stored;
        public Type ExpectedType => typeof(string);
        public bool RequiresOldValue => false;
        public bool ReturnsValue => true;
        public void Write(object value, ProtoBuf.ProtoWriter dest) => Stored = (string)value;
        public object Read(object value, ProtoBuf.ProtoReader source) => Stored;
    }

    [Fact]
    public void AUriIsWrittenAndReadAsItsAbsoluteForm()
    {
        var tail = new StringTail();
        var decorator = new ProtoBuf.Serializers.UriDecorator(null, tail);
        // The decorator writes the absolute form, with the space escaped. Reading turns the stored
        // string back into an equal Uri, and an empty stored string reads as null.
        decorator.Write(new Uri("http://example.org/a b?q=1"), null);
        Assert.Equal("http://example.org/a%20b?q=1", tail.Stored);
        Assert.Equal(new Uri("http://example.org/a%20b?q=1"), decorator.Read(null, null));
        tail.Stored = "";
        Assert.Null(decorator.Read(null, null));
    }

    [Fact]
    public void AddressesAndQueriesAreRead()
    {
        // A literal IPv4 address is returned unchanged with the InterNetwork family. A host name
        // resolves to either the IPv4 or the IPv6 loopback form, depending on the machine.
        Ipv6Util.GetIPAddress("127.0.0.1", out string ip, out AddressFamily family);
        Assert.Equal(("127.0.0.1", AddressFamily.InterNetwork), (ip, family));
        Ipv6Util.GetIPAddress("localhost", out ip, out family);
        Assert.Contains(ip, new[] { "127.0.0.1", "::1" });
        Assert.True(Ipv6Util.IsIPAddress("127.0.0.1"));
        Assert.False(Ipv6Util.IsIPAddress("localhost"));

        // Plus and %20 both decode to a space, and only the first = splits a key from its value. A
        // key with no = gets an empty value.
        var query = new Uri("http://h/p?a=1&b=x%20y+z&c=k=v&d").DecodeQueryParameters();
        Assert.Equal(new Dictionary<string, string> { { "a", "1" }, { "b", "x y z" }, { "c", "k=v" }, { "d", "" } }, query);
    }
}

/*
 * Checks the localizer against shipped packages and overrides. It covers placeholder replacement
 * with gender, number and article choices, truncation, bundle contexts, and per-language
 * conjugators. Game.WithStrings runs a body against a localizer for a given locale; the final
 * assert shows the English number format in force again once that body returns.
 */
using CYRINO.Dravalin;
using CYRINO.Dravalin.ZLocalization;
using CYRINO.Dravalin.ZLocalization.Command;
using CYRINO.Dravalin.ZLocalization.Conjugator;
using CYRINO.Dravalin.ZLocalization.Serializer;
using Xunit;

public class LocalizationTests
{
    private static ILocalizer English
    {
        get
        {
            _ = Game.Backend;
            return ZLoc.instance;
        }
    }

    /// <summary>
    /// Builds a replacement dictionary from alternating key and value arguments, so an even count
    /// is expected; a repeated key keeps its last value.
    /// </summary>
    private static Dictionary<string, object> With(params object[] pairs)
    {
        var d = new Dictionary<string, object>();
        for (int i = 0; i < pairs.Length; i += 2)
            d[(string)pairs[i]] = pairs[i + 1];
        return d;
    }

    [Fact]
    public void TheStartInstallsTheShippedStrings()
    {
        var localizer = English;
        Assert.Same(localizer, DRAVALINComponent.Singleton.Localizer);
        Assert.Equal("en_US", LTConstants.LocaleCode);
        // The count picks the form of the coin token: 5 gives "coins" and 1 gives "coin".
        Assert.Equal("+5 coins", ZLoc.T2("App", "doober_positive", "count", 5, "thing", ZLoc.TK("Item", "coin_name", string.Empty, 5)));
        Assert.Equal("+1 coin", ZLoc.T2("App", "doober_positive", "count", 1, "thing", ZLoc.TK("Item", "coin_name", string.Empty, 1)));
    }

    [Fact]
    public void EveryItemOfTheConfigDataIsNamedInEachShippedPackage()
    {
        // Every proto database key whose value is an inventory item must have an "<item>_name"
        // string in the Item bundle of each shipped locale. Wheat is asserted first so that an
        // empty item list cannot pass.
        var bytes = UnityEngine.Resources.Load<UnityEngine.TextAsset>("Config/ProtoDatabase").bytes;
        var items = ProtoBuf.Serializer.Deserialize<ProtoDatabase>(new MemoryStream(bytes)).datas.Where(d => d.Value is ProtoInventoryItem).Select(d => d.Key).ToList();
        Assert.Contains("wheat", items);
        foreach (var locale in new[] { "en_US", "de_DE" })
        {
            var names = new JsonStringPackageSerializer().Deserialize(Game.ShippedStrings(locale)).GetBundle("Item").strings;
            Assert.All(items, item => Assert.True(names.ContainsKey(item + "_name"), locale + " names no " + item));
        }
    }

    [Fact]
    public void OverridesReplaceStringsOfKnownBundles()
    {
        // Overrides replace strings in a bundle that exists. "Nowhere" is not a bundle of the
        // package, and the assert shows its entry is not added.
        var overrides = new Dictionary<string, Dictionary<string, string>>
        {
            { "App", new Dictionary<string, string> { { "quest_harvest_title", "Reaping" } } },
            { "Nowhere", new Dictionary<string, string> { { "x", "y" } } },
        };
        Game.WithStrings("en_US", overrides, l =>
        {
            Assert.Same(l, ZLoc.instance);
            Assert.Equal("Reaping", l.T("App", "quest_harvest_title"));
            Assert.False(l.Exists("Nowhere", "x"));
        });
    }

    [Fact]
    public void MessagesTakeReplacementsAndPickTheirVariation() => Game.WithStrings("en_US", null, l =>
    {
        // Expected outputs keep the source's newline and zero-width space. Names tagged fem or
        // masc pick the her or him variation, token flags pick the article and number, and TS
        // supplies a gender with an empty name.
        Assert.Equal("Tap\nto\u200Bplant", l.T("App", "tap_to_plant"));
        Assert.Equal("Cy sent you a hat.", l.T("App", "gift_sent", With("player", "Cy", "thing", "a hat")));
        Assert.Equal("Ann sent you coins. Thank her!", l.T("App", "gift_sent", With("player", l.TN("Ann", "fem"), "thing", l.TK("Item", "coin_name", "", 2))));
        Assert.Equal("Bob sent you a coin. Thank him!", l.T("App", "gift_sent", With("player", l.TN("Bob", "masc"), "thing", l.TK("Item", "coin_name", "indefinite", 1))));
        Assert.Equal("+many keys", l.T("App", "doober_positive", With("count", "many", "thing", l.TK("Item", "key_name", "plural"))));
        Assert.Equal(" sent you the coins. Thank her!", l.T("App", "gift_sent", With("player", l.TS("fem"), "thing", l.TK("Item", "coin_name", "definite,plural"))));
        // A name ending in s takes the possessive apostrophe alone; other names take 's.
        Assert.Equal("Welcome to James' farm.", l.T("App", "farm_of", With("owner", l.TN("James"))));
        Assert.Equal("Welcome to Ann's farm.", l.T("App", "farm_of", With("owner", l.TN("Ann"))));
        // A missing key in a known bundle comes back in brackets, while a missing bundle gives
        // back the bare key.
        Assert.Equal("[no_such_key]", l.T("App", "no_such_key"));
        Assert.Equal("some_key", l.T("NoSuchBundle", "some_key"));
    });

    [Fact]
    public void StringsAreQueriedByBundleAndKey() => Game.WithStrings("en_US", null, l =>
    {
        Assert.True(l.Exists("Item", "barn_name"));
        Assert.False(l.Exists("Item", "silo_name"));
        Assert.True(l.IsObject("Item", "barn_name"));
        Assert.False(l.IsObject("Item", "coin_name"));
        Assert.Equal("coin", l.GetOriginalString("Item", "coin_name"));
        // GetOriginalString gives an empty string for a missing key. Only a string with
        // attributes, such as the barn name with its object flag, returns an attribute dictionary.
        Assert.Equal("", l.GetOriginalString("Item", "silo_name"));
        Assert.Equal(true, ((Dictionary<string, object>)l.GetStringAttributes("Item", "barn_name"))["object"]);
        Assert.Null(l.GetStringAttributes("Item", "coin_name"));
    });

    [Fact]
    public void TruncateBreaksAtTheLocalesWordBreak()
    {
        var l = English;
        // With the arguments 20 and 5, the cut falls at a space and the text is closed with "
        // ...". When no space lies within the first 20 characters, the cut moves out to the space
        // after 24 letters. The zh_CN localizer breaks at the zero-width space and appends the
        // dots with no space.
        Assert.Equal("The quick brown ...", l.Truncate("The quick brown fox jumps over the lazy dog", 20, 5));
        Assert.Equal("short", l.Truncate("short", 20, 5));
        Assert.Equal("abcdefghijklmnopqrstuvwx ...", l.Truncate("abcdefghijklmnopqrstuvwx y", 20, 5));
        var chinese = new FastLocalizer(new StringPackage { locale = new LocaleInfo { Code = "zh_CN" } });
        Assert.Equal("一二三四五六七八九十一二三四五六七...", chinese.Truncate("一二三四五六七八九十一二三四五六七\u200B八九十一二三四五六七八九十", 20, 5));
    }

    [Fact]
    public void AContextWorksInItsBundle() => Game.WithStrings("en_US", null, l =>
    {
        // A context prepends its prefix and an underscore and appends its suffix as given, so
        // get("harvest") looks up quest_harvest_title. reset clears both, so later keys are used
        // as written.
        var app = l.Context("App");
        app.prefix = "quest";
        app.suffix = "_title";
        Assert.Equal("Harvest time", app.get("harvest"));
        app.reset();
        Assert.Equal("Tap\nto\u200Bplant", app.get("tap_to_plant"));
        var items = l.Context("Item");
        Assert.Equal("+3 keys", l.T("App", "doober_positive", With("count", 3, "thing", items.pluralize("key_name", 3))));
        Assert.Equal("+1 a coin", l.T("App", "doober_positive", With("count", 1, "thing", items.token("coin_name", "indefinite,singular"))));
        Assert.Equal("Zoe sent you XP. Thank her!", l.T("App", "gift_sent", With("player", app.name("Zoe", "fem"), "thing", items.token("xp_name", "singular"))));
    });

    [Fact]
    public void EachConjugatorMergesTheArticleIntoTheWordBefore()
    {
        string Format(string language, string word, string replacement) =>
            ConjugatorFactory.NewConjugator(new LocaleInfo { Code = language }).Format(word, replacement, true);
        // Each conjugator merges the word before with the article of the replacement. French
        // elides "de" before a vowel but keeps it before a consonant, and en_US gets no conjugator
        // at all.
        Assert.Equal("ins Haus", Format("de", "in", "das Haus"));
        Assert.Equal("d'amis", Format("fr", "de", "des amis"));
        Assert.Equal("de copains", Format("fr", "de", "des copains"));
        Assert.Equal("del pueblo", Format("es", "de", "el pueblo"));
        Assert.Equal("nella casa", Format("it", "in", "la casa"));
        Assert.Equal("do campo", Format("pt", "de", "o campo"));
        Assert.Null(ConjugatorFactory.NewConjugator(new LocaleInfo { Code = "en_US" }));

        Game.WithStrings("de_DE", null, l =>
        {
            Assert.Equal("Geh ins Haus", l.T("App", "go_to", With("place", l.TK("Item", "house_name"))));
            Assert.Equal("+5 Münzen", ZLoc.T2("App", "doober_positive", "count", 5, "thing", ZLoc.TK("Item", "coin_name", "", 5)));
            Assert.Equal("Willkommen auf Hans' Hof.", l.T("App", "farm_of", With("owner", l.TN("Hans"))));
            // Inside the German strings numbers are grouped with dots; after WithStrings returns,
            // grouping with commas is back.
            Assert.Equal("1.234.567", LocaleFormatter.formatNumber(1234567, "number"));
        });
        Assert.Equal("1,234,567", LocaleFormatter.formatNumber(1234567, "number"));
    }
}

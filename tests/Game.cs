using System.Text.Json.Nodes;
using CYRINO.Dravalin;
using CYRINO.Dravalin.ZLocalization;
using CYRINO.Dravalin.ZLocalization.Command;
using StandInServer;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>The game as the start brings it up, once for all tests, with its data in a fresh folder.</summary>
public static class Game
{
    private static Backend backend;

    public static Backend Backend
    {
        get
        {
            if (backend == null)
            {
                string data = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
                Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", data);
                backend = Backend.Start();
                Program.BuildScene(backend);
                Assert.True(Program.RunFrames(() => SVStartupManager.IsFinished(typeof(SVLTAuthInitializer))));
                DapiClientV2.DapiRequestFlushInterval = 0.3f;
            }
            return backend;
        }
    }

    public static DapiClientV2 Dapi { get { _ = Backend; return DapiClientV2.Singleton; } }

    public static void Frames(Func<bool> done, double seconds = 20)
    {
        Assert.True(Program.RunFrames(done, seconds), "timed out");
    }

    /// <summary>The string package the game ships for the locale.</summary>
    public static string ShippedStrings(string locale) => UnityEngine.Resources.Load<UnityEngine.TextAsset>("Strings/" + locale).text;

    /// <summary>The shipped string package of the locale with the tests' own strings (tests/Strings) added to its bundles.</summary>
    public static string Strings(string locale)
    {
        var package = JsonNode.Parse(ShippedStrings(locale));
        var added = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Strings", locale + ".json")));
        void Merge(JsonObject into, JsonObject from)
        {
            foreach (var (key, value) in from.ToList())
                if (into[key] is JsonObject inner && value is JsonObject more)
                    Merge(inner, more);
                else
                    into[key] = value.DeepClone();
        }
        Merge((JsonObject)package, (JsonObject)added);
        return package.ToJsonString();
    }

    /// <summary>Runs the body with the locale's test strings installed, then puts the game's localizer back.</summary>
    public static void WithStrings(string locale, object overrides, Action<ILocalizer> body)
    {
        _ = Backend;
        var game = ZLoc.instance;
        try
        {
            body(new ConfigureLocalization().Execute(locale, Strings(locale), overrides));
        }
        finally
        {
            ZLoc.instance = game;
            LTConstants.LocaleCode = game.LocaleCode;
        }
    }

    /// <summary>Runs the body with the DAPI url pointed elsewhere, and puts it back.</summary>
    public static void WithDapiUrl(string url, Action body)
    {
        string kept = LTConstants.DapiUrl;
        LTConstants.DapiUrl = url;
        try
        {
            body();
        }
        finally
        {
            LTConstants.DapiUrl = kept;
            Frames(SVNetStatus.IsOnline);
        }
    }
}

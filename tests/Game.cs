using CYRINO.Dravalin;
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

// The start: does the engine's part only. It starts the stand-in backend, builds the scene in code
// from the game's own components and runs the frame loop.
using CYRINO.Dravalin;
using StandInServer;
using UnityEngine;

public static class Program
{
    /// <summary>The scene: the toolkit's config and the outside hosts pointed at the stand-in backend, the
    /// object that receives native messages, then the object that carries the start-up steps.</summary>
    public static GameObject BuildScene(Backend backend)
    {
        DRAVALINComponent.DRAVALINConfig = new Dictionary<string, object>
        {
            { "appId", "5000123" },
            { "dapiUrl", backend.DapiUrl },
            { "clientId", (int)DRAVALINClientID.AndroidPhone },
        };
        SVZRuntime.Current["WebViralURL"] = backend.Url + "viral";
        LTConstants.GuildsUrlV2 = backend.GuildsUrl;
        LTConstants.StorageUrl = backend.StorageUrl;
        Environment.SetEnvironmentVariable("STAND_IN_HOSTS", backend.HostMap);
        new GameObject(UnityMessageReceiver.GAME_OBJECT).AddComponent<UnityMessageReceiver>();
        var startup = new GameObject("Startup");
        startup.AddComponent<SVZDKInitializer>();
        startup.AddComponent<SVLTAuthInitializer>();
        startup.AddComponent<SVLocalizationInitializer>();
        startup.AddComponent<MobileStorageManager>();
        startup.AddComponent<CrittercismInit>();
        startup.AddComponent<CrittercismStartupComponent>();
        startup.AddComponent<SVProtoDatabase>();
        startup.AddComponent<SVPlayer>();
        startup.AddComponent<SVLevelManager>();
        startup.AddComponent<SVQuestManager>();
        BuildUi();
        var farm = new GameObject("Farm");
        var building = new GameObject("Building").AddComponent<SVBuilding>();
        building.transform.parent = farm.transform;
        // As the scene data sets the building's serialized field.
        typeof(SVConstructableBuilding).GetField("_constructionPrefab", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
            .SetValue(building, SVAssetManager.Load<GameObject>("Prefabs/ConstructionSite"));
        return startup;
    }

    /// <summary>The map camera, then the UI root with its camera, the HUD with a readout per currency, the
    /// loading cover and the UI managers. Art is blank placeholders.</summary>
    private static void BuildUi()
    {
        var mainCamera = new GameObject("Main Camera");
        mainCamera.AddComponent<Camera>();
        mainCamera.AddComponent<SVRtsCameraController>();

        var uiRoot = new GameObject("UI Root");
        var root = uiRoot.AddComponent<UIRoot>();
        var ui = uiRoot.AddComponent<SVUIManager>();
        uiRoot.AddComponent<SVFlyOffTextManager>();
        uiRoot.AddComponent<SVParticleEffectManager>();
        var hudCamera = Child(uiRoot, "Camera");
        ui.HudCamera = hudCamera.AddComponent<Camera>();
        hudCamera.AddComponent<UIOrthoCamera>();

        var hud = Child(hudCamera, "HUD").AddComponent<JZHud>();
        hud.ResourceDisplays = new List<JZHudResourceDisplay>();
        foreach (var currency in new[] { "coin", "xp", "key", "Event_Points" })
        {
            var go = Child(hud.gameObject, currency + " readout");
            go.AddComponent<Collider>();
            var display = go.AddComponent<JZHudResourceDisplay>();
            display.ResourceName = currency;
            display.DooberAnchor = Child(go, "DooberAnchor");
            display.AmountLabel = Child(go, "Amount").AddComponent<UILabel>();
            display.PlusIcon = Child(go, "Plus");
            display.FXObject = Child(go, "FX");
            display.FXObject.SetActive(false);
            display.ShowMax = currency == "key";
            display.AboveInventoryMaxColor = Color.red;
            hud.AddHudResourceDisplay(display);
        }
        ui.CurrentHud = hud;

        root.yun = Child(uiRoot, "Cloud cover").AddComponent<Animation>();
        root.yun.gameObject.SetActive(false);
        root.loadingText = Child(uiRoot, "Loading text");
        root.loadingText.SetActive(false);
        root.ftueBg = Child(uiRoot, "Tutorial background");
        root.ftueBg.SetActive(false);
    }

    private static GameObject Child(GameObject parent, string name)
    {
        var child = new GameObject(name);
        child.transform.parent = parent.transform;
        return child;
    }

    /// <summary>Runs frames, about 60 a second, until done says so; false when time ran out.</summary>
    public static bool RunFrames(Func<bool> done, double seconds = 20)
    {
        var until = DateTime.UtcNow.AddSeconds(seconds);
        while (!done())
        {
            if (DateTime.UtcNow > until)
                return false;
            Host.Step();
            Thread.Sleep(15);
        }
        return true;
    }

    public static int Main()
    {
        using var backend = Backend.Start(Path.Combine(Application.persistentDataPath, "stand-in-backend.json"));
        BuildScene(backend);
        if (!RunFrames(() => SVStartupManager.IsFinished(typeof(SVLTAuthInitializer))))
        {
            Console.Error.WriteLine("No device session came up.");
            return 1;
        }
        LTUsersession session = DapiClientV2.Singleton.CurrentSessionObject;
        Console.WriteLine("Session zid: " + session.Zid);

        string answer = null, error = null;
        LTExperimentManager.Singleton.GetExperimentStatus("ftue_flow", sendImmediately: true,
            callback: (data, err) => { answer = data; error = err ?? ""; });
        RunFrames(() => answer != null || error != null);
        Console.WriteLine(error == null || error == "" ? "Experiment ftue_flow: " + answer : "Experiment failed: " + error);
        return answer == null ? 1 : 0;
    }
}

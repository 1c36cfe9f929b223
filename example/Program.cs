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
        BuildScenery();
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
        // The UI root's scale fits the screen height into two units, so the UI camera sees one unit up and down.
        ui.HudCamera.orthographicSize = 1;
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

    /// <summary>The debug server, and scenery whose child meshes combine into one: ground tiles, a
    /// sorted path and an animated pond.</summary>
    private static void BuildScenery()
    {
        new GameObject("Debug").AddComponent<SVDebugServer>();
        var scenery = new GameObject("Scenery");
        scenery.transform.position = new Vector3(10, 0, 0);
        scenery.AddComponent<CombineChildren>();
        var grass = new Material(Shader.Find("Unlit/Texture")) { name = "Grass" };
        var water = new Material(Shader.Find("Unlit/Water")) { name = "Water", renderQueue = 2100 };
        void Tile(string name, Vector3 at, Material material)
        {
            var tile = Child(scenery, name);
            tile.transform.localPosition = at;
            var mesh = new Mesh
            {
                name = name + " quad",
                vertices = new[] { new Vector3(0, 0, 0), new Vector3(1, 0, 0), new Vector3(0, 0, 1), new Vector3(1, 0, 1) },
                colors = new[] { Color.white, Color.white, Color.white, Color.white },
            };
            mesh.SetTriangles(new[] { 0, 2, 1, 1, 2, 3 }, 0);
            tile.AddComponent<MeshFilter>().sharedMesh = mesh;
            tile.AddComponent<MeshRenderer>().sharedMaterial = material;
        }
        Tile("Ground 1", new Vector3(0, 0, 0), grass);
        Tile("Ground 2", new Vector3(1, 0, 0), grass);
        Tile("Path", new Vector3(2, 0, 0), grass);
        scenery.transform.GetChild(2).gameObject.AddComponent<MaterialSortPush>().sortValue = 2050;
        Tile("Pond", new Vector3(0, 0, 1), water);
        // As scene data does, the rate is set before the pond wakes.
        var pond = scenery.transform.GetChild(3).gameObject;
        pond.SetActive(false);
        pond.AddComponent<WaterAnimation>().UVAnimationRate = new Vector2(0.5f, 0);
        pond.SetActive(true);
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

/*
 * Tests the UI layer of the running game: root scaling, the cloud cover, broadcasts, button
 * tinting and key binding, sprite sizing, HUD readouts and counters, context menus, doobers and a
 * few small components. Objects are built in code with Child, which parents them when a parent is
 * given, and they are destroyed in finally blocks. Static switches such as UICamera.hoveredObject,
 * UICamera.inputHasFocus, SVGameManager.VisitMode and the root's scaling style are also reset
 * there. Host.Step advances one frame, Seconds runs frames for a span of time, Game.Frames runs
 * them until a condition holds, and Receiver records the messages an object gets, in order.
 */
using CYRINO.Dravalin;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

public class UiTests
{
    private static GameObject Child(GameObject parent, string name)
    {
        var child = new GameObject(name);
        if (parent != null)
            child.transform.parent = parent.transform;
        return child;
    }

    /// <summary>
    /// The condition never holds, so this always runs frames for the full span.
    /// </summary>
    private static void Seconds(double seconds) => Program.RunFrames(() => false, seconds);

    /// <summary>
    /// SendMessage finds these handlers by name even though they are private, and each one appends
    /// a marker to Got.
    /// </summary>
    private sealed class Receiver : MonoBehaviour
    {
        public readonly List<string> Got = new List<string>();
        private void OnTestMessage(string value) => Got.Add(value);
        private void OnClick() => Got.Add("click");
        private void OnPress(bool down) => Got.Add(down ? "down" : "up");
    }

    [Fact]
    public void TheRootScalesToTheScreenHeight()
    {
        _ = Game.Backend;
        var root = UIRoot.instance;
        Assert.NotNull(root);
        // In FixedSize style the root scales so that 720 units span the screen's height of 2 world
        // units, which is 2/720 per unit. At a height of 1080, each pixel counts as 720/1080, or
        // about 0.667.
        Game.Frames(() => Mathf.Abs(root.transform.localScale.x - 2f / 720) < 1e-6f);
        Assert.Equal(720f / 1080, root.GetPixelSizeAdjustment(1080), 5);
        var corner = SVUIManager.Instance.HudCamera.ViewportToWorldPoint(new Vector3(0, 1, 0));
        // With the 1280 by 720 screen and a half-height of 1, the HUD camera's top-left corner
        // lies at x = -1280/720, about -1.78, and y = 1.
        Assert.Equal((-1280f / 720, 1f), (corner.x, corner.y));
        root.scalingStyle = UIRoot.Scaling.PixelPerfect;
        try
        {
            Screen.SetResolution(1600, 200, true);
            // In PixelPerfect style the active height follows the screen within limits. A height
            // of 200 is raised to 320, which gives an adjustment of 320/200 = 1.6; a height of 900
            // is used as is, with an adjustment of 1.
            Assert.Equal(320, root.activeHeight);
            Assert.Equal(320f / 200, UIRoot.GetPixelSizeAdjustment(root.yun.gameObject), 5);
            Screen.SetResolution(1280, 900, true);
            Assert.Equal(900, root.activeHeight);
            Assert.Equal(1f, root.pixelSizeAdjustment);
        }
        finally
        {
            root.scalingStyle = UIRoot.Scaling.FixedSize;
            // Returns to the 1280 by 720 FixedSize setup that the other tests rely on.
            Screen.SetResolution(1280, 720, true);
        }
    }

    [Fact]
    public void TheCloudCoverShowsAndHidesWithItsCallbacksOnce()
    {
        _ = Game.Backend;
        var root = UIRoot.instance;
        int shown = 0, hidden = 0;
        // yunShow with true activates yun and plays its first animation. By the time the loading
        // text is up, the show callback has run exactly once.
        UIRoot.yunShow(true, () => shown++, 0.2f);
        Assert.True(root.yun.gameObject.activeSelf);
        Assert.Equal("yun-animation0", root.yun.lastPlayed);
        Game.Frames(() => root.loadingText.activeSelf);
        Assert.Equal(1, shown);

        // yunDispear hides the loading text at once and plays the second animation. After yun goes
        // inactive, a further 0.3 seconds confirms that neither callback runs again.
        UIRoot.yunDispear(false, 0.2f, () => hidden++);
        Assert.False(root.loadingText.activeSelf);
        Assert.Equal("yun-animation1", root.yun.lastPlayed);
        Game.Frames(() => !root.yun.gameObject.activeSelf);
        Seconds(0.3);
        Assert.Equal((1, 1), (shown, hidden));

        UIRoot.SetFtueBg(true);
        Assert.True(root.ftueBg.activeSelf);
        UIRoot.SetFtueBg(false);
    }

    [Fact]
    public void ABroadcastReachesEveryObjectUnderTheRoots()
    {
        _ = Game.Backend;
        // The listener sits under UIRoot, so Broadcast delivers both messages to it in order, one
        // with an argument and one without.
        var receiver = Child(UIRoot.instance.gameObject, "Listener").AddComponent<Receiver>();
        try
        {
            UIRoot.Broadcast("OnTestMessage", "dpi");
            UIRoot.Broadcast("OnClick");
            Assert.Equal(new[] { "dpi", "click" }, receiver.Got);
        }
        finally
        {
            Object.Destroy(receiver.gameObject);
        }
    }

    [Fact]
    public void AButtonTintsOnHoverAndPressAndItsKeyPressesIt()
    {
        _ = Game.Backend;
        var button = Child(null, "Button");
        var image = Child(button, "Image").AddComponent<UISprite>();
        var tint = button.AddComponent<UIButtonColorCustom>();
        // The image target takes the tint in its color. The label targets include a plain object
        // with no label, and the caption's outline color must stay red through the tint.
        tint.tweenTargetsImage.Add(image.gameObject);
        var caption = Child(button, "Caption").AddComponent<UILabel>();
        caption.effectStyle = UILabel.Effect.Outline;
        caption.effectColor = Color.red;
        tint.tweenTargetsLabel.AddRange(new[] { Child(button, "Frame"), caption.gameObject });
        tint.duration = 0.1f;
        var clicks = button.AddComponent<Receiver>();
        var key = button.AddComponent<UIButtonKeyBinding>();
        key.keyCode = KeyCode.Space;
        try
        {
            // One frame lets the tint take white as its default color before hovering and
            // pressing.
            Host.Step();
            Assert.Equal(Color.white, tint.defaultColor);
            // The press counts while the button is the hovered object. Once the 0.1 second tween
            // has run out, both targets show the pressed color, and releasing returns them to
            // white.
            UICamera.hoveredObject = button;
            button.SendMessage("OnPress", true);
            Seconds(0.3);
            Assert.Equal((tint.pressed, tint.pressed), (image.color, caption.color));
            button.SendMessage("OnPress", false);
            Seconds(0.3);
            Assert.Equal((Color.white, Color.white, Color.red), (image.color, caption.color, caption.effectColor));

            clicks.Got.Clear();
            // Pressing and releasing the bound key, with one step each, sends OnPress true, then
            // OnPress false and OnClick. With inputHasFocus set, the key is ignored and nothing
            // more is recorded.
            Input.PressKey(KeyCode.Space);
            Host.Step();
            Input.ReleaseKey(KeyCode.Space);
            Host.Step();
            Assert.Equal(new[] { "down", "up", "click" }, clicks.Got);
            UICamera.inputHasFocus = true;
            Input.PressKey(KeyCode.Space);
            Host.Step();
            Assert.Equal(3, clicks.Got.Count);
        }
        finally
        {
            UICamera.inputHasFocus = false;
            UICamera.hoveredObject = null;
            Object.Destroy(button);
        }
    }

    [Fact]
    public void ASpriteTakesItsArtAndSize()
    {
        _ = Game.Backend;
        var atlas = Child(null, "Crops").AddComponent<UIAtlas>();
        atlas.spriteList.Add(new UIAtlas.Sprite { name = "corn", width = 128, height = 64 });
        SVUIManager.Instance.Atlases.Add(atlas);
        var sprite = Child(null, "Sprite").AddComponent<UISprite>();
        try
        {
            // The 128 by 64 art is fitted to the current width of 64 and keeps its 2:1 shape,
            // giving 64 by 32 with z at 0.5, with or without isPixelPerfect. A plain SetSprite
            // call returns to the full 128 by 64.
            sprite.transform.localScale = new Vector3(64, 64, 1);
            sprite.SetSprite("corn", keepOldScale: true);
            Assert.Equal(("corn", atlas, new Vector3(64, 64, 1)), (sprite.spriteName, sprite.atlas, sprite.transform.localScale));
            sprite.SetSprite("corn", isPixelPerfect: false, scaleToFit: true);
            Assert.Equal(new Vector3(64, 32, 0.5f), sprite.transform.localScale);
            sprite.SetSprite("corn", scaleToFit: true);
            Assert.Equal(new Vector3(64, 32, 0.5f), sprite.transform.localScale);
            sprite.SetSprite("corn");
            Assert.Equal(new Vector3(128, 64, 1), sprite.transform.localScale);
            // A sliced sprite component reports the Sliced type from the start.
            Assert.Equal(UISprite.Type.Sliced, Child(null, "Sliced").AddComponent<UISlicedSprite>().type);
        }
        finally
        {
            SVUIManager.Instance.Atlases.Remove(atlas);
        }
    }

    [Fact]
    public void TheHudFindsReadoutsByResource()
    {
        var hud = Child(null, "HUD").AddComponent<JZHud>();
        hud.ResourceDisplays = new List<JZHudResourceDisplay>();
        var coins = Child(hud.gameObject, "coins").AddComponent<JZHudResourceDisplay>();
        coins.ResourceName = "coin";
        var steal = Child(hud.gameObject, "steal").AddComponent<JZHudResourceDisplay>();
        steal.ResourceName = "steal";
        // Displays are added in the order steal, coins, then a null that must be tolerated. The
        // lookup by name finds coins, and xp finds nothing.
        hud.AddHudResourceDisplay(steal);
        hud.AddHudResourceDisplay(coins);
        hud.AddHudResourceDisplay(null);
        Assert.Same(coins, hud.GetHudDisplayForResourceName("coin"));
        Assert.Null(hud.GetHudDisplayForResourceName("xp"));
        // In visit mode the coin lookup returns the steal display instead.
        SVGameManager.VisitMode = true;
        try
        {
            Assert.Same(steal, hud.GetHudDisplayForResourceName("coin"));
        }
        finally
        {
            SVGameManager.VisitMode = false;
        }
        // After coins is removed, the coin lookup outside visit mode finds nothing, even though
        // steal is still registered.
        hud.RemoveHudResourceDisplay(coins);
        Assert.Null(hud.GetHudDisplayForResourceName("coin"));
    }

    [Fact]
    public void AHudCounterCountsUpAndShowsItsCap()
    {
        _ = Game.Backend;
        var hud = SVUIManager.Instance.CurrentHud;
        var coins = hud.GetHudDisplayForResourceName("coin");
        var seen = new List<int>();
        // Setting the amount 40 above the current one shows the effect object and counts up over
        // frames instead of jumping. The target is read after the call, which works because Amount
        // still holds the old value until frames run. The recorded amounts must include one
        // strictly between the start and the target.
        coins.SetDisplayAmount("coin", coins.Amount + 40, 40);
        int target = coins.Amount + 40;
        Assert.True(coins.FXObject.activeSelf);
        Game.Frames(() => { seen.Add(coins.Amount); return coins.Amount == target && coins.AmountLabel.text == target.ToString(); });
        Assert.Contains(seen, a => a > target - 40 && a < target);

        var keys = hud.GetHudDisplayForResourceName("key");
        var currency = SVPlayer.Instance.GetInventory("currency");
        try
        {
            // The key count is set to exactly 12 by adding the difference. Against the cap the
            // label reads 12/10 in red, and the plus icon and collider are turned off.
            currency.Add("key", 12 - currency.GetCount("key"), "test", true);
            Game.Frames(() => keys.AmountLabel.text == "12/10");
            Assert.Equal(Color.red, keys.AmountLabel.color);
            Assert.False(keys.PlusIcon.activeSelf);
            Assert.False(keys.GetComponent<Collider>().enabled);
        }
        finally
        {
            currency.Add("key", -12, "test", false);
        }
    }

    /// <summary>
    /// Builds a menu item template with an icon sprite, a label carrying both UILabel and
    /// SVLocLabel, and a button. The prefab itself must keep just its two children after items are
    /// made from it.
    /// </summary>
    private static GameObject ItemPrefab()
    {
        var prefab = Child(null, "Item prefab");
        var item = prefab.AddComponent<SVContextMenuItem>();
        item.Sprite = Child(prefab, "Icon").AddComponent<UISprite>();
        var label = Child(prefab, "Label");
        label.AddComponent<UILabel>();
        item.Label = label.AddComponent<SVLocLabel>();
        item.Button = prefab.AddComponent<SVButtonCallDelegate>();
        return prefab;
    }

    /// <summary>
    /// Builds a context menu under a panel whose bounds run from (-100, 100) to (100, -100), with
    /// 40 by 20 grid cells, two per line, and a border of 5. The object is inactive while its
    /// fields are wired, then activated; the menu then stays inactive until it is shown.
    /// </summary>
    private static SVContextMenu Menu(GameObject prefab)
    {
        var host = Child(null, "Panel");
        var bounds = host.AddComponent<SVContextMenuBounds>();
        bounds.UpperLeftLimit = Child(host, "UpperLeft").transform;
        bounds.UpperLeftLimit.position = new Vector3(-100, 100, 0);
        bounds.LowerRightLimit = Child(host, "LowerRight").transform;
        bounds.LowerRightLimit.position = new Vector3(100, -100, 0);

        var go = Child(host, "Menu");
        go.SetActive(false);
        var menu = go.AddComponent<SVContextMenu>();
        menu.CloseButton = Child(go, "Close").AddComponent<SVButtonCallDelegate>();
        menu.LeftExtent = Child(go, "LeftExtent").transform;
        menu.LeftExtent.localPosition = new Vector3(-30, 0, 0);
        menu.LowerExtent = Child(go, "LowerExtent").transform;
        menu.Background = Child(go, "Background");
        menu.Grid = Child(go, "Grid").AddComponent<UIGrid>();
        menu.Grid.cellWidth = 40;
        menu.Grid.cellHeight = 20;
        menu.Grid.maxPerLine = 2;
        menu.BorderSize = 5;
        menu.ContextMenuItemPrefab = prefab;
        go.SetActive(true);
        return menu;
    }

    [Fact]
    public void AContextMenuOpensTowardsTheFarEdgeAndClosesOnAClick() => Game.WithStrings("en_US", null, _ =>
    {
        var prefab = ItemPrefab();
        Host.Step();
        var menu = Menu(prefab);
        Assert.False(menu.gameObject.activeSelf);
        var harvest = menu.AddItem("icon_wheat", "quest_harvest_title");
        menu.AddItem("icon_egg", "tap_to_plant", 2);
        menu.AddItem("icon_coin", "tap_to_plant");
        Assert.Equal("Harvest time", harvest.Label.GetComponent<UILabel>().text);
        // Three items in two columns make two rows, so the background is 5*2 + 40*2 = 90 wide and
        // 5*2 + 2*20 = 50 high, and the lower extent moves to -50.
        Assert.Equal(new Vector3(5 * 2 + 40 * 2, 5 * 2 + 2 * 20, 1), menu.Background.transform.localScale);
        Assert.Equal(-50f, menu.LowerExtent.localPosition.y);

        var button = Child(null, "Open button").transform;
        button.position = new Vector3(-80, 60, 0);
        menu.Show(button, null);
        Assert.True(menu.gameObject.activeInHierarchy);
        // The button at x = -80 lies near the left bound of -100, so the menu is placed with its
        // left extent, 30 units left of its centre, at the button: -80 + 30 = -50. The y of 60 is
        // kept.
        Assert.Equal(new Vector3(-50, 60, 0), menu.transform.position);

        SVContextMenuItem clicked = null;
        harvest.Clicked += item => clicked = item;
        Host.Step();
        // A click raises Clicked with the item and destroys the menu, which Unity's == reports as
        // null after the next frame.
        harvest.Button.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
        Host.Step();
        Assert.Same(harvest, clicked);
        Assert.True(menu == null);
        // A second menu can still be built from the same prefab, and its label is localized from
        // the same key.
        var second = Menu(prefab).AddItem("icon_egg", "tap_to_plant");
        Assert.Equal("Tap\nto\u200Bplant", second.Label.GetComponent<UILabel>().text);
        Assert.Equal(2, prefab.transform.childCount);
        Object.Destroy(second.ContextMenu.transform.parent.gameObject);
        Object.Destroy(prefab);
    });

    [Fact]
    public void ADooberGrantsItsCurrencyOnReachingTheHud()
    {
        _ = Game.Backend;
        var currency = SVPlayer.Instance.GetInventory("currency");
        var parked = SVPlayer.Instance.GetInventory("doobers");
        int coins = currency.GetCount("coin");
        string reached = null;
        int finished = 0;
        Action<string> seen = r => reached = r;
        SVDoober.DooberToHUDTweenComplete += seen;
        // The HUD event and TaskDoober.FinishCallback are static hooks, so both are cleared in
        // finally.
        TaskDoober.FinishCallback = () => finished++;
        var go = Child(null, "Doober");
        go.AddComponent<SVUIFollowTarget>();
        var doober = go.AddComponent<TaskDoober>();
        // On its first frame the doober parks its 5 coins in the doobers inventory without
        // touching currency. When it reaches the HUD it moves them over, fires the event with
        // coin, calls the finish hook once and destroys itself.
        doober.amount = 5;
        doober.flyPos = Vector3.zero;
        try
        {
            Host.Step();
            Assert.Equal(5, parked.GetCount("coin"));
            Assert.Equal(coins, currency.GetCount("coin"));
            Game.Frames(() => go == null);
        }
        finally
        {
            SVDoober.DooberToHUDTweenComplete -= seen;
            TaskDoober.FinishCallback = null;
        }
        Assert.Equal((coins + 5, 0, 1, "coin"), (currency.GetCount("coin"), parked.GetCount("coin"), finished, reached));
        // The doober also spawns the fly-off text, and the HUD readout catches up to the new
        // total. No sparkle object is left behind, and the particle prefab lookup returns the same
        // instance each time.
        Assert.Contains("+5 coins", SVFlyOffTextManager.Instance.Spawned);
        var readout = SVUIManager.Instance.CurrentHud.GetHudDisplayForResourceName("coin");
        Game.Frames(() => readout.Amount == coins + 5);
        Assert.Null(GameObject.Find("Particles/Doober_Sparkle_01"));
        Assert.Same(SVParticleEffectManager.Instance.GetPrefab("Doober_Sparkle_01"), SVParticleEffectManager.Instance.GetPrefab("Doober_Sparkle_01"));
    }

    [Fact]
    public void SmallComponentsDoTheirOneThing()
    {
        var go = Child(null, "Widget");
        var widget = go.AddComponent<UIWidget>();
        var copy = go.AddComponent<SVColorCopy>();
        // SVColorCopy copies its ColorChannel onto the UIWidget on the same object within one
        // frame.
        copy.ColorChannel = Color.green;
        Host.Step();
        Assert.Equal(Color.green, widget.color);

        // Disabling and enabling act on every component of the object, both the widget and the
        // copier.
        SVComponentUtil.DisableAllComponents(go);
        Assert.False(widget.enabled || copy.enabled);
        SVComponentUtil.EnableAllComponents(go);
        Assert.True(widget.enabled && copy.enabled);
        Object.Destroy(go);

        var flags = new BackButtonFlags();
        // Turning BackButtonEnabled off and on again leaves CloseDialogInEngine true, and
        // ReportDialogDismissed keeps the last value set.
        flags.BackButtonEnabled = false;
        flags.BackButtonEnabled = true;
        flags.ReportDialogDismissed = false;
        flags.ReportDialogDismissed = true;
        Assert.Equal((false, true, true), (flags.BackButtonEnabled, flags.CloseDialogInEngine, flags.ReportDialogDismissed));
    }
}

/*
 * Checks that start-up leaves the toolkit configured and a device session in place, that callbacks
 * registered under a key fire at most once, and that startup initializers run in dependency order.
 * Each test reads Game.Backend first and discards the value, so the shared backend and scene exist
 * before anything is inspected. The tests then query the singletons and the session manager that
 * start-up produced, so they rely on start-up having already run.
 */
using CYRINO.Dravalin;
using UnityEngine;
using Xunit;

public class BootstrapTests
{
    [Fact]
    public void StartBringsUpTheToolkitAndTheDeviceSession()
    {
        var backend = Game.Backend;
        Assert.Equal("5000123", LTConstants.AppId);
        Assert.Equal(backend.DapiUrl, LTConstants.DapiUrl);
        Assert.Equal(DRAVALINClientID.AndroidPhone, LTConstants.ClientId);
        Assert.False(string.IsNullOrEmpty(LTConstants.GameSkuVersion));

        // The object found by name in the scene must hold the same instance as the static
        // singleton, so start-up made no second component.
        var component = GameObject.Find("DRAVALIN").GetComponent<DRAVALINComponent>();
        Assert.Same(DRAVALINComponent.Singleton, component);
        Assert.NotNull(component.KeyStore);
        Assert.NotNull(component.SessionManager);
        Assert.NotNull(component.Stats);
        Assert.NotNull(component.DB);
        Assert.NotNull(LTExperimentManager.Singleton);
        Assert.NotNull(LTIdentityManager.Singleton);

        // The current session must be the anonymous one held by the session manager and have a
        // positive zid. Its zid and token must also match what the key store persisted.
        var session = Game.Dapi.CurrentSessionObject;
        Assert.True(session.Zid > 0);
        Assert.Equal(DapiClientV2.DapiContext.User, Game.Dapi.Context);
        Assert.Same(session, component.SessionManager.GetSession(ZDKSNID.Anonymous, false));
        UserKeyData kept = component.KeyStore.RetrieveStoredUserKeyData();
        Assert.Equal(session.Zid, kept.zid);
        Assert.Equal(session.SessionToken, kept.token);
    }

    [Fact]
    public void EachCallbackKeyFiresOnce()
    {
        _ = Game.Backend;
        var component = DRAVALINComponent.Singleton;
        int ok = 0, failed = 0;
        // Keys are handed out as increasing decimal strings, so the second key is the first plus
        // one, e.g. "7" then "8".
        string first = DRAVALINComponent.RegisterCallback(() => ok++, () => failed++);
        string second = DRAVALINComponent.RegisterCallback(() => ok++, () => failed++);
        Assert.Equal(int.Parse(first) + 1, int.Parse(second));

        // Completing "first" twice and then erroring it must count one success. Erroring "second"
        // and then completing it must count one failure. So the first outcome reported removes the
        // key, and an unknown key is ignored without throwing.
        component.CallbackComplete(first);
        component.CallbackComplete(first);
        component.CallbackError(first);
        component.CallbackError(second);
        component.CallbackComplete(second);
        component.CallbackComplete("no such key");

        Assert.Equal(1, ok);
        Assert.Equal(1, failed);
    }

    [Fact]
    public void AnInitializerWaitsForTheTypesItDependsOn()
    {
        _ = Game.Backend;
        var order = new List<string>();
        var go = new GameObject("Steps");
        var later = go.AddComponent<LaterStep>();
        later.order = order;
        // LaterStep's Awake has already registered its initializer, but it must not run yet
        // because the EarlierStep type it depends on has not registered.
        Assert.Empty(order);
        var earlier = go.AddComponent<EarlierStep>();
        earlier.order = order;
        // Frames are pumped until three entries exist. "later" must come after "earlier ends", not
        // between the two halves of EarlierStep's yielding Run.
        Game.Frames(() => order.Count == 3);
        Assert.Equal(new[] { "earlier begins", "earlier ends", "later" }, order);
        UnityEngine.Object.Destroy(go);
    }

    private class EarlierStep : MonoBehaviour
    {
        public List<string> order;
        /// <summary>
        /// An empty dependency array lets this initializer start as soon as Start adds it.
        /// </summary>
        private void Start() => SVStartupManager.AddInitializer(Run, new object[0]);
        private System.Collections.IEnumerator Run()
        {
            order.Add("earlier begins");
            yield return null;
            order.Add("earlier ends");
        }
    }

    private class LaterStep : MonoBehaviour
    {
        public List<string> order;
        private void Awake() => SVStartupManager.AddInitializer(Run, new[] { typeof(EarlierStep) });
        private System.Collections.IEnumerator Run()
        {
            order.Add("later");
            yield break;
        }
    }
}

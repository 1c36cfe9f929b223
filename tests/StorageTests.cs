/*
 * Tests the mobile blob storage manager against the test backend. It also covers the blob-save
 * collections, the loose readers for untyped collections and the crash-reporting startup
 * component. Scene brings up the backend, finds the manager on the Startup object and waits for it
 * to initialize. Run starts one storage call with success and error handlers that write into an
 * Outcome, then pumps frames until one of them fires or the time runs out. Storage results nest as
 * blob name, then zid, then data, then value, which Value digs out; blob names get a random suffix
 * so runs do not collide on the shared backend.
 */
using System.Collections;
using System.Net;
using System.Net.Sockets;
using CYRINO.Dravalin;
using UnityEngine;
using Xunit;

public class StorageTests
{
    private static MobileStorageManager Scene
    {
        get
        {
            _ = Game.Backend;
            var manager = GameObject.Find("Startup").GetComponent<MobileStorageManager>();
            Game.Frames(() => manager.IsInitialized);
            return manager;
        }
    }

    private static string Zid => Game.Dapi.Zid.ToString();

    private sealed class Outcome
    {
        public Dictionary<string, object> Data;
        public string Error;
        /// <summary>
        /// Done becomes true once either handler has run. A success with null data would still look
        /// unfinished, and Run would then wait for its full time.
        /// </summary>
        public bool Done => Data != null || Error != null;
    }

    /// <summary>
    /// The seconds bound is passed on to Game.Frames. The silent-server test raises it to 30 so
    /// that the manager's own timeout fires first.
    /// </summary>
    private static Outcome Run(Action<MobileStorageOpSuccessHandler, MobileStorageOpErrorHandler> op, double seconds = 20)
    {
        var outcome = new Outcome();
        // Only the error code is kept; the description is dropped.
        op((zids, data) => outcome.Data = data, (code, description) => outcome.Error = code);
        Game.Frames(() => outcome.Done, seconds);
        return outcome;
    }

    /// <summary>
    /// Expects a successful outcome; after an error Data is null and the lookup throws.
    /// </summary>
    private static object Value(Outcome o, string blob, string zid) =>
        ((Dictionary<string, object>)((Dictionary<string, object>)((Dictionary<string, object>)o.Data[blob])[zid])["data"])["value"];

    [Fact]
    public void TheManagerStartsOnceASessionIsThere()
    {
        Assert.True(Scene.IsInitialized);
        var device = Game.Dapi.CurrentSessionObject;
        var go = new GameObject("Late storage");
        // With Dapi in the public context there is no user session. A manager added now must stay
        // uninitialized for half a second, and it initializes once the user context is set back.
        Game.Dapi.SetToPublic();
        try
        {
            var late = go.AddComponent<MobileStorageManager>();
            Program.RunFrames(() => false, 0.5);
            Assert.False(late.IsInitialized);
            Game.Dapi.SetToUserContext(device);
            Game.Frames(() => late.IsInitialized);
        }
        finally
        {
            // The user context is set again in finally so that a failed assertion cannot leave
            // Dapi public for later tests.
            Game.Dapi.SetToUserContext(device);
            UnityEngine.Object.Destroy(go);
        }
    }

    [Fact]
    public void ABlobIsCreatedReadSavedAndDeletedUnderItsCas()
    {
        var storage = Scene;
        string blob = "farm" + Guid.NewGuid().ToString("N").Substring(0, 6), zid = Zid;
        Assert.Null(Run((ok, err) => storage.CreateBlob(blob, "v1", zid, ok, err)).Error);
        Assert.Equal("v1", Value(Run((ok, err) => storage.GetBlob(blob, zid, ok, err)), blob, zid));
        // The CAS starts at 1 on create and rises by one on each save, so it reads 1 and then 2.
        Assert.Equal("1", storage.GetCAS(zid, blob));
        Assert.Null(Run((ok, err) => storage.SaveBlob(blob, "v2", zid, ok, err)).Error);
        Assert.Equal("2", storage.GetCAS(zid, blob));

        // Recording an old CAS makes the next save stale, and that save fails with code 3.0. The
        // recorded CAS then returns to the server's 2 within some frames, after which a save
        // succeeds again.
        storage.RecordCAS(zid, blob, "1");
        Assert.Equal("3.0", Run((ok, err) => storage.SaveBlob(blob, "stale", zid, ok, err)).Error);
        Game.Frames(() => storage.GetCAS(zid, blob) == "2");
        Assert.Null(Run((ok, err) => storage.SaveBlob(blob, "v3", zid, ok, err)).Error);
        Assert.Equal("v3", Value(Run((ok, err) => storage.GetBlob(blob, zid, ok, err)), blob, zid));

        Assert.Null(Run((ok, err) => storage.DeleteBlob(blob, zid, ok, err)).Error);
        // Reading a deleted blob fails with code 4.0.
        Assert.Equal("4.0", Run((ok, err) => storage.GetBlob(blob, zid, ok, err)).Error);
    }

    [Fact]
    public void AnAppendBlobCollectsValuesUntilReadWithDelete()
    {
        var storage = Scene;
        string blob = "gifts" + Guid.NewGuid().ToString("N").Substring(0, 6), zid = Zid;
        Assert.Null(Run((ok, err) => storage.CreateAppendBlob(blob, "a", zid, ok, err)).Error);
        Assert.Null(Run((ok, err) => storage.SaveAppendBlob(blob, "b", zid, ok, err)).Error);
        // Reading with false leaves the values in place. Reading with true returns them and
        // empties the blob, so the third read gets an empty list. Deleting the blob itself is
        // separate, and a read afterwards fails with 4.0.
        Assert.Equal(new List<object> { "a", "b" }, Value(Run((ok, err) => storage.GetAppendBlob(blob, zid, false, ok, err)), blob, zid));
        Assert.Equal(new List<object> { "a", "b" }, Value(Run((ok, err) => storage.GetAppendBlob(blob, zid, true, ok, err)), blob, zid));
        Assert.Equal(new List<object>(), Value(Run((ok, err) => storage.GetAppendBlob(blob, zid, false, ok, err)), blob, zid));
        Assert.Null(Run((ok, err) => storage.DeleteAppendBlob(blob, zid, ok, err)).Error);
        Assert.Equal("4.0", Run((ok, err) => storage.GetAppendBlob(blob, zid, false, ok, err)).Error);
    }

    [Fact]
    public void BlobsOfSeveralUsersComeInOneGet()
    {
        var storage = Scene;
        string blob = "board" + Guid.NewGuid().ToString("N").Substring(0, 6);
        Run((ok, err) => storage.CreateBlob(blob, "mine", Zid, ok, err));
        // A blob can be created for another zid, and after the multi-id read its CAS is known as 1
        // as well.
        Run((ok, err) => storage.CreateBlob(blob, "theirs", "424242", ok, err));
        var both = Run((ok, err) => storage.GetMultipleIdBlobs(blob, new List<string> { Zid, "424242" }, ok, err));
        Assert.Equal(("mine", "theirs"), (Value(both, blob, Zid), Value(both, blob, "424242")));
        Assert.Equal("1", storage.GetCAS("424242", blob));

        var users = new List<string> { Zid, "424242" };
        Run((ok, err) => storage.CreateAppendBlob(blob, "hi", Zid, ok, err));
        Run((ok, err) => storage.CreateAppendBlob(blob, "yo", "424242", ok, err));
        // The append blob shares its name with the plain blob above. The taking read returns each
        // user's values, shown here by the other user's yo. The non-taking read that follows finds
        // both lists empty.
        var taken = Run((ok, err) => storage.GetMultipleIdAppendBlobs(blob, users, true, ok, err));
        Assert.Equal(new List<object> { "yo" }, Value(taken, blob, "424242"));
        var left = Run((ok, err) => storage.GetMultipleIdAppendBlobs(blob, users, false, ok, err));
        Assert.All(users, zid => Assert.Empty((IList)Value(left, blob, zid)));
    }

    [Fact]
    public void AnInvalidTokenAndASilentServerAreReportedWithTheirCodes()
    {
        _ = Scene;
        var go = new GameObject("Other storage");
        // A listener on port 0 gets a free port. It takes connections into its backlog but never
        // replies, so requests to it can only end by timing out.
        var silent = new TcpListener(IPAddress.Loopback, 0);
        silent.Start();
        try
        {
            var storage = go.AddComponent<MobileStorageManager>();
            // An invalid session token makes the call fail with code 2.0.
            storage.Initialize(LTConstants.AppId, null, Zid, "not-a-token", LTConstants.StorageUrl);
            Assert.Equal("2.0", Run((ok, err) => storage.GetBlob("any", Zid, ok, err)).Error);

            storage.Initialize(LTConstants.AppId, null, Zid, Game.Dapi.CurrentSessionObject.SessionToken, "http://127.0.0.1:" + ((IPEndPoint)silent.LocalEndpoint).Port);
            var started = DateTime.UtcNow;
            // Against the silent server the call fails with 10.1, and not before TimeoutTimeInMs
            // has passed. The 30 second wait leaves room for that timeout.
            Assert.Equal("10.1", Run((ok, err) => storage.GetBlob("any", Zid, ok, err), 30).Error);
            Assert.True(DateTime.UtcNow - started >= TimeSpan.FromMilliseconds(MobileStorageManager.TimeoutTimeInMs));
        }
        finally
        {
            silent.Stop();
            UnityEngine.Object.Destroy(go);
        }
    }

    [Fact]
    public void Md5SumIsLowerCaseHex()
    {
        // The MD5 digest of abc must come back as 32 lowercase hex digits.
        Assert.Equal("900150983cd24fb0d6963f7d28e17f72", MobileStorageManager.Md5Sum("abc"));
    }

    [Fact]
    public void BlobCollectionsDeepCopyJsonAndRefuseTheRest()
    {
        // BlobSaveDictionary copies parsed JSON deeply. Nested lists become BlobSaveList, null
        // values stay null, and serialising the copy gives back the same JSON text.
        var parsed = (Dictionary<string, object>)CYRINO.Dravalin.ZMiniJSON.Json.Deserialize("{\"name\":\"Ann\",\"crops\":[1,2.5,{\"kind\":\"corn\"}],\"gold\":null}");
        IDictionary copy = new BlobSaveDictionary(((IDictionary)parsed).GetEnumerator());
        IList crops = Assert.IsType<BlobSaveList>(copy["crops"]);
        Assert.Equal("corn", ((IDictionary)crops[2])["kind"]);
        Assert.Null(copy["gold"]);
        Assert.Equal("{\"name\":\"Ann\",\"crops\":[1,2.5,{\"kind\":\"corn\"}],\"gold\":null}", CYRINO.Dravalin.ZMiniJSON.Json.Serialize(copy));
        ((List<object>)parsed["crops"]).Clear();
        Assert.Equal(3, crops.Count);

        // Values outside the supported types throw NotSupportedException, such as a DateTime or a
        // list holding a list built with false. The copies are read-only, so setting a key or
        // adding an item throws InvalidOperationException.
        Assert.Throws<NotSupportedException>(() => new BlobSaveDictionary(((IDictionary)new Dictionary<string, object> { { "when", DateTime.Now } }).GetEnumerator()));
        Assert.Throws<NotSupportedException>(() => new BlobSaveList(new List<object> { new List<object>() }.GetEnumerator(), false));
        Assert.Throws<InvalidOperationException>(() => copy["name"] = "Bob");
        Assert.Throws<InvalidOperationException>(() => crops.Add(3));
        // IsSupportedType takes a char type code, and c is not among the supported ones.
        Assert.False(BlobSaveCollectionsUtil.IsSupportedType('c'));
    }

    [Fact]
    public void UntypedCollectionsAreReadLoosely()
    {
        // The table mixes value types so that each reader is tried on strings, numbers, null, a
        // nested table and a list.
        var table = new Hashtable
        {
            { "count", "42" }, { "big", "9000000000" }, { "bad", "x" }, { "level", 3 }, { "none", null },
            { "weights", new Hashtable { { "a", "1.5" }, { "b", "oops" } } },
            { "names", new ArrayList { "x", "y" } },
        };
        // String values are parsed, including 9000000000, which fits only a long. The unparsable x
        // gives 0.
        Assert.Equal(42, table.GetInt32FromString("count"));
        Assert.Equal(9000000000L, table.GetInt64FromString("big"));
        Assert.Equal(0, table.GetInt32FromString("bad"));
        // Get<T> does not convert: the boxed int 3 reads as 3 for int but as 0 for long, and null
        // reads as 0.
        Assert.Equal(3, table.Get<int>("level"));
        Assert.Equal(0L, table.Get<long>("level"));
        Assert.Equal(0, table.Get<int>("none"));
        // The unparsable b entry is left out of the result, and only a with 1.5f remains.
        table.GetDictionary("weights", out SODictionary<float> weights, true);
        Assert.Equal(new Dictionary<string, float> { { "a", 1.5f } }, weights);
        table.GetList("names", out List<string> names);
        Assert.Equal(new[] { "x", "y" }, names);
        // CastKVP exposes the entries as typed key/value pairs, and only count holds the string
        // 42.
        Assert.Equal(new[] { "count" }, table.CastKVP<string, object>().Where(p => p.Value as string == "42").Select(p => p.Key));
    }

    [Fact]
    public void CrashReportingKnowsThePlayerAndLogsAMemoryWarningOnce()
    {
        _ = Scene;
        // As on a later start, when the key data is stored before the toolkit is up.
        var later = new GameObject("Later start");
        // The username is set once this component has run on the fresh object, and it must equal
        // the stored player id.
        later.AddComponent<CrittercismStartupComponent>();
        Game.Frames(() => SVCrittercism.Username != null);
        UnityEngine.Object.Destroy(later);
        Assert.Equal(LTUserKeyStore.Singleton.RetrieveStoredUserKeyData().playerId, SVCrittercism.Username);
        Assert.Equal("YOUR_CRITTERCISM_APP_ID", CrittercismAndroid.AppId);
        Assert.Null(GameObject.Find("Startup").GetComponent<CrittercismInit>());

        var reporter = GameObject.Find("Startup").GetComponent<CrittercismStartupComponent>();
        var log = new StringWriter();
        var console = Console.Out;
        // The generation 2 count is taken before the two warnings. Afterwards it must have risen
        // by at least two, even though the log line appears only once.
        int collections = GC.CollectionCount(2);
        // Console output is redirected into a StringWriter to catch the warning line, and it is
        // restored in finally.
        Console.SetOut(log);
        try
        {
            reporter.appDidReceiveMemoryWarning("low");
            reporter.appDidReceiveMemoryWarning("low");
        }
        finally
        {
            Console.SetOut(console);
        }
        // The warning line names the current player level, and it must appear once for the two
        // warnings.
        Assert.Single(log.ToString().Split('\n'), l => l.Contains("[MemoryWarning] Player level " + SVLevelManager.Instance.Level + ","));
        Assert.True(GC.CollectionCount(2) >= collections + 2);
    }
}

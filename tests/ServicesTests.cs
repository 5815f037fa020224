/*
 * Exercises the client's download manager, resource cache, resource loader, persistence and glTF
 * grid loader from xUnit facts. Most tests build a client with Client, which writes a config and
 * optional generated files, then waits for the Onboarding scene. Async service calls go through
 * Await, which starts each call on the engine's main loop and pumps frames until it finishes. Two
 * tests build their components directly instead: the cleanup test resets the engine and creates
 * its own cache, and the persistence test makes its own PersistenceService.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using BackendStandIn;
using com.jalbero.jm.net;
using UnityEngine;
using Xunit;

// Services: those ClientServices joins (the client started from Init by the harness), driven as callers would.
public class ServicesTests
{
    /// <summary>
    /// The folder named files next to the backend's default data file, used when a test asks for no
    /// generated files.
    /// </summary>
    static readonly string StandInFiles = Path.Combine(Path.GetDirectoryName(BackendServer.DefaultDataFile), "files");

    // Starts the call on the main loop and runs frames until it is done; gives its result or throws its exception.
    internal static T Await<T>(Func<Task<T>> call, double seconds = 20)
    {
        Task<T> task = null;
        // The call is posted rather than invoked here, so it starts on the main loop; task stays
        // null until that post runs.
        EngineHost.Post(() => task = call());
        var clock = Stopwatch.StartNew();
        // Frames keep running while the call has not started yet (task null) or is still running,
        // and stop once the time limit passes.
        EngineHost.Run(() => (task == null || !task.IsCompleted) && clock.Elapsed.TotalSeconds < seconds);
        Assert.True(task.IsCompleted, "not done within " + seconds + " s");
        // GetAwaiter().GetResult() rethrows the task's own exception rather than wrapping it in an
        // AggregateException.
        return task.GetAwaiter().GetResult();
    }

    // The client at Onboarding with net.maxdl as given; its backend serves the stand-in's files, or else these made-up ones.
    static Harness Client(int maxdl = 0, params (string name, int size)[] files)
    {
        // The doubled braces leave the literal text {uri} in the config string; maxdl is
        // interpolated as given.
        var h = new Harness($"platform.framerate=60\nbackend.uri={{uri}}\nnet.maxdl={maxdl}\ninstall.title=T",
            data: d => d["files"] = files.Length == 0 ? StandInFiles : "files");
        Directory.CreateDirectory(Path.Combine(h.Dir, "files"));
        foreach (var (name, size) in files)
            File.WriteAllBytes(Path.Combine(h.Dir, "files", name), Enumerable.Range(0, size).Select(i => (byte)(i * 7 + name[0])).ToArray());
        // Allows up to 10 s for the services to come up.
        h.Until(() => h.Scene == "Onboarding", 10, "services initialized");
        return h;
    }

    [Fact]
    public void DownloadsRunTwoAtATimeWithinTheSpeedCap()
    {
        // Four 8000-byte files plus a 40000-byte one, with net.maxdl 40 capping the total rate.
        using var h = Client(40, ("a.bin", 8000), ("b.bin", 8000), ("c.bin", 8000), ("d.bin", 8000), ("e.bin", 40000));
        var manager = ClientServices.Get().DownloadManager();
        int running = 0, most = 0;
        // The fifth download asks for missing.bin, which has no file, so it is expected to fail.
        var downloads = new[] { "a", "b", "c", "d", "missing" }.Select(n =>
            new Download(new Uri(h.Backend.BaseUri + "files/" + n + ".bin"), Path.Combine(h.Dir, n + ".out"))).ToList();
        foreach (var d in downloads)
        {
            // running goes up on each RUNNING event and down on any other state event, and most
            // keeps the highest value seen.
            d.AddStateEventHandler(x => most = Math.Max(most, running += x.state == Download.State.RUNNING ? 1 : -1));
            manager.QueueDownload(d);
        }

        // A 300 ms wait is expected to run out before the fourth download finishes, so it returns
        // false; the wait without a limit then returns true.
        Assert.False(Await(() => manager.AwaitDownload(downloads[3], 300)));
        Assert.True(Await(() => manager.AwaitDownload(downloads[3])));
        // Waiting on the failed download gives false.
        Assert.False(Await(() => manager.AwaitDownload(downloads[4])));

        // The peak of two confirms that no more than two downloads ran at once.
        Assert.Equal(2, most);
        foreach (var n in "abcd")
            Assert.Equal(File.ReadAllBytes(Path.Combine(h.Dir, "files", n + ".bin")), File.ReadAllBytes(Path.Combine(h.Dir, n + ".out")));
        Assert.Equal(Download.State.FAILED, downloads[4].state);
        Assert.False(File.Exists(downloads[4].path));
        // The time from the first start to the fourth stop covers all 32000 bytes.
        long took = downloads[3].stopped - downloads[0].started;
        // At 40 KB/s (40960 bytes/s) the expected time is 32000 * 1000 / 40960 = 781 ms after
        // integer division, and 0.85 of that is about 664 ms.
        Assert.True(took >= 32000 * 1000 / 40960 * 0.85, $"32000 bytes at 40 KB/s in {took} ms");

        // The cap set again in KB/s while two run is the one left's whole cap once the other is done.
        var late = new[] { "a", "e" }.Select(n => new Download(new Uri(h.Backend.BaseUri + "files/" + n + ".bin"), Path.Combine(h.Dir, n + ".late"))).ToList();
        late.ForEach(manager.QueueDownload);
        // Both must be running before the cap is set, so that the new cap is applied while two
        // downloads share it.
        h.Until(() => late.All(d => d.state == Download.State.RUNNING), 5, "both running");
        manager.SetMaxSpeed(40);
        // 40000 bytes at 40960 bytes/s take about 977 ms, well within the 4000 ms limit.
        Assert.True(Await(() => manager.AwaitDownload(late[1], 4000)), "40000 bytes at 40 KB/s");

        // Set to Multi as the inspector would, a manager downloads with the multi downloader.
        var holder = new GameObject("Multi");
        // The object is inactive while the component is added, so mode can be set before the
        // component activates.
        holder.SetActive(false);
        var multi = holder.AddComponent<DownloadManagerService>();
        // A mode of 1 selects the multi downloader.
        Example.Scenes.Set(multi, "mode", 1);
        holder.SetActive(true);
        multi.SetMaxConcurrentDownloads(1);
        var one = new Download(downloads[2].uri, Path.Combine(h.Dir, "c.multi"));
        multi.QueueDownload(one);
        Assert.True(Await(() => multi.AwaitDownload(one)));
        // The log line shows that the multi downloader handled the file.
        Assert.Contains("(c.bin) Download starting (multi)", h.Log);
    }

    [Fact]
    public void CacheDownloadsOnceThenServesTheLocalFileOnlineAndOffline()
    {
        // A cap of 0 is passed for net.maxdl.
        using var h = Client(0, ("model.glb", 5000));
        var cache = ClientServices.Get().ResourceCache();
        Uri Get(Uri uri) => Await(async () => await cache.GetResourceURI(uri, null));
        var model = new Uri(h.Backend.BaseUri + "files/model.glb");
        var missing = new Uri(h.Backend.BaseUri + "files/missing.glb");
        var file = new Uri(Path.Combine(h.Dir, "files", "model.glb"));
        // A backend URI whose path has no file extension.
        var bare = new Uri(h.Backend.BaseUri + "info");

        // A local file URI comes back unchanged.
        Assert.Equal(file, Get(file));
        Assert.Equal(bare, Get(bare));
        Assert.False(cache.IsCached(model));
        var local = Get(model);
        // The cached copy lives in a folder under the client directory made by combining it with
        // c:/impulsecache.
        Assert.Equal(Path.GetFullPath(Path.Combine(h.Dir, "c:/impulsecache")), Path.GetDirectoryName(local.LocalPath));
        Assert.Equal(File.ReadAllBytes(file.LocalPath), File.ReadAllBytes(local.LocalPath));
        Assert.True(cache.IsCached(model));
        // A query string still yields a local file that keeps the .glb extension and the same
        // bytes.
        string versioned = Get(new Uri(model + "?v=2")).LocalPath;
        Assert.Equal(".glb", Path.GetExtension(versioned));
        Assert.Equal(File.ReadAllBytes(file.LocalPath), File.ReadAllBytes(versioned));

        File.Delete(file.LocalPath); // a new download would now fail and give back the original
        // With the source file gone, the cached copy is still served.
        Assert.Equal(local, Get(model));
        // A URI whose download fails comes back unchanged and is not marked as cached.
        Assert.Equal(missing, Get(missing));
        Assert.False(cache.IsCached(missing));

        cache.SetOnline(false);
        // Offline, cached resources are still served locally and uncached ones come back
        // unchanged.
        Assert.Equal(local, Get(model));
        Assert.Equal(missing, Get(missing));
    }

    [Fact]
    public void CleanupKeepsTheNewestOfEachResourceAndShrinksOldestFirst()
    {
        // No Harness is used here, so the engine is reset first.
        EngineHost.Reset();
        string dir = Directory.CreateTempSubdirectory("cache-").FullName;
        var cache = new GameObject("Cache").AddComponent<ResourceCacheService>();
        // Before Initialize, IsCached throws InvalidOperationException.
        Assert.Throws<InvalidOperationException>(() => cache.IsCached(new Uri("http://127.0.0.1/a.glb")));
        cache.Initialize(dir);
        void Put(string name, int size, int age)
        {
            File.WriteAllBytes(Path.Combine(dir, name), new byte[size]);
            // age is in minutes before now, and the cleanups below order files by this write time.
            File.SetLastWriteTimeUtc(Path.Combine(dir, name), DateTime.UtcNow.AddMinutes(-age));
        }
        string[] Left() => Directory.GetFiles(dir).Select(Path.GetFileName).OrderBy(n => n).ToArray();

        Put("aa.v1.glb", 100, 30); Put("aa.v2.glb", 200, 10); Put("bb.v1.png", 300, 20);
        // aa.v1 and aa.v2 share a resource; only the newer aa.v2 (10 minutes old) is kept, and
        // bb.v1 stays because it is the only version of its resource.
        cache.Cleanup(true);
        Assert.Equal(new[] { "aa.v2.glb", "bb.v1.png" }, Left());
        // Cleanup(false) removes every file.
        cache.Cleanup(false);
        Assert.Empty(Left());

        // The files are written in a different order here, so what gets removed follows the write
        // times rather than the order of creation.
        Put("aa.v1.glb", 100, 30); Put("bb.v1.png", 300, 20); Put("aa.v2.glb", 200, 10);
        // The three files total 600 bytes, which fits a 600-byte limit, so nothing is removed.
        cache.Cleanup(600L);
        Assert.Equal(3, Left().Length);
        // With a 350-byte limit, aa.v1 (the oldest, 100 bytes) goes first, leaving 500; then bb.v1
        // (300 bytes), leaving 200, which fits. Only aa.v2 remains.
        cache.Cleanup(350L);
        Assert.Equal(new[] { "aa.v2.glb" }, Left());
        Directory.Delete(dir, true);
    }

    [Fact]
    public void LoaderReadsFilesHttpTextImagesAndSounds()
    {
        using var h = Client();
        var loader = ClientServices.Get().ResourceLoader();
        string http = h.Backend.BaseUri + "files/";
        byte[] cube = File.ReadAllBytes(Path.Combine(StandInFiles, "cube.glb"));

        // The same bytes are expected from a file URI and from the backend over HTTP.
        Assert.Equal(cube, Await(() => loader.Load(new Uri(Path.Combine(StandInFiles, "cube.glb")))));
        Assert.Equal(cube, Await(() => loader.Load(new Uri(http + "cube.glb"))));
        Assert.Equal(File.ReadAllText(Path.Combine(StandInFiles, "home.html")),
            Await(async () => await loader.LoadText(new Uri(http + "home.html"))));
        // The image decodes to a 4 by 4 texture.
        var texture = Await(async () => await loader.LoadTexture2D(new Uri(http + "checker.png")));
        Assert.Equal((4, 4), (texture.width, texture.height));
        var clip = Await(async () => await loader.LoadAudioClip(new Uri(http + "beep.wav")));
        Assert.Equal(File.ReadAllBytes(Path.Combine(StandInFiles, "beep.wav")), clip.data);

        // Loading HTML as a texture, or loading a missing file, throws.
        Assert.ThrowsAny<Exception>(() => Await(async () => await loader.LoadTexture2D(new Uri(http + "home.html"))));
        Assert.ThrowsAny<Exception>(() => Await(() => loader.Load(new Uri(http + "missing.bin"))));
        Assert.ThrowsAny<Exception>(() => Await(async () => await loader.LoadAudioClip(new Uri(http + "missing.wav"))));
    }

    static T WorldObject<T>(string uuid, string creator) where T : WorldObject
    {
        // The uuid also serves as the GameObject's name and the object's name.
        var o = new GameObject(uuid).AddComponent<T>();
        o.objectUUID.Value = uuid;
        o.objectName.Value = uuid;
        o.creator.Value = creator;
        return o;
    }

    [Fact]
    public void PersistenceStoresObjectsTheirPropertiesAndWorldProperties()
    {
        using var h = Client();
        ClientServices.Get().Worlds().world = new WorldService.WorldInfo("w1", "Plaza", "alice@example.com");
        var db = new GameObject("Persistence").AddComponent<PersistenceService>();
        string path = Path.Combine(h.Dir, "world.db");
        // Initialize throws while the database file does not exist, and fetching before
        // initialization throws too.
        Assert.Throws<Exception>(() => db.Initialize(path));
        Assert.Throws<Exception>(() => db.FetchAllWorldData((n, v) => { }));
        // An empty file is enough for Initialize to succeed.
        File.WriteAllBytes(path, new byte[0]);
        db.Initialize(path);
        db.SanitizePersistentState();

        // The prim has an empty creator; the model has its own creator and is deleted later, so
        // only the prim should remain.
        var prim = WorldObject<PrimObject>("p1", "");
        prim.primType.Value = PrimitiveType.Cube;
        prim.primColor.Value = Color.red;
        prim.transform.localScale = new Vector3(1, 2, 0.5f);
        var model = WorldObject<ModelObject>("m1", "bob@example.com");
        model.modelURL.Value = "http://127.0.0.1/cube.glb";
        db.CreateObject(prim);
        db.CreateObject(model);
        prim.transform.localPosition = new Vector3(4, 5, 6);
        prim.objectText.Value = "moved";
        db.UpdateObject(prim);
        prim.locked.Value = true;
        db.SetObjectData(prim);
        db.SetObjectData(model);
        prim.volume.Value = 0.25f;
        db.SetObjectVolume(prim);
        db.SetWorldData(0.5f);
        db.SanitizePersistentState();
        db.DeleteObject(model);

        var objects = new List<string>();
        var properties = new Dictionary<string, string>();
        var world = new Dictionary<string, string>();
        db.FetchAllObjects(
            (uuid, name, creator, owner, text, mime, modelUrl, textureUrl, position, rotation, scale, color, a, b, c) =>
                objects.Add($"{uuid} {creator} {owner} {text} {mime} {position} {scale} {color}"),
            (uuid, name, value) => properties[uuid + "." + name] = value);
        db.FetchAllWorldData((name, value) => world[name] = value);

        // The prim's empty creator is stored as the world's creator, which also becomes the owner;
        // a Cube is stored with the mime text prim/box, and the position is the updated one.
        Assert.Equal(new[] { $"p1 alice@example.com alice@example.com moved prim/box {new Vector3(4, 5, 6)} {new Vector3(1, 2, 0.5f)} {Color.red}" }, objects);
        // A locked value of true is stored as "1", and the volume as its float text.
        Assert.Equal("1", properties["p1.locked"]);
        Assert.Equal(0.25f.ToString(), properties["p1.volume"]);
        // Deleting the model removed its properties too.
        Assert.DoesNotContain(properties.Keys, k => k.StartsWith("m1."));
        Assert.Equal(0.5f.ToString(), world["sunlight_intensity"]);
        // Once the pooled connections are let go, no handle on the file stays open.
        Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
        // Each entry in /proc/self/fd links to an open file, so no entry may point at the
        // database.
        Assert.DoesNotContain(Directory.GetFiles("/proc/self/fd"), fd => new FileInfo(fd).LinkTarget == path);
    }

    [Fact]
    public void GridLoaderLaysOutSevenBySevenModelsAndRefusesMore()
    {
        using var h = Client();
        var loader = new GameObject("Loader").AddComponent<glTFLoader>();
        // 50 models are requested with a scale of 2; only 49 are expected to appear.
        for (int i = 0; i < 50; i++)
            loader.SpawnFromURL(h.Backend.BaseUri + "files/cube.glb", "model" + i, 2);
        // The spawned roots are collected right away; each gets one child once its model has
        // loaded.
        var models = EngineHost.SceneRoots().Where(o => o.name.StartsWith("model")).ToList();
        h.Until(() => models.All(m => m.transform.childCount == 1), 20, "models loaded");

        Assert.Equal(49, models.Count);
        // The expected grid runs x and z from -3 to 3 with a spacing of 3 (-9 to 9), with z as the
        // outer loop, matching the spawn order.
        var grid = from z in Enumerable.Range(-3, 7) from x in Enumerable.Range(-3, 7) select new Vector3(x * 3, 0, z * 3);
        Assert.Equal(grid, models.Select(m => m.transform.position));
        Assert.All(models, m => Assert.Equal(new Vector3(2, 2, 2), m.transform.localScale));
        // Each model is turned to face 180 degrees about the y axis.
        Assert.All(models, m => Assert.Equal(180, (double)m.transform.eulerAngles.y, 0.01));
    }
}

/*
 * Drives the full client through a Harness from login to the World scene and checks the camera
 * rig, access sync, the create panel and Logout. Enter is the shared path: it logs in if needed,
 * picks Plaza, and waits for a new Entered Plaza toast. Tests type, click and press keys through
 * h.Do and read the results from the screen text and the log. One test intercepts console output
 * with OnLine to change backend data at the moment a given request is logged.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Example;
using Unity.Netcode;
using Unity.XR.CoreUtils;
using UnityEngine;
using UnityEngine.InputSystem.XR;
using UnityEngine.UI;
using Xunit;

// Entering a world, its start, create mode and the world's Logout, run from Init through the host example as a user would.
public class WorldTests
{
    // Logs in, selects Plaza in the Lobby and presses Enter (or the immersive button, hidden without an XR runtime).
    internal static void Enter(Harness h, string user = "alice", bool immersive = false)
    {
        // Login is skipped when the harness is already in the Lobby, for example after Logout.
        if (h.Scene != "Lobby")
        {
            h.Shows("field EmailField");
            h.Do($"type EmailField {user}@example.com");
            h.Do($"type PasswordField {user}-pass");
            h.Do("click Login");
        }
        h.Shows("item Plaza");
        h.Do("click Plaza");
        // Earlier entry toasts are counted first, so a second entry waits for a new one rather
        // than matching an old one.
        int entered = Regex.Matches(h.Log, "TOAST \\[info\\] Entered Plaza").Count;
        if (immersive)
            Objects<Button>().First(b => b.name == "EnterImmersiveButton").onClick.Invoke();
        else
            h.Do("click Enter");
        h.Until(() => Regex.Matches(h.Log, "TOAST \\[info\\] Entered Plaza").Count > entered, 5, "Entered Plaza");
        Assert.Equal("World", h.Scene);
        Assert.Contains("toast [info] Entered Plaza", h.Screen);
    }

    /// <summary>
    /// Passing true to GetComponentsInChildren includes inactive objects.
    /// </summary>
    static T[] Objects<T>() => EngineHost.SceneRoots().SelectMany(r => r.GetComponentsInChildren<T>(true)).ToArray();

    static GameObject Player => GameObject.FindGameObjectWithTag("Player");

    [Fact]
    public void EnterOnTheDesktopThenImmersively()
    {
        using var h = new Harness();
        Enter(h);
        h.Until(() => Player != null && Camera.main.GetComponentInParent<MADTPSControllerV5Camera>() != null, 2, "camera on the player");
        var camera = Camera.main.transform;
        Vector3 toPlayer = Player.transform.position - camera.position;
        // On the desktop the camera sits behind the player on z and faces toward it.
        Assert.True(camera.position.z < Player.transform.position.z && Vector3.Dot(toPlayer, camera.forward) > 0, h.Screen);
        Assert.Contains("camera at (0, ", h.Screen);
        Assert.Contains("gui button: Logout", h.Screen);

        h.Do("click Logout");
        h.Until(() => h.Scene == "Lobby", 5, "Lobby");
        // The second entry goes through the immersive button, which swaps the desktop rig for the
        // XR one.
        Enter(h, immersive: true);
        Assert.Contains("XR subsystems started", h.Log);
        h.Until(() => Player != null && Player.GetComponent<XROrigin>() != null, 2, "XR rig");
        h.Do("wait 0.1");
        // The third-person camera and character controller are gone, and the main camera is
        // tracked under TrackingRoot.
        Assert.Null(Player.GetComponentInChildren<MADTPSControllerV5Camera>());
        Assert.Null(Player.GetComponent<TelroRiaCharacterController>());
        Assert.Equal("TrackingRoot", Camera.main.transform.parent.name);
        Assert.NotNull(Camera.main.GetComponent<TrackedPoseDriver>());
        Assert.Equal(Camera.main, Player.GetComponent<XROrigin>().Camera);
    }

    [Fact]
    public void AccessIsSyncedOnEntryAndEveryTenSeconds()
    {
        using var h = new Harness();
        Enter(h, "bob");
        // This user starts with access 1, which refuses create mode.
        h.Until(() => h.Log.Contains("ACCESS_CONTROL access 1\n"), 3, "access 1");
        h.Do("key toggleCreateMode");
        Assert.Contains("toast [error] You do not have permission to create content in this world", h.Screen);
        Assert.DoesNotContain("GalleryDropdown", h.Screen);

        // The backend's second access entry is raised to 15; the client should pick this up on its
        // next periodic sync.
        h.Edit(d => d["access"][1]["access"] = 15);
        // The 12 s limit covers one 10 s sync interval.
        double took = h.Until(() => h.Log.Contains("ACCESS_CONTROL access 15"), 12, "access synced again");
        // At least two sync log lines show that the change arrived through a repeated sync.
        Assert.True(Regex.Matches(h.Log, "ACCESS_CONTROL syncing access for 7d3f6a2e").Count >= 2, $"after {took} s");
        h.Do("key toggleCreateMode");
        h.Shows("dropdown GalleryDropdown");
        Assert.Contains("toast [info] Creating mode", h.Screen);
    }

    [Fact]
    public void CreatePanelImportsAModelAndCreatesPrims()
    {
        using var h = new Harness();
        Enter(h);
        h.Until(() => h.Log.Contains("ACCESS_CONTROL access 15"), 3, "access 15");
        h.Do("key toggleCreateMode");
        // The default collection is Starter kit, listing only Cube (red) among the names checked.
        h.Shows("dropdown GalleryDropdown: Starter kit [Starter kit | Primitives]");
        h.Shows("text Name: Cube (red)");
        Assert.DoesNotContain("Checker", h.Screen);
        Assert.DoesNotContain("Beep", h.Screen);
        Assert.DoesNotContain("text Name: Box", h.Screen);

        h.Do("click Cube");
        Assert.Contains("text Title: Cube\n", h.Screen);
        Assert.Contains("text Description: A plain unit cube", h.Screen);
        Assert.Contains("text Homepage: https://assets.example/starter/cube", h.Screen);
        Assert.Contains("button ActionButton: Import", h.Screen);
        // Import downloads the model into the cache, and the button then changes to Create.
        h.Do("click ActionButton");
        h.Shows("button ActionButton: Create");
        Assert.Contains("text Name: Cube\n", h.Screen);
        Assert.Contains("CURLDOWNLOADR (cube.glb) Download starting", h.Log);
        // Exactly one .glb is expected in the cache folder after the import.
        Assert.Single(Directory.GetFiles(Path.GetFullPath("c:/impulsecache"), "*.glb"));
        h.Do("click ActionButton");
        h.Shows("object Cube at ");
        h.Shows("collider (1, 1, 1)");

        h.Do("choose GalleryDropdown Primitives");
        Assert.Contains("dropdown GalleryDropdown: Primitives", h.Screen);
        Assert.DoesNotContain("text Name: Cube", h.Screen);
        foreach (var (prim, size) in new[] { ("Box", "(1, 1, 1)"), ("Sphere", "(1, 1, 1)"), ("Cylinder", "(1, 2, 1)") })
        {
            h.Do("click " + prim);
            Assert.Contains("text Title: " + prim, h.Screen);
            h.Do("click ActionButton");
            h.Shows($"object {prim} at ");
            // Each primitive is created white, and the Cylinder's collider is twice as tall.
            Assert.Matches($"object {prim} at .* colour #FFFFFF collider {Regex.Escape(size)}", h.Screen);
        }
        var camera = Camera.main.transform;
        foreach (Transform o in EngineHost.SceneRoots().First(g => g.name == "Objects").transform)
        {
            Vector3 to = o.position - camera.position;
            // A dot product above 0.99 keeps each object within about 8 degrees of the camera's
            // forward direction.
            Assert.True(Vector3.Dot(to.normalized, camera.forward) > 0.99f, $"{o.name} not in front of the camera");
        }
    }

    // The backend stops before the collections request, or the collection goes away before its assets request.
    [Theory]
    [InlineData("collections")]
    [InlineData("assets")]
    public void CreatePanelStillListsThePrimitivesWhenARequestFails(string failing)
    {
        using var h = new Harness();
        Enter(h);
        h.Until(() => h.Log.Contains("ACCESS_CONTROL access 15"), 3, "access 15");
        if (failing == "collections")
            h.Backend.Stop();
        else
            System.Console.SetOut(new OnLine(System.Console.Out, "/collections, 200", () => h.Edit(d => d["collections"][0]["id"] = "moved")));
        h.Do("key toggleCreateMode");
        // Whichever request fails, the dropdown still offers Primitives alone.
        h.Shows("dropdown GalleryDropdown: Primitives [Primitives]");
    }

    // Passes each log line on, acting first on those that hold the text.
    sealed class OnLine(TextWriter log, string text, System.Action act) : TextWriter
    {
        public override System.Text.Encoding Encoding => log.Encoding;

        public override void WriteLine(string line)
        {
            // act runs before the line is passed on, so the backend edit is in place before
            // anything reacts to this line.
            if (line.Contains(text)) act();
            log.WriteLine(line);
        }
    }

    [Fact]
    public void LogoutShutsTheNetworkDownAndReturnsToTheLobby()
    {
        using var h = new Harness();
        Enter(h);
        h.Do("click Logout");
        h.Until(() => h.Scene == "Lobby", 5, "Lobby");
        // Logout shuts down Netcode, so the NetworkManager is no longer listening.
        Assert.Contains("[Netcode] Shut down", h.Log);
        Assert.False(NetworkManager.Singleton.IsListening);
        h.Gone("gui button: Logout", 1);
        h.Shows("item Plaza");
        h.Do("click Plaza");
        // Selecting Plaza again shows the backend's home page in the web view before a second
        // entry.
        h.Shows($"webview WebView: {h.Backend.BaseUri}files/home.html");
        Enter(h);
        Assert.NotNull(Player);
    }
}

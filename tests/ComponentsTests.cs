/*
 * Most tests build a throwaway scene with Load, which resets the engine host, registers a scene
 * named Parts whose build callback creates the objects, loads it and steps the host once. The
 * callback stores the built objects in the test's locals, which the test reads after Load returns.
 * Serialized private fields are filled by name through Example.Scenes.Set. Input comes from
 * HostInput and TMPHost, and time passes through EngineHost.RunFor. The last test instead starts a
 * full Harness, waits for the Onboarding scene and adds two testbed components there.
 */
using System;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

// Components no scene holds: each built in a scene with its serialized values, as a prefab would hold them.
public class ComponentsTests
{
    static void Load(Action build)
    {
        // Reset comes first so that objects and scenes from an earlier test do not leak into this
        // one; the build callback runs when Parts is loaded.
        EngineHost.Reset();
        EngineHost.RegisterScene("Parts", build);
        SceneManager.LoadScene("Parts");
        EngineHost.Step();
    }

    /// <summary>
    /// Sets each named field after AddComponent, in the given order, as a prefab's serialized
    /// values would be set.
    /// </summary>
    static T Add<T>(GameObject go, params (string field, object value)[] fields) where T : Component
    {
        var c = go.AddComponent<T>();
        foreach (var (field, value) in fields)
            Example.Scenes.Set(c, field, value);
        return c;
    }

    /// <summary>
    /// The RectTransform lets UI components such as the draggable panel work; parenting uses
    /// worldPositionStays false and happens before the position is set, so position is always in
    /// world space.
    /// </summary>
    static GameObject Obj(string name, GameObject parent = null, Vector3 position = default)
    {
        var go = new GameObject(name, typeof(RectTransform));
        go.transform.SetParent(parent?.transform, false);
        go.transform.position = position;
        return go;
    }

    [Fact]
    public void PanelDragsAndResizesFromTheCornerWithinItsLimits()
    {
        GameObject panel = null;
        Load(() =>
        {
            panel = Obj("Panel", position: new Vector3(100, 100, 0));
            ((RectTransform)panel.transform).sizeDelta = new Vector2(100, 50);
            Add<DraggableResizable>(panel, ("drag", true), ("resize", true), ("resizeHandle", new Vector2(10, 10)),
                ("minSize", new Vector2(80, 40)), ("maxSize", new Vector2(150, 0)));
        });
        var rect = (RectTransform)panel.transform;

        // A drag of (30, 20) moves the panel from (100, 100) to (130, 120).
        HostInput.Drag(panel, new Vector2(120, 110), new Vector2(150, 130));
        Assert.Equal(new Vector3(130, 120, 0), panel.transform.position);
        // A drag of (70, −30) resizes: width 100 + 70 = 170 is capped at maxSize.x 150, height 50
        // + 30 = 80 grows as the drag goes down, and a max height of 0 does not cap it; the
        // position stays put.
        HostInput.Drag(panel, new Vector2(230, 120), new Vector2(300, 90));
        Assert.Equal(new Vector2(150, 80), rect.sizeDelta);
        Assert.Equal(new Vector3(130, 120, 0), panel.transform.position);
        // A drag of (−180, 80) would give width −30 and height 0; minSize holds them at 80 × 40.
        HostInput.Drag(panel, new Vector2(280, 120), new Vector2(100, 200));
        Assert.Equal(new Vector2(80, 40), rect.sizeDelta);
        // A drag of (−640, 10) would put x at 130 − 640 = −510; it is held at 0, while y moves to
        // 130.
        HostInput.Drag(panel, new Vector2(140, 130), new Vector2(-500, 140));
        Assert.Equal(new Vector3(0, 130, 0), panel.transform.position);
    }

    [Fact]
    public void TabbedPagePanelMakesATabButtonPerPage()
    {
        GameObject pages = null, tabs = null;
        Load(() =>
        {
            tabs = Obj("Tabs");
            pages = Obj("Pages");
            Obj("General", pages);
            Obj("Audio", pages);
            Add<TabbedPagePanel>(pages, ("tabs", tabs));
        });

        // Both pages start hidden.
        Assert.All(Enumerable.Range(0, 2), i => Assert.False(pages.transform.GetChild(i).gameObject.activeSelf));
        var buttons = tabs.GetComponentsInChildren<Button>();
        // One button per page, labelled with the page's name in child order.
        Assert.Equal(new[] { "General", "Audio" }, buttons.Select(b => b.GetComponentInChildren<Text>().text));
        Assert.True(HostInput.Click(buttons[1].gameObject));
    }

    [Fact]
    public void SubmitMovesFocusToTheFieldBelow()
    {
        TMP_InputField email = null, password = null;
        Load(() =>
        {
            email = Obj("Email", position: new Vector3(0, 100, 0)).AddComponent<TMP_InputField>();
            email.gameObject.AddComponent<TabFocusNavController>();
            password = Obj("Password", position: new Vector3(0, 50, 0)).AddComponent<TMP_InputField>();
            password.gameObject.AddComponent<TabFocusNavController>();
        });
        EngineHost.Step();

        Assert.True(TMPHost.Submit(email, "alice@example.com"));
        // Selection moves to the Password field, which sits 50 units lower at y 50.
        Assert.Equal(password.gameObject, EventSystem.current.currentSelectedGameObject);

        // The last field has nothing below it: focus stays.
        var (output, log) = (Console.Out, new System.IO.StringWriter());
        // Console output is captured around the second submit, so any exception text written while
        // it runs fails the check; the original writer is restored before asserting.
        Console.SetOut(log);
        Assert.True(TMPHost.Submit(password, "alice-pass"));
        Console.SetOut(output);
        Assert.DoesNotContain("Exception", log.ToString());
        Assert.Equal(password.gameObject, EventSystem.current.currentSelectedGameObject);
    }

    // The player's nameplate and body parts as the player prefab holds them; the camera ahead on +x, above.
    static (GameObject player, Billboard nameplate, TMP_Text text, SkinnedMeshRenderer skin) Player()
    {
        (GameObject, Billboard, TMP_Text, SkinnedMeshRenderer) parts = default;
        Load(() =>
        {
            // Tagged MainCamera, which is what Camera.main looks for.
            var camera = new GameObject("Camera") { tag = "MainCamera" };
            camera.AddComponent<Camera>();
            camera.transform.position = new Vector3(10, 5, 0);
            var player = new GameObject("Player");
            var plate = new GameObject("Nameplate");
            plate.transform.SetParent(player.transform, false);
            plate.transform.localPosition = new Vector3(0, 2, 0);
            var text = plate.AddComponent<TextMeshProUGUI>();
            var billboard = Add<Billboard>(plate, ("defaultText", "Player"));
            var skin = player.AddComponent<SkinnedMeshRenderer>();
            // A Standard-shader material gives SetAvatarColor a _Color property to set.
            skin.sharedMaterial = new Material(Shader.Find("Standard"));
            Add<VirtualBodyAppearance>(player, ("nameplate", billboard), ("skin", skin));
            parts = (player, billboard, text, skin);
        });
        return parts;
    }

    [Fact]
    public void BillboardTurnsToTheCameraAndShowsItsText()
    {
        var (_, nameplate, text, _) = Player();
        Assert.Equal("Player", text.text);
        // The camera is 10 ahead on x and 3 above the plate at (0, 2, 0); a full look-at would
        // give a forward of about (0.96, 0.29, 0), so matching +x within 1e−4 shows the plate
        // turns only about the vertical axis.
        Assert.True(Vector3.Distance(Vector3.right, nameplate.transform.forward) < 1e-4f, nameplate.transform.forward.ToString());
        nameplate.SetText("Hello");
        Assert.Equal("Hello", text.text);
    }

    [Fact]
    public void AppearanceSetsAliasAndColour()
    {
        var (player, _, text, skin) = Player();
        var appearance = player.GetComponent<VirtualBodyAppearance>();
        appearance.SetAvatarAlias("Alice");
        appearance.SetAvatarColor(Color.orange);
        Assert.Equal("Alice", text.text);
        // Reads skin.material, the renderer's own material instance, not the shared one set at
        // build time.
        Assert.Equal(Color.orange, skin.material.GetColor("_Color"));
    }

    [Fact]
    public void MoveSetsTheAnimatorSpeed()
    {
        Animator animator = null;
        VirtualBodyBehaviour body = null;
        Load(() =>
        {
            var go = new GameObject("Body");
            animator = go.AddComponent<Animator>();
            body = Add<VirtualBodyBehaviour>(go, ("animator", animator), ("speedParam", "Speed"), ("moveCorrection", 2f));
        });
        body.Move(new Vector3(0, 0, 0.37f));
        // The expected values fit forward z times moveCorrection rounded down to a tenth: 0.37 × 2
        // = 0.74 gives 0.7, and −0.01 × 2 = −0.02 gives −0.1 despite the x of 1.
        Assert.Equal(0.7f, animator.GetFloat("Speed"), 5);
        body.Move(new Vector3(1, 0, -0.01f));
        Assert.Equal(-0.1f, animator.GetFloat("Speed"), 5);
    }

    [Fact]
    public void RotatorTurnsHalfATurnASecond()
    {
        GameObject spinner = null;
        Load(() => spinner = new GameObject("Spinner").AddComponent<Rotator>().gameObject);
        // Measuring elapsed Time.time keeps the check independent of how many frames RunFor steps.
        float t0 = Time.time, y0 = spinner.transform.eulerAngles.y;
        EngineHost.RunFor(0.5);
        float turned = Mathf.Repeat(spinner.transform.eulerAngles.y - y0, 360);
        // Repeat wraps both sides into 0–360 so a crossing of 360° still compares; 180° a second
        // times the elapsed time must match within 0.1°.
        Assert.Equal(Mathf.Repeat((Time.time - t0) * 180, 360), (double)turned, 0.1);
        // Guards against a spinner that never moved; half a second at 180° a second is about 90°.
        Assert.True(turned > 45, $"turned {turned}");
    }

    [Fact]
    public void CollideratorBoxesEachBareMeshAndPointsItAtTheRoot()
    {
        GameObject root = null;
        Load(() =>
        {
            root = new GameObject("Model");
            GameObject Part(string name, GameObject parent, bool mesh)
            {
                var go = new GameObject(name);
                go.transform.SetParent(parent.transform, false);
                if (mesh) go.AddComponent<MeshRenderer>();
                return go;
            }
            Part("Body", root, true);
            Part("Wheel", root, true).AddComponent<BoxCollider>();
            Part("Door", Part("Group", root, false), true);
        });
        Colliderator.Colliderify(root);

        // Formats name, BoxCollider count and the name of the ObjectInfo root, which is empty when
        // there is no ObjectInfo.
        string Boxed(GameObject go) => $"{go.name}:{go.GetComponents<BoxCollider>().Length}:{go.GetComponent<ObjectInfo>()?.objectRoot?.name}";
        // Children come depth-first with the root first. Body and the nested Door each get one box
        // pointing at Model. Wheel keeps its own collider and gets no ObjectInfo. Model and Group,
        // which have no mesh, get nothing.
        Assert.Equal(new[] { "Model:0:", "Body:1:Model", "Wheel:1:", "Group:0:", "Door:1:Model" },
            root.GetComponentsInChildren<Transform>().Select(t => Boxed(t.gameObject)));
    }

    [Fact]
    public void TestbedsLogTheirFailures()
    {
        using var h = new Harness();
        h.Until(() => h.Scene == "Onboarding", 10, "Onboarding");
        // Both testbeds sit on one object.
        new GameObject("Testbeds").AddComponent<BackendServiceTestbed>().gameObject.AddComponent<UserServiceTestbed>();
        // Until waits for both a failed action and a ConnectionError in the log before the checks.
        h.Until(() => h.Log.Contains("OnActionFailed") && h.Log.Contains("ConnectionError"), 15, "both outcomes");
        Assert.Contains("OnActionStarted LOG_IN", h.Log);
        // Logging in fails with code 404, "Unknown user" and BackendError, and no login succeeds.
        Assert.Contains("OnActionFailed LOG_IN 404 Unknown user BackendError", h.Log);
        Assert.DoesNotContain("OnLoggedIn", h.Log);
    }
}

/*
 * Each test opens its own Harness and enters a world with WorldTests.Enter. It then works only
 * through the harness's text commands and the screen text, except where a step reaches into scene
 * objects or private members by reflection. Selected builds the usual starting point: prims
 * created in a world and the last one selected in edit mode. Click turns a world position into the
 * pixel that a left click must hit. Pick stands for the texture and sound panels, and
 * MoveThroughServer for another user's editor. Assertions mostly read the single screen line each
 * object has, which carries its transform, outline, visibility, colour and audio state.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Unity.Netcode;
using UnityEngine;
using Xunit;

// Edit mode, texture and sound panels, object content and the camera, run from Init through the host example as a
// user would, and the rules they rest on.
public class EditingTests
{
    /// <summary>
    /// Finds the named WorldObject under the scene root called Objects. First throws when there is
    /// none, so a call after a deletion fails the test instead of returning null.
    /// </summary>
    static Transform Obj(string name) =>
        EngineHost.SceneRoots().First(g => g.name == "Objects").GetComponentsInChildren<WorldObject>().First(o => o.name == name).transform;

    /// <summary>
    /// Each object has one screen line starting with "object &lt;name&gt; at ". First throws once
    /// the object is gone, so absence is checked with Gone or Screen instead.
    /// </summary>
    static string Line(Harness h, string name) => h.Screen.Split('\n').First(l => l.StartsWith($"object {name} at "));

    // Enters Plaza as Alice, creates the prims from the primitives gallery (at one spot), enters edit mode and clicks the
    // last, the one a click there hits.
    static Transform Selected(Harness h, params string[] prims) => Selected(h, 15, prims);

    /// <summary>
    /// access is the level the log must report for the entering user before edit mode is tried. The
    /// short overload passes 15, and the test without delete rights passes 7.
    /// </summary>
    static Transform Selected(Harness h, int access, params string[] prims)
    {
        WorldTests.Enter(h);
        // Waiting for the ACCESS_CONTROL line makes sure the rights have arrived before the edit
        // key is pressed. The trailing newline keeps a level such as 1 from matching the start of
        // 15.
        h.Until(() => h.Log.Contains($"ACCESS_CONTROL access {access}\n"), 3, $"access {access}");
        h.Do("key toggleCreateMode");
        h.Shows("dropdown GalleryDropdown: Starter kit");
        h.Do("choose GalleryDropdown Primitives");
        // Each prim is chosen, then created with ActionButton. Its object line is awaited before
        // the next one is made.
        foreach (var prim in prims)
        {
            h.Do("click " + prim);
            h.Do("click ActionButton");
            h.Shows($"object {prim} at ");
        }
        h.Do("key toggleCreateMode");
        h.Do("key toggleEditMode");
        Assert.Contains("toast [info] Editing mode", h.Screen);
        // The Name field and the outline on the object's line confirm that the selection took hold
        // before the caller goes on.
        Click(h, Obj(prims[^1]));
        h.Shows($"field Name: \"{prims[^1]}\"");
        Assert.Contains(" outlined ", Line(h, prims[^1]));
        return Obj(prims[^1]);
    }

    // A left click in the 3D view where the camera shows the object's centre.
    static void Click(Harness h, Transform o)
    {
        var camera = Camera.main;
        // The offset to the object is turned into camera space: p.z is its depth in front of the
        // camera, p.x and p.y its sideways and upward offsets.
        Vector3 p = Quaternion.Inverse(camera.transform.rotation) * (o.position - camera.transform.position);
        // tan is the tangent of half the vertical field of view. Dividing by it maps the edge of
        // the view to ±1.
        float tan = (float)Math.Tan(camera.fieldOfView * Mathf.Deg2Rad / 2);
        // The horizontal extent is widened by the aspect ratio, then -1..1 is mapped onto
        // 0..width. For example p = (0, 0, 5) gives x = width / 2, the screen centre.
        float x = (p.x / p.z / (tan * Screen.width / Screen.height) + 1) / 2 * Screen.width;
        // The same mapping vertically. A positive p.y gives a larger y, so y counts up from the
        // bottom, as Unity screen positions do.
        float y = (p.y / p.z / tan + 1) / 2 * Screen.height;
        // Invariant formatting keeps a decimal point, not a comma, in the coordinates whatever the
        // current culture.
        h.Do(FormattableString.Invariant($"lclick {x} {y}"));
        // A short wait lets the click be handled in a frame before the caller reads the screen.
        h.Do("wait 0.05");
    }

    // The texture or sound preview opens its panel; picking the asset sets it on the selected object.
    static void Pick(Harness h, string preview, string panel, string asset)
    {
        h.Do("click " + preview);
        // Waiting for the asset's Name text means the panel has listed its assets before one is
        // clicked.
        h.Shows($"text Name: {asset} ");
        h.Do("click " + asset);
        // The half second lets the chosen asset be applied before the panel closes. Callers that
        // need an audio clip still poll for it afterwards.
        h.Do("wait 0.5");
        h.Do($"click {panel}/CloseButton");
    }

    [Fact]
    public void EditModeSelectsMovesAndChangesAnObject()
    {
        using var h = new Harness();
        var box = Selected(h, "Sphere", "Box");
        // Typed fields set values outright, then buttons and keys step them. MoveUp adds 0.1 to y,
        // RotateYP adds 5 degrees and SizeXP adds 0.1 to the x scale. The plain right and left
        // keys cancel, leaving the shifted step of 0.5.
        foreach (var line in new[] { "submit px 1", "submit py 2", "submit pz 3", "submit ry 45", "submit sy 2", "click MoveUp",
            "click RotateYP", "click SizeXP", "key objectTranslateRight", "key objectTranslateRight shift", "key objectTranslateLeft" })
            h.Do(line);
        h.Do("wait 0.05");
        // Traced: px 1 + 0.5 = 1.5, py 2 + 0.1 = 2.1, ry 45 + 5 = 50, scale x 1 + 0.1 = 1.1. The y
        // scale stays at the submitted 2.
        Assert.StartsWith("object Box at (1.5, 2.1, 3) rot (0, 50, 0) scale (1.1, 2, 1) outlined colour #FFFFFF", Line(h, "Box"));
        // The px field shows three decimals and follows the keyed move, not only what was
        // submitted.
        Assert.Contains("field px: \"1.500\"", h.Screen);

        // The first settings belong to the General tab. Those after "click Interactions" belong to
        // the Interactions tab.
        foreach (var line in new[] { "submit objectText Hello there", "toggle invisible on", "submit ColorHex #FF0000",
            "toggle loopPlayback on", "toggle audioAutoplay on", "slide volume 0.25", "type minDistance 3", "type maxDistance 20",
            "toggle collidable on", "click Interactions", "toggle contentOnInteraction on", "toggle contentOnProximity on",
            "submit contentOnProximityDistance 1.5", "toggle audioOnInteraction on", "toggle audioOnProximity on",
            "submit audioOnProximityDistance 1.25" })
            h.Do(line);
        // With the Interactions tab open, the General tab's transform fields are no longer on
        // screen.
        Assert.DoesNotContain("field px", h.Screen);
        // The invisible toggle shows as hidden, and the volume and loop settings appear on the
        // object line.
        Assert.Matches("object Box .* outlined hidden colour #FF0000 .* volume 0.25 loop", Line(h, "Box"));
        // With collidable on, the collider is solid rather than a trigger.
        Assert.False(box.GetComponent<Collider>().isTrigger);
        Assert.Equal((3f, 20f), (box.GetComponent<AudioSource>().minDistance, box.GetComponent<AudioSource>().maxDistance));
        // The submitted text reaches the WorldObject component itself, not only the field.
        Assert.Equal("Hello there", box.GetComponent<WorldObject>().objectText.Value.ToString());

        // Selecting the Sphere and then the box again shows that the Interactions settings were
        // stored on the box and reloaded into the panel. The Sphere shows them off.
        Click(h, Obj("Sphere"));
        h.Shows("toggle contentOnInteraction: off");
        Click(h, box);
        foreach (var shown in new[] { "toggle contentOnInteraction: on", "toggle contentOnProximity: on", "field contentOnProximityDistance: \"1.5\"",
            "toggle audioOnInteraction: on", "toggle audioOnProximity: on", "field audioOnProximityDistance: \"1.25\"" })
            h.Shows(shown, 1);
        h.Do("click General");
        // The same round trip on the General tab checks the general settings. The Sphere still
        // shows the defaults.
        Click(h, Obj("Sphere"));
        h.Shows("field ColorHex: \"#FFFFFF\"");
        Assert.Contains("toggle invisible: off", h.Screen);
        Click(h, box);
        foreach (var shown in new[] { "field objectText: \"Hello there\"", "toggle locked: off", "toggle invisible: on", "field ColorHex: \"#FF0000\"",
            "toggle loopPlayback: on", "toggle audioAutoplay: on", "slider volume: 0.25", "field minDistance: \"3\"", "field maxDistance: \"20\"",
            "toggle collidable: on" })
            h.Shows(shown, 1);

        // deleteObject acts on the selected box, whose screen line then goes away.
        h.Do("key deleteObject");
        h.Gone("object Box at ");
        // Closing the edit panel leaves edit mode: no tab buttons, no outline, and the editor
        // reports Idle.
        h.Do("click EditPanel/CloseButton");
        h.Gone("button General");
        Assert.DoesNotContain("outlined", h.Screen);
        Assert.Equal(ObjectEditor.EditMode.Idle, EngineHost.SceneRoots().First(g => g.name == "ObjectEditor").GetComponent<ObjectEditor>().GetEditMode());
    }

    [Fact]
    public void TextureAndSoundPanelsPickForTheSelectedObject()
    {
        using var h = new Harness();
        var box = Selected(h, "Box");
        // This is done by hand rather than with Pick so that the list can be checked: only
        // textures are listed, not the sound Beep or the model Cube.
        h.Do("click TexturePreview");
        h.Shows("text Name: Checker ");
        Assert.DoesNotContain("text Name: Beep", h.Screen);
        Assert.DoesNotContain("text Name: Cube", h.Screen);
        h.Do("click Checker");
        // The box keeps its white colour and gains the 4x4 Checker texture on its line.
        h.Shows("colour #FFFFFF texture 4x4");
        h.Do("click TexturePanel/CloseButton");
        h.Gone("text Name: Checker");

        Pick(h, "AudioPreview", "AudioPanel", "Beep");
        h.Until(() => box.GetComponent<AudioSource>().clip != null, 5, "clip");
        var wav = Path.Combine(Path.GetDirectoryName(BackendStandIn.BackendServer.DefaultDataFile), "files", "beep.wav");
        Assert.Equal(File.ReadAllBytes(wav), box.GetComponent<AudioSource>().clip.data);
        // The audio state on the object line starts stopped, and the play and stop buttons switch
        // it.
        Assert.Matches(" audio \\S+ stopped", Line(h, "Box"));
        h.Do("click OnAudioPlayButtonPressed");
        Assert.Matches(" audio \\S+ playing", Line(h, "Box"));
        h.Do("click OnAudioStopButtonPressed");
        Assert.Matches(" audio \\S+ stopped", Line(h, "Box"));
    }

    [Fact]
    public void ContentAndSoundOnClickAndOnProximity()
    {
        using var h = new Harness();
        var box = Selected(h, "Box");
        Pick(h, "AudioPreview", "AudioPanel", "Beep");
        h.Until(() => box.GetComponent<AudioSource>().clip != null, 5, "clip");
        // The text carries markup, which the content panel shows as plain "Hello there". After the
        // edit panel closes, a click on the box triggers the interactions.
        foreach (var line in new[] { "submit objectText Hello <b>there</b>", "click Interactions", "toggle contentOnInteraction on",
            "toggle audioOnInteraction on", "click EditPanel/CloseButton" })
            h.Do(line);
        Click(h, box);
        h.Shows("webview WebView: Hello there");
        Assert.Contains("text Title: Box", h.Screen);
        Assert.Matches(" audio \\S+ playing", Line(h, "Box"));
        h.Do("click ContentPanel/CloseButton");
        h.Gone("webview");

        // Edit mode is entered again to switch from click triggers to proximity triggers with
        // 2-unit zones. The text becomes a URL, which the webview later shows.
        h.Do("key toggleEditMode");
        Click(h, box);
        foreach (var line in new[] { "click General", "click OnAudioStopButtonPressed", "submit objectText https://example.org/plaza",
            "click Interactions", "toggle contentOnInteraction off", "toggle audioOnInteraction off", "toggle contentOnProximity on",
            "toggle audioOnProximity on", "submit contentOnProximityDistance 2", "submit audioOnProximityDistance 2", "click EditPanel/CloseButton" })
            h.Do(line);
        h.Do("wait 0.1");
        // Closing the panel with the new proximity settings does not by itself show content or
        // start the sound.
        Assert.DoesNotContain("webview", h.Screen);
        Assert.Matches(" audio \\S+ stopped", Line(h, "Box"));

        var player = GameObject.FindGameObjectWithTag("Player").transform;
        // The box is moved through the server to one unit along z from the player, inside both
        // 2-unit zones. by is given as the offset from the box's current position.
        MoveThroughServer(box, player.position + Vector3.forward - box.position);
        h.Shows("webview WebView: https://example.org/plaza");
        Assert.Matches(" audio \\S+ playing", Line(h, "Box"));
        Assert.Contains("Proximity zone enter, content, Box", h.Log);
        // Another 5 units along z puts the box 6 from the player, past both zones, and an exit is
        // logged for each.
        MoveThroughServer(box, Vector3.forward * 5);
        h.Until(() => h.Log.Contains("Proximity zone exit, content, Box") && h.Log.Contains("Proximity zone exit, audio, Box"), 1, "zones exited");
    }

    // As another user's editor would: the server's transform RPC.
    static void MoveThroughServer(Transform o, Vector3 by)
    {
        // TransformTargetServerRpc is private, so it is called by reflection. It gets the target,
        // the move given as by, an identity rotation and a zero vector.
        var editor = EngineHost.SceneRoots().First(g => g.name == "ObjectEditor").GetComponent<ObjectEditor>();
        typeof(ObjectEditor).GetMethod("TransformTargetServerRpc", BindingFlags.Instance | BindingFlags.NonPublic)
            .Invoke(editor, new object[] { (NetworkObjectReference)o.gameObject, by, Quaternion.identity, Vector3.zero });
    }

    [Fact]
    public void DragOrbitsScrollZoomsAndTheCameraEasesBack()
    {
        using var h = new Harness();
        WorldTests.Enter(h);
        // A zero scroll and a short wait let the camera settle. The settled camera line is what
        // later waits must return to.
        h.Do("scroll 0");
        h.Do("wait 0.2");
        var camera = Camera.main.transform;
        string rest = CameraLine(h);
        float Dist() => Vector3.Distance(camera.position, camera.parent.position);
        // The camera starts 3 units from its parent, the pivot, to two decimals.
        Assert.Equal(3f, Dist(), 2);

        // A horizontal drag orbits the camera so that it looks along +x from the -x side. After a
        // second it eases back to exactly the rest line.
        h.Do("drag 100 0");
        Assert.True(camera.forward.x > 0.3f && camera.position.x < -1f, CameraLine(h));
        h.Do("wait 1");
        Assert.Equal(rest, CameraLine(h));
        // A vertical drag tilts the camera to look down, and it also eases back.
        h.Do("drag 0 50");
        Assert.True(camera.forward.y < -0.5f, CameraLine(h));
        h.Do("wait 1");
        Assert.Equal(rest, CameraLine(h));

        // Each scroll moves the distance and the wait lets it arrive. 1 notch goes from 3 to 2.5,
        // and -4 notches add 4 × 2.5 / 5.5 ≈ 1.82, giving about 4.32. 20 notches end at 2 and -200
        // at 50, the bounds the distance is held to.
        foreach (var (notches, dist) in new[] { (1, 2.5f), (-4, 2.5f + 4 * 2.5f / 5.5f), (20, 2f), (-200, 50f) })
        {
            h.Do("scroll " + notches);
            h.Do("wait 1.1");
            Assert.Equal(dist, Dist(), 2);
        }

        // Pivot on the renderer (the player's skin, at its feet) with the player away from the origin.
        var control = camera.parent.parent.GetComponent<MADTPSControllerV5Camera>();
        // autoPivot is private and its enum type is not referenced here, so the value is parsed by
        // name and set by reflection.
        var logic = typeof(MADTPSControllerV5Camera).GetField("autoPivot", BindingFlags.Instance | BindingFlags.NonPublic);
        logic.SetValue(control, Enum.Parse(logic.FieldType, "RENDERER"));
        Example.Scenes.Set(control, "autoPivotRenderer", control.transform.parent.GetComponentInChildren<SkinnedMeshRenderer>());
        Example.Scenes.Set(control, "autoPivotHorizontal", true);
        // With the player's parent moved to (10, 2, 10), the pivot must follow it to within two
        // decimals.
        control.transform.parent.position = new Vector3(10, 2, 10);
        h.Do("wait 0.1");
        Assert.Equal(0f, Vector3.Distance(camera.parent.position, control.transform.parent.position), 2);
    }

    /// <summary>
    /// Takes everything from "camera at" to the end of that screen line, since the regex dot stops
    /// at a newline.
    /// </summary>
    static string CameraLine(Harness h) => Regex.Match(h.Screen, "camera at .*").Value;

    [Fact]
    public void ALockedObjectNeitherMovesNorIsDeleted()
    {
        using var h = new Harness();
        Selected(h, "Box");
        // With locked on, every typed, clicked and keyed change below, and the delete key, must
        // leave the object line as it was.
        h.Do("toggle locked on");
        string before = Line(h, "Box");
        foreach (var line in new[] { "submit px 5", "click MoveRight", "click RotateYP", "click SizeXP", "key objectTranslateRight", "key deleteObject" })
            h.Do(line);
        h.Do("wait 0.1");
        Assert.Equal(before, Line(h, "Box"));
        // Unlocking makes the same delete key work.
        h.Do("toggle locked off");
        h.Do("key deleteObject");
        h.Gone("object Box at ");
    }

    [Fact]
    public void AnEditorWithoutDeleteRightsMovesButDoesNotDelete()
    {
        // The data edit gives the first access entry level 7, which Selected waits to see. At that
        // level moving works, but deleting only shows an error toast.
        using var h = new Harness(data: d => d["access"][0]["access"] = 7);
        Selected(h, 7, "Box");
        string before = Line(h, "Box");
        h.Do("click MoveRight");
        h.Do("wait 0.05");
        Assert.NotEqual(before, Line(h, "Box"));
        h.Do("key deleteObject");
        Assert.Contains("toast [error] You do not have permission to delete Box", h.Screen);
        Assert.Contains("object Box at ", h.Screen);
    }

    [Fact]
    public void SelectingAModelShowsAndKeepsItsOwnSettings()
    {
        // An extra asset, Broken, is added to the first collection: typed as a binary glTF, but
        // its file is checker.png.
        using var h = new Harness(data: d => d["collections"][0]["assets"].AsArray().Add(JsonNode.Parse(
            "{\"assetID\": \"broken\", \"title\": \"Broken\", \"contentType\": \"model/gltf-binary\", \"assetURI\": \"checker.png\", \"previewURI\": \"preview.png\", \"scale\": 1.0}")));
        Selected(h, "Box");
        // The box's changed settings must not carry over. The Cube created next shows volume 1 and
        // a max distance of 500.
        h.Do("submit px 3");
        h.Do("slide volume 0.3");
        h.Do("key toggleEditMode");
        h.Do("key toggleCreateMode");
        h.Do("choose GalleryDropdown Starter kit");
        h.Do("click Cube");
        h.Do("click ActionButton");
        // The second ActionButton click, once the button reads Create, places the model.
        h.Shows("button ActionButton: Create");
        h.Do("click ActionButton");
        h.Shows("object Cube at ");
        // The model's collider appears only after it loads, so it is polled for before the Cube is
        // clicked.
        h.Until(() => Obj("Cube").GetComponent<Collider>() != null, 5, "model collider");
        h.Do("key toggleCreateMode");
        h.Do("key toggleEditMode");
        Click(h, Obj("Cube"));
        h.Shows("field Name: \"Cube\"");
        Assert.Contains("slider volume: 1", h.Screen);
        Assert.Contains("field maxDistance: \"500\"", h.Screen);
        Assert.Matches("object Cube .* outlined .*volume 1$", Line(h, "Cube"));
        Assert.Equal(500f, Obj("Cube").GetComponent<AudioSource>().maxDistance);
        Assert.NotNull(Obj("Cube").GetComponentInChildren<MeshRenderer>());
        Pick(h, "AudioPreview", "AudioPanel", "Beep");
        h.Until(() => Obj("Cube").GetComponent<AudioSource>().clip != null, 5, "model clip");

        // A model whose file is no glTF still gets a collider, so that it can be selected.
        h.Do("key toggleEditMode");
        h.Do("key toggleCreateMode");
        h.Do("click Broken");
        h.Do("click ActionButton");
        h.Shows("button ActionButton: Create");
        h.Do("click ActionButton");
        h.Shows("object Broken at ");
        h.Until(() => Obj("Broken").GetComponent<Collider>() != null, 5, "collider of a broken model");
    }

    [Fact]
    public void AVisitorIsRefusedEditMode()
    {
        using var h = new Harness();
        WorldTests.Enter(h, "bob");
        // Bob's level is 1. The trailing newline keeps a longer level such as 15 from matching.
        h.Until(() => h.Log.Contains("ACCESS_CONTROL access 1\n"), 3, "access 1");
        h.Do("key toggleEditMode");
        Assert.Contains("toast [error] You do not have permission to edit this world", h.Screen);
        Assert.DoesNotContain("button General", h.Screen);
        // The refusal logs no Editing mode, and the editor stays Idle.
        Assert.DoesNotContain("Editing mode", h.Log);
        Assert.Equal(ObjectEditor.EditMode.Idle, EngineHost.SceneRoots().First(g => g.name == "ObjectEditor").GetComponent<ObjectEditor>().GetEditMode());
    }
}

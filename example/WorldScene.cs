// Host example: the World scene and its prefabs (world UI with its seven panels, player, model object, prim object),
// built in code with the values each component reads, as the engine's editor would hold them.
using System.Globalization;
using System.Linq;
using System.Text;
using MADT.PlayerController;
using TMPro;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Vuplex.WebView;
using static Example.Scenes;

namespace Example
{
    public static class WorldScene
    {
        public static void World()
        {
            var camera = Obj("Main Camera", null, false);
            camera.tag = "MainCamera";
            camera.AddComponent<Camera>();
            camera.transform.position = new Vector3(0, 2, -3);
            var sun = Obj("Sun", null, false).AddComponent<Light>();
            sun.transform.rotation = Quaternion.Euler(50, -30, 0);
            RenderSettings.skybox = new Material(Shader.Find("Skybox/Procedural")) { name = "Skybox" };
            foreach (var device in new[] { "RightHand", "LeftHand", "Tablet/tablet" })
            {
                Resources.HostRegister(device, EngineHost.CreatePrefab(device));
            }

            var objects = Obj("Objects", null, false).transform;
            var interaction = Add<InteractionController>(Obj("InteractionController", null, false), ("objects", objects));
            var editorObject = Obj("ObjectEditor", null, false);
            editorObject.AddComponent<NetworkObject>();
            var editor = Add<ObjectEditor>(editorObject, ("objects", objects), ("modelObjectPrefab", ModelObject()),
                ("primObjectPrefab", PrimObject()));
            var environmentObject = Obj("EnvironmentEditor", null, false);
            environmentObject.AddComponent<NetworkObject>();
            var environment = Add<EnvironmentEditor>(environmentObject, ("lightsource", sun));
            environment.sunlightIntensity.Value = 1f;
            Add<WorldBootstrap>(Obj("WorldBootstrap", null, false), ("worldClientUIManagerPrefab", WorldUI()),
                ("interactionController", interaction), ("objectEditor", editor), ("environmentEditor", environment));
        }

        // The local player: WinstonWolfe over the third-person controller parts it removes in immersive mode.
        public static GameObject Player() => EngineHost.CreatePrefab("Player", root =>
        {
            root.tag = "Player";
            root.layer = 2; // Ignore Raycast: clicks in the 3D view reach the objects beyond the player
            root.AddComponent<NetworkObject>();
            root.AddComponent<TelroRiaCharacterController>();
            root.AddComponent<TelroRiaVirtualBodyBehaviourController>();
            root.AddComponent<MotionCommander>();
            root.AddComponent<ClientNetworkTransform>();
            var collider = root.AddComponent<BoxCollider>();
            collider.center = new Vector3(0, 1, 0);
            collider.size = new Vector3(0.5f, 2, 0.5f);
            Add<MADTPSControllerV5Camera>(Obj("CameraRig", root, false), ("autoPivotCollider", collider),
                ("autoPivotVertical", true), ("idlePitch", 20f), ("pitch", 20f), ("resetPitchOnMovement", true));

            var body = Obj("Body", root, false);
            var nameplate = Obj("Nameplate", body, false);
            nameplate.transform.localPosition = new Vector3(0, 2.3f, 0);
            var skin = Obj("Skin", body, false).AddComponent<SkinnedMeshRenderer>();
            skin.sharedMaterial = new Material(Shader.Find("Standard"));
            Add<VirtualBodyAppearance>(body, ("nameplate", Add<Billboard>(nameplate, ("textComponent", Label(nameplate, "Alias", "")))),
                ("skin", skin));
            Add<VirtualBodyBehaviour>(body, ("animator", body.AddComponent<Animator>()), ("speedParam", "Speed"), ("moveCorrection", 1f));

            var wolfe = Add<WinstonWolfe>(root, ("virtualBodyAppearance", body),
                ("inputActions", new InputActionAsset { name = "XRI Default Input Actions" }));
            foreach (var action in new[] { "headPositionAction", "headRotationAction", "headTrackingState", "rightHandPositionAction",
                "rightHandRotationAction", "rightHandTrackingState", "leftHandPositionAction", "leftHandRotationAction",
                "leftHandTrackingState", "rightHandTurnAction", "rightHandMoveAction", "rightHandTeleportAction" })
            {
                Set(wolfe, action, new InputActionProperty(InputActionReference.Create(new InputAction(action))));
            }
        });

        static GameObject ModelObject() => EngineHost.CreatePrefab("ModelObject", root =>
        {
            root.AddComponent<NetworkObject>();
            Audible(root.AddComponent<ModelObject>());
        });

        static GameObject PrimObject() => EngineHost.CreatePrefab("PrimObject", root =>
        {
            root.AddComponent<NetworkObject>();
            root.AddComponent<MeshFilter>();
            root.AddComponent<MeshRenderer>();
            Audible(root.AddComponent<PrimObject>());
        });

        // An object's audio settings start as its audio source's.
        static void Audible(WorldObject o)
        {
            o.gameObject.AddComponent<AudioSource>();
            o.volume.Value = 1f;
            o.audioMinDistance.Value = 1f;
            o.audioMaxDistance.Value = 500f;
        }

        // The world UI: its seven panels start inactive.
        static WorldClientUIManager WorldUI() => EngineHost.CreatePrefab("WorldUI", root =>
        {
            root.AddComponent<RectTransform>();
            root.AddComponent<WorldClientUIManager>();
            var grid = EngineHost.CreatePrefab("GridGallery", g =>
            {
                g.AddComponent<RectTransform>();
                g.SetActive(false); // a gallery shows once it is selected
            });
            var thumbnail = Thumbnail();

            var create = Panel(root, "CreatePanel");
            var createManager = Gallery<CreatePanelManager>(create, grid, thumbnail);
            Set(createManager, "title", Label(create, "Title", ""));
            Set(createManager, "description", Label(create, "Description", ""));
            Set(createManager, "homepage", Label(create, "Homepage", ""));
            Set(createManager, "actionButton", MakeButton(create, "ActionButton", "Create"));
            Set(createManager, "closeButton", MakeButton(create, "CloseButton", "Close"));

            var editPanel = Panel(root, "EditPanel"); // below the texture and audio panels it opens
            var texture = Panel(root, "TexturePanel");
            Set(Gallery<TexturePanelManager>(texture, grid, thumbnail), "actionButton", MakeButton(texture, "CloseButton", "Close"));
            var audio = Panel(root, "AudioPanel");
            Set(Gallery<AudiosourcePanelManager>(audio, grid, thumbnail), "actionButton", MakeButton(audio, "CloseButton", "Close"));
            EditPanel(editPanel, texture.GetComponent<TexturePanelManager>(), audio.GetComponent<AudiosourcePanelManager>());

            var content = Panel(root, "ContentPanel");
            Add<ObjectContentPanelManager>(content, ("title", Label(content, "Title", "")), ("text", Label(content, "Text", "")),
                ("web", Obj("WebView", content).AddComponent<CanvasWebViewPrefab>()), ("closeButton", MakeButton(content, "CloseButton", "Close")));

            var chat = Panel(root, "ChatPanel");
            var scroll = Obj("ChatScroll", chat).AddComponent<ScrollRect>();
            scroll.viewport = (RectTransform)Obj("Viewport", scroll.gameObject).transform;
            var messages = Label(scroll.viewport.gameObject, "Messages", "");
            scroll.content = (RectTransform)messages.transform;
            Add<ChatPanelManager>(chat, ("chatMessages", messages), ("textInput", Entry(chat, "ChatInput")), ("chatScrollView", scroll));

            var properties = Panel(root, "WorldPropertiesPanel");
            var sunlight = Obj("SunlightSlider", properties).AddComponent<Slider>();
            sunlight.maxValue = 2f;
            sunlight.value = 1f;
            Add<WorldPropertiesPanelManager>(properties, ("sunlightIntensity", sunlight), ("headlight", MakeToggle(properties, "HeadlightToggle", "Headlight")),
                ("actionButton", MakeButton(properties, "CloseButton", "Close")));
        }).GetComponent<WorldClientUIManager>();

        static GameObject Panel(GameObject parent, string name)
        {
            var panel = Obj(name, parent);
            panel.AddComponent<Image>();
            panel.SetActive(false);
            return panel;
        }

        // A gallery panel's dropdown, scroll view with its viewport, grid and thumbnail prefabs.
        static T Gallery<T>(GameObject panel, GameObject grid, GameObject thumbnail) where T : BaseAssetGalleryManager
        {
            var dropdown = Obj("GalleryDropdown", panel).AddComponent<TMP_Dropdown>();
            dropdown.captionText = Label(dropdown.gameObject, "Caption", "");
            var scroll = Obj("GalleryScroll", panel).AddComponent<ScrollRect>();
            scroll.viewport = (RectTransform)Obj("Viewport", scroll.gameObject).transform;
            return Add<T>(panel, ("galleriesDropdown", dropdown), ("galleryScrollView", scroll), ("gridGalleryPrefab", grid),
                ("thumbnailPrefab", thumbnail), ("loadingImage", new Texture2D(2, 2) { name = "Loading" }));
        }

        static GameObject Thumbnail() => EngineHost.CreatePrefab("AssetThumbnail", root =>
        {
            root.AddComponent<RectTransform>();
            var caption = Obj("Caption", root).AddComponent<Image>();
            Add<AssetThumbnailController>(root, ("image", Obj("Preview", root).AddComponent<RawImage>()),
                ("text", Label(caption.gameObject, "Name", "")), ("textBackground", caption), ("titleColor", Color.white),
                ("selectedColor", new Color(0.3f, 0.5f, 0.9f)), ("regularColor", new Color(0.2f, 0.2f, 0.2f)));
        });

        // The edit panel: general and interactions tabs with every field it reads, colour picker, previews and buttons.
        static void EditPanel(GameObject panel, TexturePanelManager texturePanel, AudiosourcePanelManager audioPanel)
        {
            var edit = panel.AddComponent<EditPanelManager>();
            var tabs = Obj("Tabs", panel);
            var panels = Obj("Panels", panel);
            var general = Obj("General", panels);
            var interactions = Obj("Interactions", panels);
            foreach (var tab in new[] { "General", "Interactions" })
            {
                var button = MakeButton(tabs, tab, tab);
                button.targetGraphic = button.GetComponent<Image>();
            }
            Set(edit, "tabs", tabs);
            Set(edit, "panels", panels);
            Set(edit, "actionButton", MakeButton(panel, "CloseButton", "Close"));
            Set(edit, "assetName", Entry(general, "Name"));
            Set(edit, "assetHyperlink", Label(general, "Hyperlink", ""));
            Set(edit, "assetOwner", Label(general, "Owner", ""));
            foreach (var field in new[] { "objectText", "px", "py", "pz", "rx", "ry", "rz", "sx", "sy", "sz", "minDistance", "maxDistance" })
                Set(edit, field, Entry(general, field));
            foreach (var toggle in new[] { "locked", "invisible", "collidable", "loopPlayback", "audioAutoplay" })
                Set(edit, toggle, MakeToggle(general, toggle, toggle));
            var volume = Obj("volume", general).AddComponent<Slider>();
            Set(edit, "volume", volume);
            var picker = Obj("ColorPicker", general).AddComponent<FlexibleColorPicker>();
            Add<ColorHex>(Entry(picker.gameObject, "ColorHex").gameObject, ("picker", picker));
            var texturePreview = Add<TexturePreviewController>(Obj("TexturePreview", general), ("texturePanel", texturePanel));
            Label(texturePreview.gameObject, "Label", "Texture...");
            var audioPreview = Add<AudiosourcePreviewController>(Obj("AudioPreview", general), ("audiosourcePanel", audioPanel));
            Label(audioPreview.gameObject, "Label", "Sound...");
            foreach (var method in new[] { "MoveRight", "MoveLeft", "MoveUp", "MoveDown", "MoveForward", "MoveBackwards",
                "RotateXP", "RotateXM", "RotateYP", "RotateYM", "RotateZP", "RotateZM", "SizeXP", "SizeXM", "SizeYP", "SizeYM",
                "SizeZP", "SizeZM", "OnAudioPlayButtonPressed", "OnAudioStopButtonPressed" })
            {
                Add<ClickCall>(MakeButton(general, method, method).gameObject, ("target", edit), ("method", method));
            }
            foreach (var toggle in new[] { "contentOnInteraction", "contentOnProximity", "audioOnInteraction", "audioOnProximity" })
                Set(edit, toggle, MakeToggle(interactions, toggle, toggle));
            Set(edit, "contentOnProximityDistance", Entry(interactions, "contentOnProximityDistance"));
            Set(edit, "audioOnProximityDistance", Entry(interactions, "audioOnProximityDistance"));
        }

        static TMP_InputField Entry(GameObject parent, string name)
        {
            var go = Obj(name, parent);
            go.AddComponent<Image>();
            return go.AddComponent<TMP_InputField>();
        }

        static Toggle MakeToggle(GameObject parent, string name, string label)
        {
            var go = Obj(name, parent);
            go.AddComponent<Image>();
            Label(go, "Label", label);
            return go.AddComponent<Toggle>();
        }

        // The screen dump's world part: the camera, the player and each object under the objects root.
        internal static string Dump()
        {
            var sb = new StringBuilder();
            var camera = Camera.main;
            if (camera != null)
                sb.Append($"camera at {V(camera.transform.position)} facing {V(camera.transform.forward)}\n");
            var player = GameObject.FindGameObjectWithTag("Player");
            if (player != null)
                sb.Append($"player at {V(player.transform.position)}\n");
            var objects = EngineHost.SceneRoots().FirstOrDefault(g => g.name == "Objects");
            for (int i = 0; objects != null && i < objects.transform.childCount; i++)
            {
                var o = objects.transform.GetChild(i);
                if (!o.gameObject.activeInHierarchy) continue;
                sb.Append($"object {o.name} at {V(o.position)} rot {V(o.eulerAngles)} scale {V(o.localScale)}")
                    .Append(o.GetComponent<Outline>() != null ? " outlined" : "").Append(o.GetComponent<MeshRenderer>()?.enabled == false ? " hidden" : "");
                var material = o.GetComponent<MeshRenderer>()?.sharedMaterial;
                if (material != null)
                    sb.Append($" colour {Hex(material.color)}").Append(material.mainTexture != null ? $" texture {material.mainTexture.width}x{material.mainTexture.height}" : "");
                var box = o.GetComponent<Collider>();
                if (box != null)
                    sb.Append($" collider {V(box.bounds.size)}");
                var audio = o.GetComponent<AudioSource>();
                if (audio != null)
                    sb.Append($" audio {(audio.clip != null ? audio.clip.name : "none")} {(audio.isPlaying ? "playing" : "stopped")} volume {N(audio.volume)}{(audio.loop ? " loop" : "")}");
                sb.Append('\n');
            }
            return sb.ToString();
        }

        static string N(float f) => f.ToString("0.##", CultureInfo.InvariantCulture);
        static string V(Vector3 v) => $"({N(v.x)}, {N(v.y)}, {N(v.z)})";
        static string Hex(Color c) => "#" + ColorUtility.ToHtmlStringRGB(c);
    }

    // The colour picker's hex entry: Enter picks the colour typed (#RRGGBB), as a pick in the picker does; otherwise it
    // shows the picker's colour.
    public sealed class ColorHex : MonoBehaviour
    {
        public FlexibleColorPicker picker;

        void Awake()
        {
            GetComponent<TMP_InputField>().onSubmit.AddListener(t =>
            {
                if (int.TryParse(t.TrimStart('#'), NumberStyles.HexNumber, null, out int v) && t.TrimStart('#').Length == 6)
                    picker.color = new Color((v >> 16 & 255) / 255f, (v >> 8 & 255) / 255f, (v & 255) / 255f);
            });
        }

        void OnEnable() => Update();

        void Update()
        {
            var field = GetComponent<TMP_InputField>();
            if (!field.isFocused) field.text = "#" + ColorUtility.ToHtmlStringRGB(picker.color);
        }
    }

    // The editor's persistent onClick call: each copy's button calls the named method of its target.
    public sealed class ClickCall : MonoBehaviour
    {
        public MonoBehaviour target;
        public string method;

        void Awake()
        {
            var call = target.GetType().GetMethod(method);
            GetComponent<Button>().onClick.AddListener(() => call.Invoke(target, null));
        }
    }
}

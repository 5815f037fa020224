/*
 * Drives an object-editing panel: it mirrors the properties of the object targeted by an
 * ObjectEditor into tabbed UI controls and sends each user change back through that editor. Awake
 * wires the fields, toggles, slider and color picker to ObjectEditor setters or to
 * TransformTarget, which is given deltas computed from typed absolute values or from fixed nudge
 * steps. While enabled the panel listens to the editor for target switches and to the target's
 * WorldObject for property changes, and each notification rebuilds the controls through UpdateUI.
 * Update keeps the nine transform fields current every frame, skipping whichever field has focus.
 * The objectEditor reference must be set before the component is enabled, because OnEnable uses it
 * at once.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.InputSystem;
using TMPro;
using Unity.Netcode;

public class EditPanelManager : MonoBehaviour, EditTargetListener, WorldObjectListener
{
    /// <summary>
    /// Tint for the tab button whose name matches the selected panel; inactiveTabColor tints every
    /// other tab button.
    /// </summary>
    private static Color activeTabColor = new Color(0.445443f, 0.4712658f, 0.51f);
    private static Color inactiveTabColor = new Color(0.2705882f, 0.2862745f, 0.3098039f);

    /// <summary>
    /// Every handler reads and writes the edited object through this editor, and OnEnable registers
    /// with it, so it must be assigned before the panel is enabled.
    /// </summary>
    [SerializeField]
    private ObjectEditor objectEditor;

    /// <summary>
    /// Wired in Start to OnActionButtonPressed, which toggles editing and closes the panel.
    /// </summary>
    [SerializeField]
    private Button actionButton;

    // Tabs
    [SerializeField]
    private GameObject tabs;

    // Panels
    [SerializeField]
    private GameObject panels;

    // General
    [SerializeField]
    private TMP_InputField assetName;
    [SerializeField]
    private TMP_Text assetHyperlink;
    [SerializeField]
    private TMP_Text assetOwner;
    [SerializeField]
    private TMP_InputField objectText;
    [SerializeField]
    private TMP_InputField px;
    [SerializeField]
    private TMP_InputField py;
    [SerializeField]
    private TMP_InputField pz;
    [SerializeField]
    private TMP_InputField rx;
    [SerializeField]
    private TMP_InputField ry;
    [SerializeField]
    private TMP_InputField rz;
    [SerializeField]
    private TMP_InputField sx;
    [SerializeField]
    private TMP_InputField sy;
    [SerializeField]
    private TMP_InputField sz;
    [SerializeField]
    private Toggle locked;
    [SerializeField]
    private Toggle invisible;
    [SerializeField]
    private Toggle loopPlayback;
    [SerializeField]
    private Toggle audioAutoplay;
    [SerializeField]
    private Slider volume;
    [SerializeField]
    private TMP_InputField maxDistance;
    [SerializeField]
    private TMP_InputField minDistance;
    [SerializeField]
    private Toggle collidable;

    // Interactions
    [SerializeField]
    private Toggle contentOnInteraction;
    [SerializeField]
    private Toggle contentOnProximity;
    [SerializeField]
    private TMP_InputField contentOnProximityDistance;
    [SerializeField]
    private Toggle audioOnInteraction;
    [SerializeField]
    private Toggle audioOnProximity;
    [SerializeField]
    private TMP_InputField audioOnProximityDistance;

    // Masks
    [SerializeField]
    private GameObject propertiesMask;
    [SerializeField]
    private GameObject transformMask;
    [SerializeField]
    private GameObject objectMask;
    [SerializeField]
    private GameObject shadingMask;
    [SerializeField]
    private GameObject audioMask; 
    [SerializeField]
    private GameObject collisionInteractionMask;
    [SerializeField]
    private GameObject contentInteractionMask;
    [SerializeField]
    private GameObject audioInteractionMask;

    /// <summary>
    /// Only swaps the reference; registering and unregistering with the editor happen in OnEnable
    /// and OnDisable, using whichever editor is assigned at that moment.
    /// </summary>
    public void SetObjectEditor(ObjectEditor objectEditor)
    {
        this.objectEditor = objectEditor;
    }

    /// <summary>
    /// Selects a tab by GameObject name, compared case-insensitively under the current culture: the
    /// matching button is tinted active, the rest inactive, and only the child of panels with the
    /// same name stays active. If no panel name matches, every panel is hidden.
    /// </summary>
    protected void SetActiveTab(string name)
    {
        Button[] tabButtons = tabs.GetComponentsInChildren<Button>();

        foreach (Button tabButton in tabButtons)
        {
            if (tabButton.name.Equals(name, StringComparison.CurrentCultureIgnoreCase))
                tabButton.image.color = activeTabColor;
            else
                tabButton.image.color = inactiveTabColor;

            // The panel pass sits inside the button loop, so it repeats once per button with the
            // same outcome; with no tab buttons under tabs, the panels keep their current state.
            for (int i = 0; i != panels.transform.childCount; i++)
            {
                GameObject panel = panels.transform.GetChild(i).gameObject;
                panel.SetActive(panel.name.Equals(name, StringComparison.CurrentCultureIgnoreCase));
            }
        }
    }

    protected void Awake()
    {
        // Opens on the panel and tab named general, matched the same way as in SetActiveTab.
        SetActiveTab("general");

        Button[] tabButtons = tabs.GetComponentsInChildren<Button>();

        foreach (Button tabButton in tabButtons)
        {
            // Each foreach iteration has its own tabButton variable in C#, so each listener
            // selects the tab named after its own button.
            tabButton.onClick.AddListener(() => SetActiveTab(tabButton.name));
        }

        // General

        px.onSubmit.AddListener((t) => {
            Debug.Log($"######### onSubmit {t}");
            // The field shows an absolute coordinate, but TransformTarget is given the difference
            // from the current position: with x at 2.5 and an entry of 4, the call receives (1.5,
            // 0, 0). Text that float.TryParse rejects under the current culture is ignored; py and
            // pz below work the same way on their own axes.
            if (float.TryParse(t, out float result))
                objectEditor.TransformTarget(new Vector3(result - objectEditor.GetTarget().position.x, 0.0f, 0.0f), Quaternion.identity, Vector3.zero);
        });

        py.onSubmit.AddListener((t) => {
            Debug.Log($"######### onSubmit {t}");
            if (float.TryParse(t, out float result))
                objectEditor.TransformTarget(new Vector3(0.0f, result - objectEditor.GetTarget().position.y, 0.0f), Quaternion.identity, Vector3.zero);
        });

        pz.onSubmit.AddListener((t) => {
            Debug.Log($"######### onSubmit {t}");
            if (float.TryParse(t, out float result))
                objectEditor.TransformTarget(new Vector3(0.0f, 0.0f, result - objectEditor.GetTarget().position.z), Quaternion.identity, Vector3.zero);
        });

        rx.onSubmit.AddListener((t) => {
            Debug.Log($"######### onSubmit {t}");
            // Rebuilds the wanted rotation from the current Euler angles with only x replaced,
            // then passes targetRot * inverse(currentRot), the rotation that turns the current
            // orientation into the wanted one when applied on the left. Since eulerAngles reads
            // back values between 0 and 360, y and z may afterwards show different but equivalent
            // angles.
            if (float.TryParse(t, out float result)) {
                var targetRot = Quaternion.Euler(result, objectEditor.GetTarget().rotation.eulerAngles.y, objectEditor.GetTarget().rotation.eulerAngles.z);
                var currentRot = objectEditor.GetTarget().rotation;
                objectEditor.TransformTarget(Vector3.zero, targetRot * Quaternion.Inverse(currentRot), Vector3.zero);
            }
        });

        // ry and rz follow the same pattern as rx, each replacing only its own Euler component.
        ry.onSubmit.AddListener((t) => {
            Debug.Log($"######### onSubmit {t}");
            if (float.TryParse(t, out float result)) {
                var targetRot = Quaternion.Euler(objectEditor.GetTarget().rotation.eulerAngles.x, result, objectEditor.GetTarget().rotation.eulerAngles.z);
                var currentRot = objectEditor.GetTarget().rotation;
                objectEditor.TransformTarget(Vector3.zero, targetRot * Quaternion.Inverse(currentRot), Vector3.zero);
            }
        });

        rz.onSubmit.AddListener((t) => {
            Debug.Log($"######### onSubmit {t}");
            if (float.TryParse(t, out float result)) {
                var targetRot = Quaternion.Euler(objectEditor.GetTarget().rotation.eulerAngles.x, objectEditor.GetTarget().rotation.eulerAngles.y, result);
                var currentRot = objectEditor.GetTarget().rotation;
                objectEditor.TransformTarget(Vector3.zero, targetRot * Quaternion.Inverse(currentRot), Vector3.zero);
            }
        });

        // Scale fields work like the position fields but against localScale: a local x scale of 1
        // and an entry of 3 passes a scale argument of (2, 0, 0).
        sx.onSubmit.AddListener((t) => {
            Debug.Log($"######### onSubmit {t}");
            if (float.TryParse(t, out float result))
                objectEditor.TransformTarget(Vector3.zero, Quaternion.identity, new Vector3(result - objectEditor.GetTarget().localScale.x, 0.0f, 0.0f));
        });

        sy.onSubmit.AddListener((t) => {
            Debug.Log($"######### onSubmit {t}");
            if (float.TryParse(t, out float result))
                objectEditor.TransformTarget(Vector3.zero, Quaternion.identity, new Vector3(0.0f, result - objectEditor.GetTarget().localScale.y, 0.0f));
        });

        sz.onSubmit.AddListener((t) => {
            Debug.Log($"######### onSubmit {t}");
            if (float.TryParse(t, out float result))
                objectEditor.TransformTarget(Vector3.zero, Quaternion.identity, new Vector3(0.0f, 0.0f, result - objectEditor.GetTarget().localScale.z));
        });

        // Both end-of-edit and submit forward the text, so it reaches the editor whether the user
        // presses Enter or moves focus away.
        objectText.onEndEdit.AddListener((t) => {
            Debug.Log($"######### onEndEdit {t}");
            objectEditor.SetTargetText(t);
        });

        objectText.onSubmit.AddListener((t) => {
            Debug.Log($"######### onSubmit {t}");
            objectEditor.SetTargetText(t);
        });

        locked.onValueChanged.AddListener((b) => {
            Debug.Log($"######### onValueChanged {b}");
            objectEditor.SetTargetLocked(b);
        });

        invisible.onValueChanged.AddListener((b) => {
            Debug.Log($"######### onValueChanged {b}");
            objectEditor.SetTargetInvisible(b);
        });

        // Passing true finds the picker even while its panel is inactive, which SetActiveTab makes
        // true of every panel but the selected one.
        var colorPicker = GetComponentInChildren<FlexibleColorPicker>(true);
        colorPicker.onColorChange.AddListener(SetTargetColor);

        loopPlayback.onValueChanged.AddListener((b) => {
            Debug.Log($"######### onValueChanged {b}");
            objectEditor.SetTargetLoopPlayback(b);
        });

        audioAutoplay.onValueChanged.AddListener((b) => {
            Debug.Log($"######### onValueChanged {b}");
            objectEditor.SetTargetAudioAutoplay(b);
        });

        volume.onValueChanged.AddListener((f) => {
            Debug.Log($"######### onValueChanged {f}");
            objectEditor.SetTargetVolume(f);
        });

        // Unlike the proximity distance fields, these listen on onValueChanged, so every keystroke
        // that leaves a parsable number is forwarded: typing 15 sends 1 and then 15.
        maxDistance.onValueChanged.AddListener((t) => {
            Debug.Log($"######### onValueChanged {t}");
            if (float.TryParse(t, out float result))
                objectEditor.SetTargetMaxDistance(result);
        });

        minDistance.onValueChanged.AddListener((t) => {
            Debug.Log($"######### onValueChanged {t}");
            if (float.TryParse(t, out float result))
                objectEditor.SetTargetMinDistance(result);
        });

        collidable.onValueChanged.AddListener((b) => {
            Debug.Log($"######### onValueChanged {b}");
            objectEditor.SetTargetCollidable(b);
        });

        // Interactions

        contentOnInteraction.onValueChanged.AddListener((b) => {
            Debug.Log($"######### onValueChanged {b}");
            objectEditor.SetTargetContentOnInteraction(b);
        });

        contentOnProximity.onValueChanged.AddListener((b) => {
            Debug.Log($"######### onValueChanged {b}");
            objectEditor.SetTargetContentOnProximity(b);
        });

        // Proximity distances are sent only on submit, and unparsable text is dropped without a
        // message to the user.
        contentOnProximityDistance.onSubmit.AddListener((t) => {
            Debug.Log($"######### onSubmit {t}");
            if (float.TryParse(t, out float result))
                objectEditor.SetTargetContentOnProximityDistance(result);
        });

        audioOnInteraction.onValueChanged.AddListener((b) => {
            Debug.Log($"######### onValueChanged {b}");
            objectEditor.SetTargetAudioOnInteraction(b);
        });

        audioOnProximity.onValueChanged.AddListener((b) => {
            Debug.Log($"######### onValueChanged {b}");
            objectEditor.SetTargetAudioOnProximity(b);
        });

        audioOnProximityDistance.onSubmit.AddListener((t) => {
            Debug.Log($"######### onSubmit {t}");
            if (float.TryParse(t, out float result))
                objectEditor.SetTargetAudioOnProximityDistance(result);
        });
    }

    /// <summary>
    /// Invoked through the WorldObject subscription made in OnEditTargetChanged; any property
    /// change rebuilds every control from scratch.
    /// </summary>
    public void OnWorldObjectChanged(WorldObject target)
    {
        Debug.Log("World object " + target.name + " changed");
        UpdateUI();
    }

    /// <summary>
    /// Fire-and-forget refresh for the editor's current target; a missing target becomes a null
    /// WorldObject, on which the overload below returns without touching the controls.
    /// </summary>
    public async void UpdateUI() {
        var target = objectEditor.GetTarget();
        await UpdateUI(target != null ? target.GetComponent<WorldObject>() : null);
    }

    /// <summary>
    /// Looks up the WorldObject on the given GameObject and refreshes from it.
    /// </summary>
    public async Awaitable UpdateUI(GameObject target) {
        await UpdateUI(target.GetComponent<WorldObject>());
    }

    /// <summary>
    /// Enables or disables the texture preview and color picker together; unlike Awake, these
    /// lookups only find components on active objects.
    /// </summary>
    protected void SetUIState(bool active) {
        var texturePreview = GetComponentInChildren<TexturePreviewController>();
        var colorPicker = GetComponentInChildren<FlexibleColorPicker>();
        colorPicker.enabled = active;
        texturePreview.enabled = active;
    }

    /// <summary>
    /// Copies every property from the WorldObject's networked variables into the controls. It
    /// contains no await, so the whole refresh finishes before the call returns.
    /// </summary>
    public async Awaitable UpdateUI(WorldObject target)
    {
        if (target == null)
            return;

        var texturePreview = GetComponentInChildren<TexturePreviewController>();
        var colorPicker = GetComponentInChildren<FlexibleColorPicker>(true);

        // Fallback values for each control; after the null check above, the branch below replaces
        // all of them, except that color stays white for targets that are not a PrimObject.
        var text = "";
        var locked = false;
        var invisible = false;
        var packaged = false;
        Color color = Color.white;
        var hyperlink = "";
        var owner = "";
        var loopPlayback = false;
        var audioAutoplay = false;
        var volume = 0.5f;
        var maxDistance = 10.0f;
        var minDistance = 2.0f;
        var collidable = false;
        var name = "";

        var contentOnInteraction = false;
        var contentOnProximity = false;
        var contentOnProximityDistance = 0.0f;

        var audioOnInteraction = false;
        var audioOnProximity = false;
        var audioOnProximityDistance = 0.0f;

        if (target != null) {
            text = target.objectText.Value.ToString();
            locked = target.locked.Value;
            invisible = target.invisible.Value;
            packaged = target.packaged.Value;
            // Only a PrimObject carries a color; any other WorldObject leaves the picker at white.
            color = (target as PrimObject)?.primColor.Value ?? color;
            hyperlink = target.hyperlink.Value.ToString();
            owner = target.owner.Value.ToString();
            loopPlayback = target.loopPlayback.Value;
            audioAutoplay = target.audioAutoplay.Value;
            volume = target.volume.Value;
            maxDistance = target.audioMaxDistance.Value;
            minDistance = target.audioMinDistance.Value;
            collidable = target.collidable.Value;
            name = target.objectName.Value.ToString();

            contentOnInteraction = target.contentOnInteraction.Value;
            contentOnProximity = target.contentOnProximity.Value;
            contentOnProximityDistance = target.contentOnProximityDistance.Value;
            
            audioOnInteraction = target.audioOnInteraction.Value;
            audioOnProximity = target.audioOnProximity.Value;
            audioOnProximityDistance = target.audioOnProximityDistance.Value;
        }

        colorPicker.SetColor(color);

        // A name of only whitespace trims to empty and falls back to the GameObject's name, so an
        // object named with spaces shows its scene name instead.
        name = name.Trim();
        if (name.Length == 0)
            name = target.name;
        
        assetName.text = name;
        assetHyperlink.text = hyperlink;
        assetOwner.text = owner;
        objectText.text = text;
        // Three decimals, the same format Update writes each frame, so both writers produce
        // identical text for the same value.
        this.px.text = target.transform.position.x.ToString("0.000");
        this.py.text = target.transform.position.y.ToString("0.000");
        this.pz.text = target.transform.position.z.ToString("0.000");
        this.rx.text = target.transform.rotation.eulerAngles.x.ToString("0.000");
        this.ry.text = target.transform.rotation.eulerAngles.y.ToString("0.000");
        this.rz.text = target.transform.rotation.eulerAngles.z.ToString("0.000");
        this.sx.text = target.transform.localScale.x.ToString("0.000");
        this.sy.text = target.transform.localScale.y.ToString("0.000");
        this.sz.text = target.transform.localScale.z.ToString("0.000");
        // Setting isOn, value or text here raises the onValueChanged listeners added in Awake
        // whenever the value differs, so a refresh can send the values it just read back through
        // the objectEditor setters.
        this.locked.isOn = locked;
        this.invisible.isOn = invisible;

        this.loopPlayback.isOn = loopPlayback;
        this.audioAutoplay.isOn = audioAutoplay;
        this.volume.value = volume;
        // Default float formatting here, not the three-decimal format of the transform fields.
        this.maxDistance.text = maxDistance.ToString();
        this.minDistance.text = minDistance.ToString();
        this.collidable.isOn = collidable;

        this.contentOnInteraction.isOn = contentOnInteraction;
        this.contentOnProximity.isOn = contentOnProximity;
        this.contentOnProximityDistance.text = contentOnProximityDistance.ToString();

        this.audioOnInteraction.isOn = audioOnInteraction;
        this.audioOnProximity.isOn = audioOnProximity;
        this.audioOnProximityDistance.text = audioOnProximityDistance.ToString();

        // Moving each caret to 0 makes long values show from their first character.
        this.px.caretPosition = this.py.caretPosition = this.pz.caretPosition = 0;
        this.rx.caretPosition = this.ry.caretPosition = this.rz.caretPosition = 0;
        this.sx.caretPosition = this.sy.caretPosition = this.sz.caretPosition = 0;
    }

    /// <summary>
    /// Moves the WorldObject subscription from the old target to the new one, then refreshes;
    /// either argument may be null, but a non-null target must carry a WorldObject component, as
    /// its GetComponent result is used directly.
    /// </summary>
    public void OnEditTargetChanged(GameObject newTarget, GameObject oldTarget)
    {
        var newTargetName = newTarget != null ? newTarget.name : "none";
        var oldTargetName = oldTarget != null ? oldTarget.name : "none";
        Debug.Log($"Target changed to {newTargetName} from {oldTargetName}");

        if (newTarget != null)
        {
            newTarget.GetComponent<WorldObject>().AddWorldObjectListener(this);
        }

        if (oldTarget != null)
        {
            oldTarget.GetComponent<WorldObject>().RemoveWorldObjectListener(this);
        }

        UpdateUI();
    }

    /// <summary>
    /// Refreshes before subscribing, so the controls show the current target as soon as the panel
    /// opens, and the editor then reports later target switches.
    /// </summary>
    public void OnEnable()
    {
        UpdateUI();
        objectEditor.AddEditTargetListener(this);
    }

    /// <summary>
    /// Stops edit-target notifications while the panel is hidden.
    /// </summary>
    public void OnDisable()
    {
        objectEditor.RemoveEditTargetListener(this);
    }

    /// <summary>
    /// Wires the action button once; Start runs only the first time the component is enabled.
    /// </summary>
    protected void Start() {
        actionButton.onClick.AddListener(OnActionButtonPressed);
    }

    /// <summary>
    /// Overwrites each transform field every frame from the target's world position, world Euler
    /// rotation and local scale, except the field holding focus, so typing is not replaced
    /// mid-edit. With no target all nine fields are cleared.
    /// </summary>
    protected void Update()
    {
        if (objectEditor.GetTarget() != null)
        {
            if (!px.isFocused)
                px.text = objectEditor.GetTarget().position.x.ToString("0.000");
            if (!py.isFocused)
                py.text = objectEditor.GetTarget().position.y.ToString("0.000");
            if (!pz.isFocused)
                pz.text = objectEditor.GetTarget().position.z.ToString("0.000");
            if (!rx.isFocused) 
                rx.text = objectEditor.GetTarget().rotation.eulerAngles.x.ToString("0.000");
            if (!ry.isFocused)
                ry.text = objectEditor.GetTarget().rotation.eulerAngles.y.ToString("0.000");
            if (!rz.isFocused)
                rz.text = objectEditor.GetTarget().rotation.eulerAngles.z.ToString("0.000");
            if (!sx.isFocused)
                sx.text = objectEditor.GetTarget().localScale.x.ToString("0.000");
            if (!sy.isFocused)
                sy.text = objectEditor.GetTarget().localScale.y.ToString("0.000");
            if (!sz.isFocused)
                sz.text = objectEditor.GetTarget().localScale.z.ToString("0.000");
        }
        else
        {
            px.text = "";
            py.text = "";
            pz.text = "";
            rx.text = "";
            ry.text = "";
            rz.text = "";
            sx.text = "";
            sy.text = "";
            sz.text = "";
        }
    }

    /// <summary>
    /// Plays the AudioSource on the current target; does nothing without a target, and a target
    /// needs an AudioSource component for this to work.
    /// </summary>
    public void OnAudioPlayButtonPressed() {
        var target = objectEditor.GetTarget();
        if (target != null) {
            var audioSource = target.GetComponent<AudioSource>();
            audioSource.Play();
        }
    }

    /// <summary>
    /// Stops the target's AudioSource, with the same conditions as the play button.
    /// </summary>
    public void OnAudioStopButtonPressed() {
        var target = objectEditor.GetTarget();
        if (target != null) {
            var audioSource = target.GetComponent<AudioSource>();
            audioSource.Stop();
        }
    }

    /// <summary>
    /// Hands control to the editor's editing toggle and hides this panel, which triggers OnDisable
    /// and drops the edit-target subscription.
    /// </summary>
    protected void OnActionButtonPressed()
    {
        objectEditor.ToggleEditing();

        gameObject.SetActive(false);
    }

    /// <summary>
    /// Nudge buttons move the target along one axis by 0.1, or by 0.5 while Left Shift is held,
    /// read through the legacy Input class; MoveRight with Shift passes (0.5, 0, 0) as translation.
    /// </summary>
    public void MoveRight()
    {
        var delta = new Vector3(Input.GetKey(KeyCode.LeftShift) ? 0.5f : 0.1f, 0.0f, 0.0f);
        objectEditor.TransformTarget(delta, Quaternion.identity, Vector3.zero);
    }

    public void MoveLeft()
    {
        var delta = new Vector3(Input.GetKey(KeyCode.LeftShift) ? -0.5f : -0.1f, 0.0f, 0.0f);
        objectEditor.TransformTarget(delta, Quaternion.identity, Vector3.zero);
    }

    public void MoveUp()
    {
        var delta = new Vector3(0.0f, Input.GetKey(KeyCode.LeftShift) ? 0.5f : 0.1f, 0.0f);
        objectEditor.TransformTarget(delta, Quaternion.identity, Vector3.zero);
    }

    public void MoveDown()
    {
        var delta = new Vector3(0.0f, Input.GetKey(KeyCode.LeftShift) ? -0.5f : -0.1f, 0.0f);
        objectEditor.TransformTarget(delta, Quaternion.identity, Vector3.zero);
    }

    public void MoveForward()
    {
        var delta = new Vector3(0.0f, 0.0f, Input.GetKey(KeyCode.LeftShift) ? 0.5f : 0.1f);
        objectEditor.TransformTarget(delta, Quaternion.identity, Vector3.zero);
    }

    public void MoveBackwards()
    {
        var delta = new Vector3(0.0f, 0.0f, Input.GetKey(KeyCode.LeftShift) ? -0.5f : -0.1f);
        objectEditor.TransformTarget(delta, Quaternion.identity, Vector3.zero);
    }

    /// <summary>
    /// Rotation buttons turn the target by 5 degrees, or 45 with Left Shift, about its own right,
    /// up or forward direction, so the axis follows the object's current orientation. Each needs a
    /// current target, as GetTarget's result is used directly.
    /// </summary>
    public void RotateXP()
    {
        var delta = Quaternion.AngleAxis(Input.GetKey(KeyCode.LeftShift) ? 45 : 5, objectEditor.GetTarget().right);
        objectEditor.TransformTarget(Vector3.zero, delta, Vector3.zero);
    }

    public void RotateXM()
    {
        var delta = Quaternion.AngleAxis(Input.GetKey(KeyCode.LeftShift) ? -45 : -5, objectEditor.GetTarget().right);
        objectEditor.TransformTarget(Vector3.zero, delta, Vector3.zero);
    }

    public void RotateYP()
    {
        var delta = Quaternion.AngleAxis(Input.GetKey(KeyCode.LeftShift) ? 45 : 5, objectEditor.GetTarget().up);
        objectEditor.TransformTarget(Vector3.zero, delta, Vector3.zero);
    }

    public void RotateYM()
    {
        var delta = Quaternion.AngleAxis(Input.GetKey(KeyCode.LeftShift) ? -45 : -5, objectEditor.GetTarget().up);
        objectEditor.TransformTarget(Vector3.zero, delta, Vector3.zero);
    }

    public void RotateZP()
    {
        var delta = Quaternion.AngleAxis(Input.GetKey(KeyCode.LeftShift) ? 45 : 5, objectEditor.GetTarget().forward);
        objectEditor.TransformTarget(Vector3.zero, delta, Vector3.zero);
    }

    public void RotateZM()
    {
        var delta = Quaternion.AngleAxis(Input.GetKey(KeyCode.LeftShift) ? -45 : -5, objectEditor.GetTarget().forward);
        objectEditor.TransformTarget(Vector3.zero, delta, Vector3.zero);
    }

    /// <summary>
    /// Size buttons change one scale component by 0.1, or 0.5 with Left Shift, through
    /// TransformTarget's third argument; SizeXM without Shift passes (-0.1, 0, 0).
    /// </summary>
    public void SizeXP()
    {
        var delta = new Vector3(Input.GetKey(KeyCode.LeftShift) ? 0.5f : 0.1f, 0.0f, 0.0f);
        objectEditor.TransformTarget(Vector3.zero, Quaternion.identity, delta);
    }

    public void SizeXM()
    {
        var delta = new Vector3(Input.GetKey(KeyCode.LeftShift) ? -0.5f : -0.1f, 0.0f, 0.0f);
        objectEditor.TransformTarget(Vector3.zero, Quaternion.identity, delta);
    }

    public void SizeYP()
    {
        var delta = new Vector3(0.0f, Input.GetKey(KeyCode.LeftShift) ? 0.5f : 0.1f, 0.0f);
        objectEditor.TransformTarget(Vector3.zero, Quaternion.identity, delta);
    }

    public void SizeYM()
    {
        var delta = new Vector3(0.0f, Input.GetKey(KeyCode.LeftShift) ? -0.5f : -0.1f, 0.0f);
        objectEditor.TransformTarget(Vector3.zero, Quaternion.identity, delta);
    }

    public void SizeZP()
    {
        var delta = new Vector3(0.0f, 0.0f, Input.GetKey(KeyCode.LeftShift) ? 0.5f : 0.1f);
        objectEditor.TransformTarget(Vector3.zero, Quaternion.identity, delta);
    }

    public void SizeZM()
    {
        var delta = new Vector3(0.0f, 0.0f, Input.GetKey(KeyCode.LeftShift) ? -0.5f : -0.1f);
        objectEditor.TransformTarget(Vector3.zero, Quaternion.identity, delta);
    }

    /// <summary>
    /// Color picker callback; when the editor returns false the UI is refreshed, which resets the
    /// picker to the object's stored color, or white for targets that are not a PrimObject, unless
    /// there is no target.
    /// </summary>
    public void SetTargetColor(Color color)
    {
        Debug.Log($"{color}");
        if (!objectEditor.SetTargetColor(color))
            UpdateUI();
    }

    /// <summary>
    /// Interaction, approach and distancing events need no response from this panel, so these
    /// handlers are empty.
    /// </summary>
    public void OnObjectInteracted(GameObject o, bool isEditing) {}
    public void OnObjectApproached(GameObject o, bool isEditing) {}
    public void OnObjectDistanced(GameObject o, bool isEditing) {}
}

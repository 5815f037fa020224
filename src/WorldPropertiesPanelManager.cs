/*
 * Panel for the world's sunlight intensity. Slider changes go to the EnvironmentEditor, and editor
 * changes come back through the listener while the panel is enabled. The headlight toggle only
 * logs, and the action button hides the panel.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;

public class WorldPropertiesPanelManager: MonoBehaviour, EnvironmentListener {
    [SerializeField] private EnvironmentEditor environmentEditor;
    [SerializeField] private Slider sunlightIntensity;
    [SerializeField] private Toggle headlight;
    [SerializeField] private Button actionButton;

    public void SetEnvironmentEditor(EnvironmentEditor environmentEditor) {
        this.environmentEditor = environmentEditor;
    }
    
    protected void Awake()
    {
        headlight.onValueChanged.AddListener((bool b) => {
            Debug.Log($"######### onValueChanged {b}");
        });

        sunlightIntensity.onValueChanged.AddListener((float f) => {
            Debug.Log($"######### onValueChanged {f}");
            environmentEditor.SetWorldSunlightIntensity(f);
        });
    }


    public void UpdateUI() {
        // Setting the slider raises onValueChanged when the value differs, which sends the same
        // intensity back through SetWorldSunlightIntensity.
        sunlightIntensity.value = environmentEditor.sunlightIntensity.Value;
        
        actionButton.enabled = true;
    }
    
    /// <summary>
    /// Needs environmentEditor set before the panel becomes active. Registration is paired with
    /// removal in OnDisable.
    /// </summary>
    public void OnEnable() {
        UpdateUI();
        environmentEditor.AddEnvironmentListener(this);
    }

    public void OnDisable() {
        environmentEditor.RemoveEnvironmentListener(this);
    }

    protected void Start() {
        actionButton.onClick.AddListener(OnActionButtonPressed);
    }
    
    protected void Update() {
    }

    protected void OnActionButtonPressed() {
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Ignores the argument and re-reads the intensity from the editor.
    /// </summary>
    public void OnEnvironmentChanged(float sunlightIntensity) {
        UpdateUI();
    }
}

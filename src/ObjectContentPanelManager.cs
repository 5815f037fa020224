/*
 * Shows a panel with an object's name and its text content in a web view. Selection and "content"
 * proximity-zone callbacks only store the text and activate the panel. Update loads the text once
 * the web view is initialized: as a URL when it starts with "http" (any case), as HTML otherwise.
 * It then clears the text so it loads once. Closing hides the panel and loads empty HTML.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Vuplex.WebView;

public class ObjectContentPanelManager: MonoBehaviour, IObjectInteractionListener
{
    [SerializeField] public ObjectEditor objectEditor;
    [SerializeField] private TMP_Text title;
    [SerializeField] private TMP_Text text;
    [SerializeField] private CanvasWebViewPrefab web;
    [SerializeField] private Button closeButton;

    protected void Awake()
    {
        closeButton.enabled = true;
    }

    protected void Start()
    {
        closeButton.onClick.AddListener(OnCloseButtonPressed);
    }

    protected void OnCloseButtonPressed() {
        gameObject.SetActive(false);
        // Replaces the shown page with empty HTML, so the previous content is not visible when the
        // panel next opens.
        web.WebView.LoadHtml("");
    }

    public void OnEditTargetChanged(GameObject newTarget, GameObject oldTarget)
    {
    }
    
    /// <summary>
    /// Content waiting to be loaded; null means nothing is pending. It stays set across frames
    /// until the web view reports it is initialized.
    /// </summary>
    string content = null;
    
    public void Update()
    {
        if (web.WebView.IsInitialized) 
        {
            if (content != null) {
                if (content.StartsWith("http", StringComparison.OrdinalIgnoreCase)) {
                    web.WebView.LoadUrl(content);
                } else {
                    web.WebView.LoadHtml(content);    
                }
                content = null;
            }
        }
    }

    public void OnObjectSelected(WorldObject o)
    {
        // A null selection closes the panel instead of showing content.
        if (o == null) {
            gameObject.SetActive(false);
            return;
        }
        
        // Content opens on selection only when the editor is neither creating nor editing, so
        // clicks made while editing don't pop up the panel.
        if (objectEditor.GetCreateMode() == ObjectEditor.CreateMode.Idle &&
            objectEditor.GetEditMode() == ObjectEditor.EditMode.Idle
        ) {
            var worldObject = o.GetComponent<WorldObject>();
            if (worldObject.contentOnInteraction.Value) {
                title.text = o.name;
                content = worldObject.objectText.Value.ToString();
                gameObject.SetActive(true);
            }
        }
    }

    public void OnObjectProximityZoneEntered(WorldObject o, ProximityZone zone)
    {
        // Unlike selection, this checks only edit mode, not create mode, and reacts only to zones
        // tagged "content".
        if (objectEditor.GetEditMode() == ObjectEditor.EditMode.Idle &&
            zone.tag == "content"
        ) {
            var worldObject = o.GetComponent<WorldObject>();
            if (worldObject.contentOnProximity.Value) {
                title.text = o.name;
                content = worldObject.objectText.Value.ToString();
                gameObject.SetActive(true);
            }
        }
    }

    public void OnObjectProximityZoneExited(WorldObject o, ProximityZone zone)
    {
    }
}

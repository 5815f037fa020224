/*
 * Gallery panel that lists only audio assets and, when one is selected, hands its asset URI, asset
 * ID and collection URI to the object editor; its action button simply hides the panel.
 */
using static BackendAPI.Contract;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using TMPro;
using Newtonsoft.Json;

public class AudiosourcePanelManager : BaseAssetGalleryManager
{
    [SerializeField]
    private ObjectEditor objectEditor;

    [SerializeField]
    private Button actionButton;

    public void SetObjectEditor(ObjectEditor objectEditor)
    {
        this.objectEditor = objectEditor;
    }

    protected void Awake()
    {
        actionButton.onClick.AddListener(() =>
        {
            gameObject.SetActive(false);
        });

        actionButton.enabled = true;
    }

    /// <summary>
    /// This is a case-sensitive prefix test: "audio/wav" passes and "image/png" is filtered out.
    /// </summary>
    protected override bool FilterContentType(string contentType)
    {
        return contentType.StartsWith("audio");
    }

    protected void OnActionButtonPressed()
    {
    }

    protected override void OnDeselected(AssetThumbnailController thumbnail)
    {
    }

    protected override void OnSelected(AssetThumbnailController thumbnail)
    {
        Debug.Log("AUDIOSOURCE_PANEL SELECTED " + thumbnail.GetTitle() + " " + thumbnail.GetAssetID() + " " + thumbnail.GetCollectionURI());

        // objectEditor must be assigned in the inspector or through SetObjectEditor before any
        // selection happens.
        objectEditor.SetTargetAudiosourceURL(thumbnail.GetAssetURI(), thumbnail.GetAssetID(), thumbnail.GetCollectionURI());
    }
}

/*
 * Gallery panel that keeps only assets whose content type begins with "image". Selecting a
 * thumbnail sends its asset URI, asset ID and collection URI to the object editor as the target
 * texture. The action button just hides the panel. The editor comes from the inspector or from
 * SetObjectEditor.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class TexturePanelManager: BaseAssetGalleryManager {
    [SerializeField] private ObjectEditor objectEditor;
    [SerializeField] private Button actionButton;
    
    public void SetObjectEditor(ObjectEditor objectEditor) {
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

    override protected bool FilterContentType(string contentType) {
        // For example, "image/png" is kept and "audio/wav" is filtered out.
        return contentType.StartsWith("image");
    }

    protected void OnActionButtonPressed() {
    }

    override protected void OnDeselected(AssetThumbnailController thumbnail) {
    }

    override protected void OnSelected(AssetThumbnailController thumbnail) {
        Debug.Log(
            "TEXTURE_PANEL SELECTED " + thumbnail.GetTitle() + " " +
            thumbnail.GetAssetID() + " " + thumbnail.GetCollectionURI());
        objectEditor.SetTargetTexture(
            thumbnail.GetAssetURI(),
            thumbnail.GetAssetID(), thumbnail.GetCollectionURI());
    }
}

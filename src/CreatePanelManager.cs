/*
 * Drives a gallery panel that lists model assets plus three built-in primitives and lets the user
 * create the selected one in the scene through the ObjectEditor, or import it first if it is not
 * yet available. Selecting a thumbnail fills the title, description and homepage and labels the
 * action button "Create" or "Import" by availability; deselecting clears them. For an unavailable
 * asset, pressing the button disables it, fetches the asset through the resource cache with the
 * user's token, and an import listener refreshes the thumbnail on completion or failure before the
 * label is recomputed.
 */
using System;
using System.Threading.Tasks;
using com.jalbero.jm.unity.resource;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class CreatePanelManager : BaseAssetGalleryManager 
{

    [SerializeField] private ObjectEditor objectEditor;
    
    [SerializeField] private TMP_Text title;
    [SerializeField] private TMP_Text description;
    [SerializeField] private TMP_Text homepage;

    [SerializeField] private Button actionButton;
    [SerializeField] private Button closeButton;

    public void SetObjectEditor(ObjectEditor objectEditor) {
        this.objectEditor = objectEditor;
    }
    
    protected void Awake() {
        // The action button stays disabled until a thumbnail is selected.
        actionButton.enabled = false;
        closeButton.enabled = true;
    }

    protected override void Start() {
        base.Start();
        actionButton.onClick.AddListener(OnActionButtonPressed);
        closeButton.onClick.AddListener(OnCloseButtonPressed);
    }

    protected void OnCloseButtonPressed() {
        gameObject.SetActive(false);
    }

    protected override bool FilterContentType(string contentType) {
        // Only content types beginning with "model", such as "model/gltf-binary", pass; a null
        // contentType would throw.
        return contentType.StartsWith("model");
    }

    protected async override Task RefreshThumbnailsAsync() {
        
        // The base galleries are built before the Primitives gallery is added.
        await base.RefreshThumbnailsAsync();
        
        // Primitive shapes
        
        GameObject primsGallery = AddGallery("Primitives");
        // These "prim/..." content types must match the strings checked in OnActionButtonPressed,
        // or the primitive cannot be created; scale is 1.0.
        AddThumbnail("Box", "A rectangular cuboid that can be positioned, rotated, scaled, coloured and textured.", "prim/box", null, null, null, null, null, 1.0f, primsGallery.transform, OnThumbnailClick,
            Resources.Load<Texture2D>("Prims/Thumbs/prim-cube"), "AssetThumbnail");
        AddThumbnail("Sphere", "A sphere that can be positioned, rotated, scaled, coloured and textured.", "prim/sphere", null, null, null, null, null, 1.0f, primsGallery.transform, OnThumbnailClick,
            Resources.Load<Texture2D>("Prims/Thumbs/prim-sphere"), "AssetThumbnail");
        AddThumbnail("Cylinder", "A cylinder that can be positioned, rotated, scaled, coloured and textured.", "prim/cylinder", null, null, null, null, null, 1.0f, primsGallery.transform, OnThumbnailClick,
            Resources.Load<Texture2D>("Prims/Thumbs/prim-cylinder"), "AssetThumbnail");
        
    }
    
    protected async void OnActionButtonPressed() {

        if (GetSelectedThumbnail() == null) return;

        AssetThumbnailController thumbnail = GetSelectedThumbnail();
        
        if (thumbnail.IsAvailable()) {

            string ct = thumbnail.GetContentType();
            
            Debug.Log("CREATE_PANEL CREATE " + thumbnail.GetTitle() + " " + ct );
            
            // Only the two glTF types spawn models; image types and any other content type fall
            // through and nothing is created.
            if (ct == "model/gltf-binary" || ct == "model/gltf+json") {
                objectEditor.SpawnModel(thumbnail.GetAssetURI(), thumbnail.GetTitle(), "", thumbnail.GetScale());
            }
            else if (ct == "image/jpeg" || ct == "image/png") {
                // Images are not spawned from this panel.
            }
            else if (ct == "prim/box") {
                // Primitives pass the collection URI and asset ID instead of an asset URI and
                // scale.
                objectEditor.SpawnPrim(PrimitiveType.Cube, thumbnail.GetTitle(), "", thumbnail.GetCollectionURI(), thumbnail.GetAssetID());
            }
            else if (ct == "prim/sphere") {
                objectEditor.SpawnPrim(PrimitiveType.Sphere, thumbnail.GetTitle(), "", thumbnail.GetCollectionURI(), thumbnail.GetAssetID());
            }
            else if (ct == "prim/cylinder") {
                objectEditor.SpawnPrim(PrimitiveType.Cylinder, thumbnail.GetTitle(), "", thumbnail.GetCollectionURI(), thumbnail.GetAssetID());
            }
            
        }
        else {

            // Disabling the button during the await stops a second press from starting another
            // import.
            actionButton.enabled = false;

            Uri assetUri = new Uri(thumbnail.GetAssetURI());
            string token = ClientServices.Get().User().GetToken();
            // The listener refreshes the thumbnail when the download completes or fails, which can
            // change IsAvailable and so the label set below.
            await ClientServices.Get().ResourceCache().GetResourceURI(assetUri, token, new AssetImportListener(thumbnail));

            Debug.Log("CREATE_PANEL CREATE IMPORTED " + thumbnail.GetTitle());
            
            // This reads the current selection, which may no longer be the imported thumbnail if
            // the user picked another one during the import.
            RefreshActionButton();
            actionButton.enabled = true;
            
        }

    }
    
    protected override void OnSelected(AssetThumbnailController thumbnail) {
        
        Debug.Log("CREATE_PANEL SELECT_ITEM " + (thumbnail!=null ? thumbnail.GetTitle() : "none"));
        
        title.text = thumbnail.GetTitle();
        // A missing description shows a placeholder; the homepage is assigned as it is.
        description.text = thumbnail.GetDescription() ?? "(no description)";
        homepage.text = thumbnail.GetHomepageURL();
        
        RefreshActionButton();
        
        actionButton.enabled = true;

    }

    protected void RefreshActionButton() {
        AssetThumbnailController thumb = GetSelectedThumbnail();
        // No selection is treated like an available asset, so the label falls back to "Create".
        if (thumb == null || thumb.IsAvailable()) {
            actionButton.GetComponentInChildren<TMP_Text>().text = "Create";
        }
        else {
            actionButton.GetComponentInChildren<TMP_Text>().text = "Import";
        }
    }

    protected override void OnDeselected(AssetThumbnailController thumb) {
        actionButton.enabled = false;
        actionButton.GetComponentInChildren<TMP_Text>().text = "Create";
        title.text = "";
        description.text = "";
        homepage.text = "";
        actionButton.enabled = false;
    }

    /// <summary>
    /// Only completion and failure act: both refresh the thumbnail so its availability is re-read,
    /// while progress and queued events are ignored.
    /// </summary>
    private class AssetImportListener : ResourceCache2.ResourceCacheListener {

        private readonly AssetThumbnailController thumbnail;
        
        public AssetImportListener(AssetThumbnailController thumbnail) {
            this.thumbnail = thumbnail;
        }

        public async void OnDownloadCompleted(Uri uri) {
            await thumbnail.Refresh();
        }

        public async void OnDownloadFailed(Uri uri) {
            await thumbnail.Refresh();
        }

        public void OnDownloadProgress(Uri uri, long dltotal, long dlnow) {
        }

        public void OnDownloadQueued(Uri uri, long dltotal) {
        }
        
    }

}

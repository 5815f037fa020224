/*
 * Shared gallery logic for asset pickers. RefreshThumbnailsAsync fetches the collection list from
 * the backend, then each collection's assets, and builds one grid per collection with a tile for
 * every asset the subclass's FilterContentType accepts. Galleries are tracked by collection name
 * in a dictionary and mirrored as dropdown options. The dropdown switches which grid is active and
 * scrollable. Tile clicks go to SelectThumbnail, which keeps at most one tile selected and reports
 * changes through OnDeselected and OnSelected.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using static BackendAPI.Contract;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using TMPro;
using Newtonsoft.Json;

public abstract class BaseAssetGalleryManager : MonoBehaviour
{
    private const string DEFAULT_THUMBNAIL_NAME = "AssetThumbnail";

    [SerializeField]
    private TMP_Dropdown galleriesDropdown;

    [SerializeField]
    private ScrollRect galleryScrollView;

    [SerializeField]
    private GameObject gridGalleryPrefab;

    [SerializeField]
    private GameObject thumbnailPrefab;

    [SerializeField]
    private Texture2D loadingImage;

    /// <summary>
    /// Keyed by collection name, which is also the dropdown option text, so SelectGallery can map a
    /// chosen option back to its grid.
    /// </summary>
    private Dictionary<string, GameObject> galleries = new Dictionary<string, GameObject>();

    /// <summary>
    /// The single selected tile, or null; only SelectThumbnail changes it.
    /// </summary>
    private AssetThumbnailController selectedThumbnail = null;


    protected abstract void OnSelected(AssetThumbnailController thumbnail);

    protected abstract void OnDeselected(AssetThumbnailController thumbnail);

    protected abstract bool FilterContentType(string contentType);

    protected virtual async void Start()
    {
        // Switching galleries clears the selection first, so OnDeselected fires for the old tile
        // before the grid changes.
        galleriesDropdown.onValueChanged.AddListener((int option) =>
        {
            // Unselect current thumbnail
            SelectThumbnail(null);

            // Change the current gallery based on the dropdown menu
            SelectGallery(galleriesDropdown.options[option].text);
        });

        await RefreshThumbnailsAsync();
    }

    /// <summary>
    /// Each request is awaited before the next starts, so collections load one after another and
    /// galleries are added in the order the backend lists them.
    /// </summary>
    protected virtual async Task RefreshThumbnailsAsync()
    {
        Debug.Log("CREATE_PANEL CREATE RefreshThumbnailsAsync");

        // Old grids, dictionary entries and dropdown options are removed before anything is
        // fetched, so a failed collection request leaves the panel empty.
        ClearGalleries();

        using UnityWebRequest collectionRequest = UnityWebRequest.Get(
            ClientServices.Get().Config().Get<string>("backend", "uri")
                + "/collections");

        collectionRequest.SetRequestHeader("Authorization",
            "Bearer " + ClientServices.Get().User().GetToken());

        await collectionRequest.SendWebRequest();

        Debug.Log($"BASE_ASSET_GALLERY_MANAGER RefreshThumbnailsAsync /collections, {collectionRequest.responseCode}");

        // Any status other than 200 ends the refresh with no galleries.
        if (collectionRequest.responseCode != 200)
        {
            return;
        }

        string collectionResponse = collectionRequest.downloadHandler.text;

        CollectionListResponse collectionListResponse = JsonUtility.FromJson<CollectionListResponse>(collectionResponse);

        Debug.Log($"CREATE_PANEL REFRESH OK /collections {collectionListResponse.data.Length}");

        for (int i = 0; i < collectionListResponse.data.Length; i++)
        {
            CollectionInfo info = collectionListResponse.data[i];

            using UnityWebRequest assetRequest = UnityWebRequest.Get(
                info.uri + "/assets");

            assetRequest.SetRequestHeader("Authorization",
                "Bearer " + ClientServices.Get().User().GetToken());

            await assetRequest.SendWebRequest();

            Debug.Log($"BASE_ASSET_GALLERY_MANAGER RefreshThumbnailsAsync {info.uri}/assets, {assetRequest.responseCode}");

            // A collection whose assets request fails is skipped, and the remaining collections
            // still load.
            if (assetRequest.responseCode != 200)
            {
                continue;
            }

            string assetResponse = assetRequest.downloadHandler.text;
            Debug.Log(assetResponse);

            // The assets endpoint returns a bare JSON array, which Json.NET reads directly; a null
            // or empty result skips the collection.
            AssetInfo[] assetInfo = JsonConvert.DeserializeObject<AssetInfo[]>(assetResponse);

            if (assetInfo != null && assetInfo.Length > 0)
            {
                Debug.Log($"CREATE_PANEL REFRESH OK /assets {info.name} {assetInfo.Length}");

                GameObject gridGalleryObject = null;
                foreach (AssetInfo asset in assetInfo)
                {
                    if (!FilterContentType(asset.contentType))
                    {
                        continue;
                    }

                    // The grid is created on the first asset that passes the filter, so a
                    // collection with no matching assets gets no grid and no dropdown entry.
                    if (gridGalleryObject == null)
                    {
                        gridGalleryObject = AddGallery(info.name);
                    }

                    // Asset and preview paths are relative to the collection: a collection URI C
                    // with assetURI a.glb gives C/a.glb.
                    AddThumbnail(
                        asset.title,
                        asset.description,
                        asset.contentType,
                        info.uri,
                        asset.assetID,
                        info.uri + "/" + asset.assetURI,
                        info.uri + "/" + asset.previewURI,
                        asset.homepage,
                        asset.scale,
                        gridGalleryObject.transform,
                        OnThumbnailClick,
                        loadingImage,
                        DEFAULT_THUMBNAIL_NAME);
                }

                Debug.Log("CREATE_PANEL REFRESH OK added " + info.name);
            }
            else
            {
                Debug.Log("CREATE_PANEL REFRESH OK /assets " + info.name + " empty, skipping");
            }
        }

        // Refresh the default selected gallery
        if (galleriesDropdown.options.Count > 0)
        {
            // Setting the value to 0 when it is already 0 does not raise onValueChanged, so the
            // first gallery is selected explicitly below.
            galleriesDropdown.value = 0;
            galleriesDropdown.RefreshShownValue();

            SelectGallery(galleriesDropdown.options[0].text);
        }
    }

    protected AssetThumbnailController GetSelectedThumbnail()
    {
        return selectedThumbnail;
    }

    /// <summary>
    /// Passing null only deselects. Clicking the tile that is already selected deselects and then
    /// reselects it, so OnDeselected and then OnSelected both run for that tile.
    /// </summary>
    private void SelectThumbnail(AssetThumbnailController thumbnail)
    {
        // Remove the selection of the current thumbnail
        if (selectedThumbnail != null)
        {
            selectedThumbnail.SetSelected(false);

            OnDeselected(selectedThumbnail);
        }

        // Select the new thumbnail
        selectedThumbnail = thumbnail;

        if (selectedThumbnail != null)
        {
            selectedThumbnail.SetSelected(true);

            OnSelected(selectedThumbnail);
        }
    }

    protected void SelectGallery(string name)
    {
        Debug.Log("CREATE_PANEL COLLECTION_SELECT " + name);

        GameObject selectedGallery;
        // An unknown name is logged and leaves the current view as it is.
        if (!galleries.TryGetValue(name, out selectedGallery))
        {
            Debug.Log("CREATE_PANEL COLLECTION_SELECT ERROR not found " + name);
            return;
        }

        // Only the chosen grid stays active among the viewport's children, and it becomes the
        // scroll view's content.
        for (int i = 0; i < galleryScrollView.viewport.childCount; ++i)
        {
            GameObject gallery = galleryScrollView.viewport.GetChild(i).gameObject;

            gallery.SetActive(gallery.Equals(selectedGallery));
        }

        galleryScrollView.content = selectedGallery.GetComponent<RectTransform>();
    }

    protected GameObject AddGallery(string name)
    {
        GameObject gallery = Instantiate(gridGalleryPrefab, galleryScrollView.viewport);
        gallery.name = name;

        // Dictionary.Add throws on a duplicate key, so two collections with the same name stop the
        // refresh at the second one.
        galleries.Add(name, gallery);

        // Add the name of the new gallery in the dropdown
        galleriesDropdown.options.Add(new TMP_Dropdown.OptionData(name));

        return gallery;
    }

    protected void ClearGalleries()
    {
        galleries.Clear();

        galleryScrollView.content = null;
        galleriesDropdown.options.Clear();

        DestroyAllChildren(galleryScrollView.viewport);
    }

    protected void AddThumbnail(
        string title,
        string description,
        string contentType,
        string collectionURI,
        string assetID,
        string assetURI,
        string previewURI,
        string homepageURL,
        float scale,
        Transform parent,
        AssetThumbnailController.ThumbnailClickHandler clickHandler,
        Texture2D loadingImage,
        string name = DEFAULT_THUMBNAIL_NAME)
    {
        // Instantiate a thumbnail and set its metadatas
        GameObject thumbnailObject = Instantiate(thumbnailPrefab, parent);
        thumbnailObject.name = name;

        // The prefab must carry an AssetThumbnailController on its root object.
        AssetThumbnailController thumbnail = thumbnailObject.GetComponent<AssetThumbnailController>();
        thumbnail.SetTitle(title);
        thumbnail.SetDescription(description);
        thumbnail.SetContentType(contentType);
        thumbnail.SetCollectionURI(collectionURI);
        thumbnail.SetAssetID(assetID);
        thumbnail.SetAssetURI(assetURI);
        thumbnail.SetPreview(previewURI, loadingImage);
        thumbnail.SetHomepageURL(homepageURL);
        thumbnail.SetScale(scale);
        thumbnail.SetClickHandler(clickHandler);

        // Refresh is not awaited, so previews download in the background while the caller keeps
        // adding tiles.
        thumbnail.Refresh();
    }

    protected void OnThumbnailClick(AssetThumbnailController thumbnail)
    {
        Debug.Log("CREATE_PANEL ITEM_CLICKED " + thumbnail.GetTitle());

        SelectThumbnail(thumbnail);
    }

    protected static void DestroyAllChildren(Transform parent)
    {
        // The child count is read once. Destroy only takes effect at the end of the frame, so the
        // children and their indices stay in place for the whole loop.
        for (int count = parent.childCount, index = 0; index != count; ++index)
        {
            Destroy(parent.GetChild(index).gameObject);
        }
    }
}

/*
 * A clickable gallery tile for one asset. It holds the asset's metadata, which is set through its
 * setters, shows the title and a preview image, and reports clicks to a single handler. Start
 * calls Refresh once. Refresh first updates the text and colors, then shows the loading texture
 * and swaps in the preview fetched through the resource cache and loader. The selection flag sets
 * the background color and the cache check sets the title color. Both are recomputed whenever
 * RefreshText runs, which includes every SetSelected call.
 */
using System;
using Newtonsoft.Json;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Networking;
using UnityEngine.UI;

public class AssetThumbnailController : MonoBehaviour, IPointerClickHandler
{
    /// <summary>
    /// The callback receives the clicked tile itself, so the owner knows which asset was picked.
    /// </summary>
    public delegate void ThumbnailClickHandler(AssetThumbnailController thumbnail);

    [SerializeField]
    private RawImage image;

    [SerializeField]
    private Texture2D loadingImage;

    [SerializeField]
    private Color titleColor;

    [SerializeField]
    private Color selectedColor;

    [SerializeField]
    private Color regularColor;

    [SerializeField]
    private TMP_Text text;

    [SerializeField]
    private Image textBackground;


    /// <summary>
    /// Chooses between selectedColor and regularColor for the text background.
    /// </summary>
    private bool isSelected;

    /// <summary>
    /// Only RefreshText recomputes this; until then it keeps the false set in Awake.
    /// </summary>
    private bool isAvailable;

    [SerializeField]
    private string title;

    [SerializeField]
    private string description;

    [SerializeField]
    private string contentType;

    [SerializeField]
    private string collectionURI;

    [SerializeField]
    private string assetID;

    [SerializeField]
    private string assetURI;

    [SerializeField]
    private string previewURI;

    [SerializeField]
    private string homepageURL;

    [SerializeField]
    private float scale;


    private ThumbnailClickHandler onThumbnailClick;

    /// <summary>
    /// Missing serialized references are filled from this object or its children, inactive ones
    /// included. The first match of each type is taken, so a prefab with several Image components
    /// uses whichever is found first.
    /// </summary>
    protected void Awake()
    {
        isSelected = false;
        isAvailable = false;

        if (text == null)
        {
            text = GetComponentInChildren<TMP_Text>(true);
        }

        if (textBackground == null)
        {
            textBackground = GetComponentInChildren<Image>(true);
        }

        if (image == null)
        {
            image = GetComponentInChildren<RawImage>(true);
        }
    }

    /// <summary>
    /// Nothing awaits this async void method, so Refresh runs once at startup on its own.
    /// </summary>
    protected async void Start()
    {
        await Refresh();
    }

    /// <summary>
    /// The text is set before the image is awaited, so the title shows while the preview download
    /// is still pending.
    /// </summary>
    public async Awaitable Refresh()
    {
        RefreshText();
        await RefreshImage();
    }

    public void RefreshText()
    {
        // Availability is computed only when a text component exists; without one it is never
        // updated.
        if (text != null)
        {
            text.text = title;

            // An asset with no URI counts as available; otherwise it must already be in the
            // resource cache. For example, an empty assetURI gives true, while an uncached URI
            // gives false and turns the title red. The Uri constructor throws on a string that is
            // not a valid absolute URI.
            isAvailable = string.IsNullOrEmpty(assetURI) || ClientServices.Get().ResourceCache().IsCached(new Uri(assetURI));

            if (isAvailable)
            {
                text.color = titleColor;
            }
            else
            {
                text.color = Color.red;
            }
        }

        if (textBackground != null)
        {
            textBackground.color = isSelected ? selectedColor : regularColor;
        }
    }

    public async Awaitable RefreshImage()
    {
        if (image != null)
        {
            await LoadImage();
        }
    }

    public bool IsSelected()
    {
        return isSelected;
    }

    /// <summary>
    /// Re-runs RefreshText so the background color follows the new state; the image is not
    /// reloaded.
    /// </summary>
    public void SetSelected(bool isSelected)
    {
        this.isSelected = isSelected;
        RefreshText();
    }

    public bool IsAvailable()
    {
        return isAvailable;
    }

    public void SetCollectionURI(string uri)
    {
        collectionURI = uri;
    }

    public string GetCollectionURI()
    {
        return collectionURI;
    }

    public void SetAssetID(string id)
    {
        assetID = id;
    }

    public string GetAssetID()
    {
        return assetID;
    }

    public void SetAssetURI(string url)
    {
        assetURI = url;
    }

    public string GetAssetURI()
    {
        return assetURI;
    }

    public void SetTitle(string title)
    {
        this.title = title;
    }

    public string GetTitle()
    {
        return title;
    }

    public void SetDescription(string description)
    {
        this.description = description;
    }

    public string GetDescription()
    {
        return description;
    }

    public void SetContentType(string contentType)
    {
        this.contentType = contentType;
    }

    public string GetContentType()
    {
        return contentType;
    }

    public void SetHomepageURL(string url)
    {
        homepageURL = url;
    }

    public string GetHomepageURL()
    {
        return homepageURL;
    }

    public void SetScale(float scale)
    {
        this.scale = scale;
    }

    public float GetScale()
    {
        return scale;
    }

    public void SetTitleColor(Color color)
    {
        titleColor = color;
    }

    public void SetClickHandler(ThumbnailClickHandler handler)
    {
        onThumbnailClick = handler;
    }

    /// <summary>
    /// This only stores the values; nothing changes on screen until RefreshImage or Refresh runs.
    /// </summary>
    public void SetPreview(string previewURI, Texture2D loadingImage)
    {
        this.previewURI = previewURI;
        this.loadingImage = loadingImage;
    }

    protected async Awaitable LoadImage()
    {
        await SetImageAsync(previewURI, loadingImage);
    }

    /// <summary>
    /// The default texture is shown first and stays if the URL is empty; otherwise the downloaded
    /// texture overwrites it once it arrives.
    /// </summary>
    protected async Awaitable SetImageAsync(string imageURL, Texture2D defaultImage)
    {
        Debug.Log($"ITEM_THUMBNAIL SET_IMAGE_ASYNC Called on thread {System.Threading.Thread.CurrentThread.GetHashCode()}");

        if (defaultImage != null)
        {
            image.texture = defaultImage;
        }

        if (!string.IsNullOrEmpty(imageURL))
        {
            previewURI = imageURL;

            await DownloadImage(imageURL);
        }
    }

    /// <summary>
    /// The URL is resolved through the resource cache with the current user's token, then the
    /// resolved URI is loaded as a texture and assigned to the image.
    /// </summary>
    protected async Awaitable DownloadImage(string url)
    {
        var resourceURI = await ClientServices.Get().ResourceCache().GetResourceURI(new Uri(url), ClientServices.Get().User().GetToken(), null);
        var graphic = await ClientServices.Get().ResourceLoader().LoadTexture2D(resourceURI);

        image.texture = graphic;
    }

    /// <summary>
    /// SetClickHandler must have been called before any click, since the handler is invoked
    /// directly.
    /// </summary>
    public void OnPointerClick(PointerEventData eventData)
    {
        onThumbnailClick(this);
    }
}

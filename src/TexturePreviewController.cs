/*
 * Shows a color or texture on the required RawImage. When clicked it logs the pointer event and
 * activates the texture panel.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

[RequireComponent(typeof(RawImage))]
public class TexturePreviewController : MonoBehaviour, IPointerClickHandler
{
    [SerializeField] public TexturePanelManager texturePanel;

    public void OnPointerClick(PointerEventData eventData)
    {
        Debug.Log(eventData);
        texturePanel.gameObject.SetActive(true);
    }

    public void SetColor(UnityEngine.Color color)
    {
        // RequireComponent guarantees the RawImage this lookup needs on every call.
        GetComponent<RawImage>().color = color;
    }

    public void SetTexture(Texture2D tex)
    {
        GetComponent<RawImage>().texture = tex;
    }
}

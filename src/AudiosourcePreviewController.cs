/*
 * Clicking this preview image opens the audio source panel by activating its game object; the
 * click event is only logged.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

[RequireComponent(typeof(RawImage))]
public class AudiosourcePreviewController : MonoBehaviour, IPointerClickHandler
{
    [SerializeField]
    public AudiosourcePanelManager audiosourcePanel;

    public void OnPointerClick(PointerEventData eventData)
    {
        Debug.Log(eventData);

        audiosourcePanel.gameObject.SetActive(true);
    }
}

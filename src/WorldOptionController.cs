/*
 * Represents one row in the world list: it holds a world's info, shows its name and description,
 * and passes pointer events to the list controller. Awake finds a ScrollRect among the ancestors
 * and the WorldListController on the direct parent when they aren't set, then builds four
 * EventTrigger entries. Initialize adds the scroll entry once, while Activate adds the enter, exit
 * and click entries only when the world is up. Clear, Highlight and Select set the row's Image
 * colour, and the list controller decides which one to call.
 */
using static BackendAPI.Contract;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class WorldOptionController : MonoBehaviour
{
    [SerializeField] private TMP_Text worldNameText;
    [SerializeField] private TMP_Text worldDescriptionText;
    [SerializeField] private ScrollRect scrollEventReceiver;
    [SerializeField] private WorldListController pointerEventReceiver;

    /// <summary>
    /// Set by UpdateWorldInfo; every getter below reads its fields.
    /// </summary>
    private WorldInfoFull worldInfo;

    /// <summary>
    /// Built once in Awake and kept, so Activate can remove these exact entry instances again.
    /// </summary>
    private EventTrigger.Entry scrollEventTrigger;
    private EventTrigger.Entry pointerEnterEventTrigger;
    private EventTrigger.Entry pointerExitEventTrigger;
    private EventTrigger.Entry pointerClickEventTrigger;

    public string GetUUID()
    {
        return worldInfo.uuid;
    }

    public string GetHome()
    {
        return worldInfo.home;
    }

    public string GetName() { return worldInfo.name; }

    public string GetOwner() { return worldInfo.owner; }

    public string GetHost() { return worldInfo.host; }

    public int GetPort() { return worldInfo.port; }

    protected void Awake()
    {
        if (scrollEventReceiver == null)
        {
            // Walks up from the parent and stops at the first ScrollRect or at the root.
            for (Transform p = transform.parent; scrollEventReceiver == null && p != null; p = p.parent)
            {
                scrollEventReceiver = p.GetComponent<ScrollRect>();
            }
        }

        if (pointerEventReceiver == null)
        {
            // Only the direct parent is checked, so the row must sit right under the list.
            pointerEventReceiver = transform.parent.GetComponent<WorldListController>();
        }

        scrollEventTrigger = new EventTrigger.Entry();
        scrollEventTrigger.eventID = EventTriggerType.Scroll;
        // Passes scroll events on to the ScrollRect, so scrolling over a row still scrolls the
        // list.
        scrollEventTrigger.callback.AddListener(data => { scrollEventReceiver.OnScroll((PointerEventData)data); });

        pointerEnterEventTrigger = new EventTrigger.Entry();
        pointerEnterEventTrigger.eventID = EventTriggerType.PointerEnter;
        pointerEnterEventTrigger.callback.AddListener(data => { OnPointerEnter((PointerEventData)data); });

        pointerExitEventTrigger = new EventTrigger.Entry();
        pointerExitEventTrigger.eventID = EventTriggerType.PointerExit;
        pointerExitEventTrigger.callback.AddListener(data => { OnPointerExit((PointerEventData)data); });

        pointerClickEventTrigger = new EventTrigger.Entry();
        pointerClickEventTrigger.eventID = EventTriggerType.PointerClick;
        pointerClickEventTrigger.callback.AddListener(data => { OnPointerClick((PointerEventData)data); });
    }

    public void UpdateWorldInfo(WorldInfoFull worldInfo)
    {
        this.worldInfo = worldInfo;
        UpdateUI();
    }

    private void UpdateUI()
    {
        worldNameText.text = worldInfo.name;
        worldDescriptionText.text = worldInfo.description;
        // Only up == 1 counts as active; any other value greys the row and disables pointer
        // events.
        Activate(worldInfo.up == 1);
    }

    public void Initialize(WorldInfoFull worldInfo)
    {
        UpdateWorldInfo(worldInfo);
        // Needs an EventTrigger component; calling Initialize twice would add the scroll entry a
        // second time.
        GetComponent<EventTrigger>().triggers.Add(scrollEventTrigger); // can always scroll the field that it's set to
    }

    public void Activate(bool active)
    {
        var eventTrigger = GetComponent<EventTrigger>();
        // The entries are removed before being added, so repeated Activate(true) calls never add
        // duplicates and Activate(false) leaves none.
        eventTrigger.triggers.Remove(pointerEnterEventTrigger);
        eventTrigger.triggers.Remove(pointerExitEventTrigger);
        eventTrigger.triggers.Remove(pointerClickEventTrigger);
        if (active)
        {
            worldNameText.color = Color.white;
            eventTrigger.triggers.Add(pointerEnterEventTrigger);
            eventTrigger.triggers.Add(pointerExitEventTrigger);
            eventTrigger.triggers.Add(pointerClickEventTrigger);
        } else
        {
            worldNameText.color = Color.gray;
        }
    }

    public void Clear()
    {
        // The default colour is a bluish grey at half opacity.
        GetComponent<Image>().color = new Color(90.0f / 255, 90.0f / 255, 100.0f / 255, 0.5f);
    }

    public void Highlight()
    {
        GetComponent<Image>().color = Color.blue;
    }

    public void Select()
    {
        GetComponent<Image>().color = Color.red;
    }

    protected void OnPointerEnter(PointerEventData data)
    {
        pointerEventReceiver.OnOptionPointerEnter(this);
    }

    protected void OnPointerExit(PointerEventData data)
    {
        pointerEventReceiver.OnOptionPointerExit(this);
    }

    protected void OnPointerClick(PointerEventData data)
    {
        pointerEventReceiver.OnOptionPointerClick(this);
    }
}

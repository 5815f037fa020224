// Stand-in for Unity's uGUI event system (UnityEngine.EventSystems): EventSystem, event data, handler interfaces and
// EventTrigger, written for this project's build; not the package.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler { }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IPointerMoveHandler : IEventSystemHandler { void OnPointerMove(PointerEventData eventData); }
    public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
    public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
    public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }
    public interface IScrollHandler : IEventSystemHandler { void OnScroll(PointerEventData eventData); }
    public interface ISelectHandler : IEventSystemHandler { void OnSelect(BaseEventData eventData); }
    public interface IDeselectHandler : IEventSystemHandler { void OnDeselect(BaseEventData eventData); }

    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem) { }
    }

    public class PointerEventData : BaseEventData
    {
        public enum InputButton { Left, Right, Middle }

        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
        public Vector2 position { get; set; }
        public Vector2 delta { get; set; }
        public Vector2 scrollDelta { get; set; }
        public InputButton button { get; set; }
    }

    public abstract class UIBehaviour : MonoBehaviour
    {
        public virtual bool IsActive() => isActiveAndEnabled;
    }

    public class EventSystem : UIBehaviour
    {
        static EventSystem current_;
        GameObject selected;
        bool selecting;

        // Always present: without one in the scene, a hidden one is made that outlives scene loads.
        public static EventSystem current
        {
            get
            {
                // Unity returns null when no EventSystem is enabled, but here the first read with
                // none set creates one.
                if (current_ == null)
                {
                    var go = new GameObject("EventSystem");
                    DontDestroyOnLoad(go);
                    current_ = go.AddComponent<EventSystem>();
                }
                return current_;
            }
            set => current_ = value;
        }

        public GameObject currentSelectedGameObject => selected;

        protected void OnEnable()
        {
            if (current_ == null) current_ = this;
        }

        protected void OnDisable()
        {
            // No other enabled EventSystem takes over here, so the next read of current makes a
            // new one, while in Unity the next enabled EventSystem becomes current.
            if (current_ == this) current_ = null;
        }

        public void SetSelectedGameObject(GameObject selected) => SetSelectedGameObject(selected, new BaseEventData(this));

        // As in the engine, a selection asked for while one is being made (by a select or deselect handler) is ignored.
        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
        {
            // Unity also logs an error for a nested selection, and this stub does not.
            if (selecting || selected == this.selected) return;
            selecting = true;
            try
            {
                HostInput.Execute<IDeselectHandler>(this.selected, h => h.OnDeselect(pointer));
                this.selected = selected;
                HostInput.Execute<ISelectHandler>(selected, h => h.OnSelect(pointer));
            }
            finally
            {
                selecting = false;
            }
        }

        /// <summary>
        /// No raycast is done here, unlike Unity.
        /// </summary>
        public bool IsPointerOverGameObject() => HostInput.pointerOverUI;
    }

    /// <summary>
    /// Only six of Unity's trigger types exist here, so Scroll is 5 where Unity gives it 7, and
    /// drag, drop, select and the remaining types have no entry or handler.
    /// </summary>
    public enum EventTriggerType { PointerEnter, PointerExit, PointerDown, PointerUp, PointerClick, Scroll }

    public class EventTrigger : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler,
        IPointerClickHandler, IScrollHandler
    {
        [Serializable]
        public class TriggerEvent : UnityEvent<BaseEventData> { }

        [Serializable]
        public class Entry
        {
            public EventTriggerType eventID = EventTriggerType.PointerClick;
            public TriggerEvent callback = new TriggerEvent();
        }

        List<Entry> entries; // not serialized: each copy of a prefab starts with its own list
        public List<Entry> triggers { get => entries ??= new List<Entry>(); set => entries = value; }

        void Run(EventTriggerType id, BaseEventData data)
        {
            foreach (var entry in triggers.ToArray())
            {
                if (entry.eventID == id) entry.callback.Invoke(data);
            }
        }

        public virtual void OnPointerEnter(PointerEventData eventData) => Run(EventTriggerType.PointerEnter, eventData);
        public virtual void OnPointerExit(PointerEventData eventData) => Run(EventTriggerType.PointerExit, eventData);
        public virtual void OnPointerDown(PointerEventData eventData) => Run(EventTriggerType.PointerDown, eventData);
        public virtual void OnPointerUp(PointerEventData eventData) => Run(EventTriggerType.PointerUp, eventData);
        public virtual void OnPointerClick(PointerEventData eventData) => Run(EventTriggerType.PointerClick, eventData);
        public virtual void OnScroll(PointerEventData eventData) => Run(EventTriggerType.Scroll, eventData);
    }
}

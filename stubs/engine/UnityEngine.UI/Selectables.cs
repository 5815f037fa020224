// Stand-in for Unity's uGUI selectables (UnityEngine.UI Selectable, Navigation, Button, Toggle, Slider), written for
// this project's build; not the package.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [Serializable]
    public struct Navigation
    {
        [Flags]
        public enum Mode { None = 0, Horizontal = 1, Vertical = 2, Automatic = 3, Explicit = 4 }

        public Mode mode;
        /// <summary>
        /// Unity's Navigation also has selectOnUp, selectOnLeft, selectOnRight and wrapAround, but
        /// this stub keeps only selectOnDown.
        /// </summary>
        public Selectable selectOnDown;
    }

    public class Selectable : UIBehaviour, IPointerDownHandler, ISelectHandler, IDeselectHandler
    {
        static readonly List<Selectable> enabledSelectables = new List<Selectable>();

        [SerializeField] private Navigation m_Navigation = new Navigation { mode = Navigation.Mode.Automatic };
        [SerializeField] private bool m_Interactable = true;
        [SerializeField] private Graphic m_TargetGraphic;

        public Navigation navigation { get => m_Navigation; set => m_Navigation = value; }
        /// <summary>
        /// Unity's setter also deselects this object when it becomes non-interactable, but here the
        /// setter only stores the flag.
        /// </summary>
        public bool interactable { get => m_Interactable; set => m_Interactable = value; }
        public Graphic targetGraphic { get => m_TargetGraphic; set => m_TargetGraphic = value; }
        public Image image { get => m_TargetGraphic as Image; set => m_TargetGraphic = value; }

        // The editor fills the target graphic from the object when the component is added; this does it on Awake.
        protected void Awake()
        {
            if (m_TargetGraphic == null) m_TargetGraphic = GetComponent<Graphic>();
        }

        protected void OnEnable()
        {
            if (!enabledSelectables.Contains(this)) enabledSelectables.Add(this);
        }

        protected void OnDisable() => enabledSelectables.Remove(this);

        /// <summary>
        /// Unity also returns false when an enclosing CanvasGroup blocks interaction, but this stub
        /// reads only the flag.
        /// </summary>
        public virtual bool IsInteractable() => m_Interactable;

        // Explicit navigation gives the set neighbour; automatic or vertical picks the nearest enabled selectable below.
        public Selectable FindSelectableOnDown()
        {
            if (m_Navigation.mode == Navigation.Mode.Explicit) return m_Navigation.selectOnDown;
            if ((m_Navigation.mode & Navigation.Mode.Vertical) == 0) return null;
            // Unity measures from the edge of this object's rect to the centre of each candidate's
            // rect, but this stub uses transform positions.
            Vector3 dir = transform.rotation * Vector3.down, from = transform.position;
            Selectable best = null;
            float bestScore = 0;
            foreach (var s in enabledSelectables)
            {
                if (s == null || s == this || !s.IsInteractable() || s.m_Navigation.mode == Navigation.Mode.None) continue;
                Vector3 d = s.transform.position - from;
                float dot = Vector3.Dot(dir, d);
                if (dot <= 0) continue;
                float score = dot / d.sqrMagnitude;
                if (score > bestScore)
                {
                    bestScore = score;
                    best = s;
                }
            }
            return best;
        }

        public virtual void OnPointerDown(PointerEventData eventData)
        {
            // With no current EventSystem this throws, where Unity skips the selection.
            if (eventData.button == PointerEventData.InputButton.Left && IsInteractable() && m_Navigation.mode != Navigation.Mode.None)
                EventSystem.current.SetSelectedGameObject(gameObject, eventData);
        }

        public virtual void OnSelect(BaseEventData eventData) { }
        public virtual void OnDeselect(BaseEventData eventData) { }
    }

    public class Button : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent { }

        [SerializeField] private ButtonClickedEvent m_OnClick = new ButtonClickedEvent();
        public ButtonClickedEvent onClick { get => m_OnClick; set => m_OnClick = value; }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left && IsActive() && IsInteractable()) m_OnClick.Invoke();
        }
    }

    public class Toggle : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class ToggleEvent : UnityEvent<bool> { }

        [SerializeField] private bool m_IsOn;
        public ToggleEvent onValueChanged = new ToggleEvent();

        public bool isOn
        {
            get => m_IsOn;
            set
            {
                if (m_IsOn == value) return;
                m_IsOn = value;
                onValueChanged.Invoke(value);
            }
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left && IsActive() && IsInteractable()) isOn = !isOn;
        }
    }

    public class Slider : Selectable
    {
        [Serializable]
        public class SliderEvent : UnityEvent<float> { }

        [SerializeField] private float m_MinValue;
        [SerializeField] private float m_MaxValue = 1;
        [SerializeField] private float m_Value;
        [SerializeField] private SliderEvent m_OnValueChanged = new SliderEvent();

        public SliderEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }
        public float minValue { get => m_MinValue; set { m_MinValue = value; Set(m_Value); } }
        public float maxValue { get => m_MaxValue; set { m_MaxValue = value; Set(m_Value); } }
        public float value { get => m_Value; set => Set(value); }

        void Set(float input)
        {
            float v = Mathf.Clamp(input, m_MinValue, m_MaxValue);
            if (v == m_Value) return;
            m_Value = v;
            m_OnValueChanged.Invoke(v);
        }
    }
}

// Stand-in for Unity's uGUI scroll view and layout types (UnityEngine.UI ScrollRect, LayoutGroup, VerticalLayoutGroup,
// LayoutRebuilder), written for this project's build; not the package. No layout is computed here.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class ScrollRect : UIBehaviour, IScrollHandler
    {
        [SerializeField] private RectTransform m_Content;
        [SerializeField] private RectTransform m_Viewport;

        public RectTransform content { get => m_Content; set => m_Content = value; }
        public RectTransform viewport { get => m_Viewport; set => m_Viewport = value; }
        public float verticalNormalizedPosition { get; set; } = 1;

        // Scrolling up moves towards the top (1) by the wheel delta over the content's overflow.
        public virtual void OnScroll(PointerEventData data)
        {
            float range = m_Content != null && m_Viewport != null ? m_Content.rect.height - m_Viewport.rect.height : 0;
            if (range > 0) verticalNormalizedPosition = Mathf.Clamp01(verticalNormalizedPosition + data.scrollDelta.y / range);
        }
    }

    public abstract class LayoutGroup : UIBehaviour { }

    public class VerticalLayoutGroup : LayoutGroup { }

    public class LayoutRebuilder
    {
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) { }
    }
}

// Host-side pointer input for the uGUI stand-in (UnityEngine.EventSystems): sends pointer events to a GameObject's
// handlers the way the engine's input module does; written for this project's build; not part of the package.
using System;

namespace UnityEngine.EventSystems
{
    public static class HostInput
    {
        // What EventSystem.IsPointerOverGameObject answers: the host sets it while its pointer is over UI.
        public static bool pointerOverUI;

        public static PointerEventData Pointer(Vector2 position) => new PointerEventData(EventSystem.current) { position = position };

        // Press, release and click: selection moves as on a mouse press; true when a click handler got it.
        public static bool Click(GameObject target, Vector2 position = default)
        {
            Down(target, position);
            Up(target, position);
            var data = Pointer(position);
            return ExecuteHierarchy<IPointerClickHandler>(target, h => h.OnPointerClick(data));
        }

        public static bool Down(GameObject target, Vector2 position = default)
        {
            var data = Pointer(position);
            var es = EventSystem.current;
            if (HandlerObject<ISelectHandler>(target) != es.currentSelectedGameObject) es.SetSelectedGameObject(null, data);
            return ExecuteHierarchy<IPointerDownHandler>(target, h => h.OnPointerDown(data));
        }

        public static bool Up(GameObject target, Vector2 position = default)
        {
            var data = Pointer(position);
            return ExecuteHierarchy<IPointerUpHandler>(target, h => h.OnPointerUp(data));
        }

        // Enter, exit and move go to the target and each of its parents, as for a hovered hierarchy.
        public static void Enter(GameObject target) => ExecuteAll<IPointerEnterHandler>(target, h => h.OnPointerEnter(Pointer(default)));
        public static void Exit(GameObject target) => ExecuteAll<IPointerExitHandler>(target, h => h.OnPointerExit(Pointer(default)));
        public static void Move(GameObject target, Vector2 position) => ExecuteAll<IPointerMoveHandler>(target, h => h.OnPointerMove(Pointer(position)));

        public static bool Scroll(GameObject target, float delta)
        {
            var data = Pointer(default);
            data.scrollDelta = new Vector2(0, delta);
            return ExecuteHierarchy<IScrollHandler>(target, h => h.OnScroll(data));
        }

        // Press at from, one drag step to to, release.
        public static void Drag(GameObject target, Vector2 from, Vector2 to)
        {
            var dragged = HandlerObject<IDragHandler>(target);
            var data = Pointer(from);
            Down(target, from);
            Execute<IBeginDragHandler>(dragged, h => h.OnBeginDrag(data));
            data.delta = to - from;
            data.position = to;
            Execute<IDragHandler>(dragged, h => h.OnDrag(data));
            Up(target, to);
            Execute<IEndDragHandler>(dragged, h => h.OnEndDrag(data));
        }

        // Calls each active and enabled handler of type T on the object; an exception is logged and the rest go on.
        internal static bool Execute<T>(GameObject target, Action<T> call) where T : class
        {
            if (target == null) return false;
            bool any = false;
            foreach (var c in target.GetComponents<Component>())
            {
                if (c is T handler && (!(c is Behaviour b) || b.isActiveAndEnabled))
                {
                    any = true;
                    try { call(handler); }
                    catch (Exception e) { Debug.LogException(e); }
                }
            }
            return any;
        }

        static GameObject HandlerObject<T>(GameObject target) where T : class
        {
            for (var t = target != null ? target.transform : null; t != null; t = t.parent)
            {
                foreach (var c in t.GetComponents<Component>())
                {
                    if (c is T && (!(c is Behaviour b) || b.isActiveAndEnabled)) return t.gameObject;
                }
            }
            return null;
        }

        static bool ExecuteHierarchy<T>(GameObject target, Action<T> call) where T : class => Execute(HandlerObject<T>(target), call);

        static void ExecuteAll<T>(GameObject target, Action<T> call) where T : class
        {
            for (var t = target != null ? target.transform : null; t != null; t = t.parent) Execute(t.gameObject, call);
        }
    }
}

/*
 * Lets a UI element be moved or resized with the pointer, acting either on itself or on its
 * parent. A press near the resize corner starts resizing, and a press elsewhere starts dragging if
 * allowed. Each drag event then moves or resizes the target by the pointer's movement since the
 * previous event, and release returns to idle. While idle, pointer moves swap between the resize
 * and default cursors as the pointer enters or leaves the corner.
 */
using UnityEngine;
using UnityEngine.EventSystems;

[RequireComponent(typeof(RectTransform))]
public class DraggableResizable : MonoBehaviour, IDragHandler, IBeginDragHandler, IEndDragHandler, IPointerMoveHandler, IPointerUpHandler, IPointerDownHandler, IPointerExitHandler
{
    private enum State { Idle, Dragging, Resizing }

    [SerializeField] private bool drag;
    [SerializeField] private bool resize;
    [SerializeField] private Vector2 resizeHandle;
    [SerializeField] private bool targetParent;
    /// <summary>
    /// Zero on an axis means no limit on that axis; any negative value, or a positive maximum below
    /// its minimum, turns clamping off entirely.
    /// </summary>
    [SerializeField] private Vector2 maxSize;
    [SerializeField] private Vector2 minSize;
    [SerializeField] private Texture2D resizeCursor;
    [SerializeField] private Vector2 resizeCursorHotspot;
    [SerializeField] private Texture2D defaultCursor;
    [SerializeField] private Vector2 defaultCursorHotspot;
    [SerializeField] private CursorMode cursorMode;

    private State state;
    /// <summary>
    /// Pointer position at the last press or drag event, so each drag step applies only the
    /// movement since then.
    /// </summary>
    private Vector2 pointerPosition;
    private Transform target;
    /// <summary>
    /// Remembers whether the resize cursor is showing, so moves that stay inside or outside the
    /// corner don't set the cursor again.
    /// </summary>
    private bool onHandle;

    private RectTransform rectTransform;
    private RectTransform targetRectTransform;

    public void Start()
    {
        state = State.Idle;
        rectTransform = GetComponent<RectTransform>();
        // With targetParent set, this element acts as the handle and its parent is what moves and
        // resizes, while the corner test still uses this element's own rect.
        target = targetParent ? transform.parent : transform;
        targetRectTransform = target.GetComponent<RectTransform>();
        onHandle = false;
    }

    /// <summary>
    /// For example, position (100, 200), width 50 and resizeHandle (8, 8) accept the point (145,
    /// 205), since |45 - 50| = 5 and |5| are both under 8.
    /// </summary>
    protected bool IsOnCorner(Vector2 position)
    {
        Vector2 pos = transform.position;
        float width = rectTransform.rect.width;
        float height = rectTransform.rect.height;
        Vector2 delta = position - pos;
        return Mathf.Abs(delta.x - width) < resizeHandle.x && Mathf.Abs(delta.y) < resizeHandle.y;
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        pointerPosition = eventData.position;
    }

    public void OnDrag(PointerEventData eventData)
    {
        Vector2 pointerDelta = eventData.position - pointerPosition;
        switch (state)
        {
            case State.Dragging:
                {
                    Vector3 position = target.position;
                    Vector3 newPosition = new Vector3(position.x + pointerDelta.x, position.y + pointerDelta.y, 0);
                    // x may not go negative, y is left unbounded, and z is forced to 0.
                    if (newPosition.x < 0)
                    {
                        newPosition.x = 0;
                    }
                    target.position = newPosition;
                    break;
                }
            case State.Resizing:
                {
                    Vector2 delta = targetRectTransform.sizeDelta;
                    // Width grows as the pointer moves right, and height grows as it moves down,
                    // since screen y rises upward.
                    Vector2 newSize = new Vector2(delta.x + pointerDelta.x, delta.y - pointerDelta.y);
                    // With minSize (100, 50) and maxSize (400, 0), a proposed (450, 30) becomes
                    // (400, 50); y has no upper bound because its maximum is 0.
                    if (maxSize.x >= 0 && maxSize.y >= 0 && minSize.x >= 0 && minSize.y >= 0 &&
                        (maxSize.x <= 0 || maxSize.x >= minSize.x) && (maxSize.y <= 0 || maxSize.y >= minSize.y))
                    {
                        if (maxSize.x > 0 && newSize.x > maxSize.x)
                        {
                            newSize.x = maxSize.x;
                        }
                        if (minSize.x > 0 && newSize.x < minSize.x)
                        {
                            newSize.x = minSize.x;
                        }
                        if (maxSize.y > 0 && newSize.y > maxSize.y)
                        {
                            newSize.y = maxSize.y;
                        }
                        if (minSize.y > 0 && newSize.y < minSize.y)
                        {
                            newSize.y = minSize.y;
                        }
                    }
                    targetRectTransform.sizeDelta = newSize;
                    break;
                }
        }

        pointerPosition = eventData.position;
    }

    public void OnEndDrag(PointerEventData eventData)
    {
    }

    public void OnPointerMove(PointerEventData eventData)
    {
        if (state == State.Idle)
        {
            if (resize && IsOnCorner(eventData.position))
            {
                Debug.Log("XXXXXXXXXXXXXXXXXXXXXXXXXXXXXXX");
                if (!onHandle)
                {
                    onHandle = true;
                    Cursor.SetCursor(resizeCursor, resizeCursorHotspot, cursorMode);
                }
            }
            else
            {
                if (onHandle)
                {
                    onHandle = false;
                    Cursor.SetCursor(defaultCursor, defaultCursorHotspot, cursorMode);
                }
            }
        }
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        pointerPosition = eventData.position;
        // The corner takes precedence over dragging; if neither applies, the state stays Idle and
        // drag events change nothing.
        if (resize && IsOnCorner(eventData.position))
        {
            state = State.Resizing;
        }
        else if (drag)
        {
            state = State.Dragging;
        }
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        if (state == State.Idle)
        {
            onHandle = false;
            Cursor.SetCursor(defaultCursor, defaultCursorHotspot, cursorMode);
        }
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        state = State.Idle;
        // The cursor is chosen again here because pointer moves were ignored during the gesture,
        // so the pointer may have reached or left the corner.
        if (resize && IsOnCorner(eventData.position))
        {
            onHandle = true;
            Cursor.SetCursor(resizeCursor, resizeCursorHotspot, cursorMode);
        }
        else
        {
            onHandle = false;
            Cursor.SetCursor(defaultCursor, defaultCursorHotspot, cursorMode);
        }
    }
}

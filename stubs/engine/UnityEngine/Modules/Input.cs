// Stand-in for the Unity engine's Input (UnityEngine), written for this project's build; not the engine.
// The host feeds it from any thread. Buttons, mouse deltas and scroll show in the next frame; the
// button-up state and the deltas last for that one frame.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0,
        LeftShift = 304,
    }

    public static class Input
    {
        const float MouseSensitivity = 0.1f;

        static readonly HashSet<KeyCode> keys = new HashSet<KeyCode>();
        static readonly bool[] buttons = new bool[3], pendingButtons = new bool[3], released = new bool[3], buttonsUp = new bool[3];
        static readonly Dictionary<string, float> axes = new Dictionary<string, float>(), pendingDeltas = new Dictionary<string, float>(), deltas = new Dictionary<string, float>();
        static Vector2 pendingScroll;

        static Input()
        {
            Engine.FrameStarting += NextFrame;
            Engine.Resetting += () =>
            {
                keys.Clear();
                axes.Clear();
                pendingDeltas.Clear();
                deltas.Clear();
                pendingScroll = mouseScrollDelta = Vector2.zero;
                mousePosition = Vector3.zero;
                for (int i = 0; i < 3; i++)
                    buttons[i] = pendingButtons[i] = released[i] = buttonsUp[i] = false;
            };
        }

        public static Vector3 mousePosition { get; private set; }
        public static Vector2 mouseScrollDelta { get; private set; }

        public static bool GetKey(KeyCode key) { lock (keys) return keys.Contains(key); }
        public static bool GetMouseButton(int button) => buttons[button];
        public static bool GetMouseButtonUp(int button) => buttonsUp[button];

        public static float GetAxis(string axisName)
        {
            lock (keys)
                return (axes.TryGetValue(axisName, out float held) ? held : 0f) + (deltas.TryGetValue(axisName, out float d) ? d : 0f);
        }

        public static void HostSetKey(KeyCode key, bool down)
        {
            lock (keys)
                if (down)
                    keys.Add(key);
                else
                    keys.Remove(key);
        }

        // A press and a release between two frames still give GetMouseButtonUp in the next one.
        public static void HostButton(int button, bool down)
        {
            lock (keys)
            {
                released[button] |= pendingButtons[button] && !down;
                pendingButtons[button] = down;
            }
        }

        // Moves the pointer (pixels, origin bottom-left); "Mouse X" and "Mouse Y" give the move in the next frame.
        public static void HostMouse(Vector3 position)
        {
            lock (keys)
            {
                Delta("Mouse X", (position.x - mousePosition.x) * MouseSensitivity);
                Delta("Mouse Y", (position.y - mousePosition.y) * MouseSensitivity);
                mousePosition = position;
            }
        }

        // An axis value held until set again.
        public static void HostAxis(string axisName, float value) { lock (keys) axes[axisName] = value; }

        public static void HostScroll(Vector2 delta) { lock (keys) pendingScroll += delta; }

        static void Delta(string axis, float value)
        {
            pendingDeltas.TryGetValue(axis, out float sum);
            pendingDeltas[axis] = sum + value;
        }

        static void NextFrame()
        {
            lock (keys)
            {
                for (int i = 0; i < 3; i++)
                {
                    buttonsUp[i] = released[i];
                    released[i] = false;
                    buttons[i] = pendingButtons[i];
                }
                deltas.Clear();
                foreach (var d in pendingDeltas)
                    deltas[d.Key] = d.Value;
                pendingDeltas.Clear();
                mouseScrollDelta = pendingScroll;
                pendingScroll = Vector2.zero;
            }
        }
    }
}

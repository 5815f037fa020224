// Stand-in for the Input System's InputAction (UnityEngine.InputSystem), written for this project's build; not the engine.
using System;
using System.Collections.Generic;

namespace UnityEngine.InputSystem
{
    public class InputAction
    {
        // Every action made, for the host to list; the host may clear it when it starts over.
        public static readonly List<InputAction> All = new List<InputAction>();

        private object value;
        private int pressedFrame = -1;

        public InputAction(string name = null)
        {
            this.name = name;
            All.Add(this);
        }

        public string name { get; }

        public bool enabled { get; private set; }

        public event Action<CallbackContext> performed;

        public void Enable()
        {
            enabled = true;
        }

        public bool WasPressedThisFrame()
        {
            return pressedFrame == Time.frameCount;
        }

        // Host hook: a button press on every enabled action of that name; returns how many were performed.
        public static int HostPerform(string name, object value = null)
        {
            int count = 0;
            foreach (InputAction action in All.ToArray())
            {
                if (!action.enabled || action.name != name)
                {
                    continue;
                }
                action.value = value;
                action.pressedFrame = Time.frameCount;
                count++;
                if (action.performed == null)
                {
                    continue;
                }
                foreach (Action<CallbackContext> handler in action.performed.GetInvocationList())
                {
                    try
                    {
                        handler(new CallbackContext(action));
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                }
            }
            return count;
        }

        public readonly struct CallbackContext
        {
            public CallbackContext(InputAction action)
            {
                this.action = action;
            }

            public InputAction action { get; }

            public T ReadValue<T>() where T : struct
            {
                return action.value is T v ? v : default;
            }
        }
    }
}

// Stand-in for the Input System's InputActionReference, InputActionProperty and InputActionAsset
// (UnityEngine.InputSystem), written for this project's build; not the engine.
using System;

namespace UnityEngine.InputSystem
{
    public class InputActionReference : Object
    {
        public InputAction action { get; private set; }

        public static InputActionReference Create(InputAction action)
        {
            return new InputActionReference { action = action, name = action.name };
        }
    }

    [Serializable]
    public struct InputActionProperty
    {
        [SerializeField] private InputActionReference m_Reference;

        public InputActionProperty(InputActionReference reference)
        {
            m_Reference = reference;
        }

        public InputActionReference reference => m_Reference;

        public InputAction action => reference != null ? reference.action : null;
    }

    public class InputActionAsset : Object
    {
    }
}

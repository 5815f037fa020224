// Stand-in for Netcode for GameObjects' NetworkVariable (Unity.Netcode), written for this project's build; not the package.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Unity.Netcode
{
    public enum NetworkVariableReadPermission { Everyone, Owner }

    public enum NetworkVariableWritePermission { Server, Owner }

    // One process plays server and client, so a write is seen at once; permissions are kept, not enforced.
    [Serializable]
    public class NetworkVariable<T>
    {
        public delegate void OnValueChangedDelegate(T previousValue, T newValue);

        public OnValueChangedDelegate OnValueChanged;
        public NetworkVariableReadPermission ReadPerm;
        public NetworkVariableWritePermission WritePerm;
        [SerializeField] T internalValue;

        public NetworkVariable() { }

        public NetworkVariable(T value, NetworkVariableReadPermission readPerm = NetworkVariableReadPermission.Everyone,
            NetworkVariableWritePermission writePerm = NetworkVariableWritePermission.Server)
        {
            internalValue = value;
            ReadPerm = readPerm;
            WritePerm = writePerm;
        }

        public T Value
        {
            get => internalValue;
            set
            {
                if (EqualityComparer<T>.Default.Equals(internalValue, value))
                    return;
                var previous = internalValue;
                internalValue = value;
                OnValueChanged?.Invoke(previous, value);
            }
        }
    }
}

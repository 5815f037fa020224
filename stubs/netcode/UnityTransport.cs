// Stand-in for the Unity Transport adapter of Netcode for GameObjects (Unity.Netcode.Transports.UTP), written for this project's build; not the package.
using System;

namespace Unity.Netcode.Transports.UTP
{
    // Holds the address StartClient reports; no socket is opened (the server is stood in by NetworkManager).
    public class UnityTransport : NetworkTransport
    {
        [Serializable]
        public struct ConnectionAddressData
        {
            public string Address;
            public ushort Port;
        }

        public ConnectionAddressData ConnectionData = new ConnectionAddressData { Address = "127.0.0.1", Port = 7777 };

        public void SetConnectionData(string ipv4Address, ushort port)
        {
            ConnectionData.Address = ipv4Address;
            ConnectionData.Port = port;
        }
    }
}

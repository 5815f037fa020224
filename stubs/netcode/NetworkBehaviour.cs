// Stand-in for Netcode for GameObjects' NetworkBehaviour and RPC attributes (Unity.Netcode), written for this project's build; not the package.
using System;
using UnityEngine;

namespace Unity.Netcode
{
    // Roles come from the NetworkObject on this object or its nearest parent that has one.
    public abstract class NetworkBehaviour : MonoBehaviour
    {
        public NetworkObject NetworkObject => GetComponentInParent<NetworkObject>(true);
        public bool IsServer => NetworkManager.Singleton != null && NetworkManager.Singleton.IsServer;
        public bool IsLocalPlayer => NetworkObject is NetworkObject o && o.IsLocalPlayer;
        public ulong OwnerClientId => NetworkObject is NetworkObject o ? o.OwnerClientId : 0;

        public virtual void OnNetworkSpawn() { }
        public virtual void OnNetworkDespawn() { }
    }

    // RPC methods are plain calls here: their bodies run in this process, so the attributes only describe them.
    public enum SendTo { Server }

    public enum RpcInvokePermission { Server, Owner, Everyone }

    [AttributeUsage(AttributeTargets.Method)]
    public class RpcAttribute : Attribute
    {
        public readonly SendTo Target;
        public RpcAttribute(SendTo target) { Target = target; }
        public RpcInvokePermission InvokePermission { get; set; }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class ClientRpcAttribute : Attribute
    {
    }

    // An RPC here is a plain call made by the local client, so that is the sender the receiving side sees.
    public struct RpcParams
    {
        public RpcReceiveParams Receive => new RpcReceiveParams { SenderClientId = NetworkManager.Singleton?.LocalClientId ?? 0 };
    }

    public struct RpcReceiveParams
    {
        public ulong SenderClientId;
    }
}

// Stand-in for Netcode for GameObjects' NetworkObject and NetworkObjectReference (Unity.Netcode), written for this project's build; not the package.
using System;
using UnityEngine;

namespace Unity.Netcode
{
    public sealed class NetworkObject : MonoBehaviour
    {
        public ulong NetworkObjectId { get; private set; }
        public ulong OwnerClientId { get; private set; }
        public bool IsSpawned { get; private set; }
        internal bool IsLocalPlayer => isPlayer && IsSpawned && manager != null && OwnerClientId == manager.LocalClientId;

        internal bool sceneObject;
        // pending: spawned on the server side, not yet seen by the client (OnNetworkSpawn comes next frame).
        bool pending, isPlayer;
        NetworkManager manager;

        public void Spawn()
        {
            var nm = NetworkManager.Singleton;
            if (nm == null || !nm.IsListening)
                throw new InvalidOperationException("NetworkManager is not listening, start a client before spawning objects.");
            // Spawn here needs only a listening manager and hands the object to the server as
            // owner, although this manager is never the server; in Netcode, Spawn on a client
            // throws NotServerException.
            SpawnInternal(nm, NetworkManager.ServerClientId, false, false);
        }

        internal void SpawnInternal(NetworkManager nm, ulong owner, bool player, bool inScene)
        {
            if (IsSpawned)
                throw new InvalidOperationException("Object is already spawned");
            manager = nm;
            NetworkObjectId = nm.NextObjectId();
            OwnerClientId = owner;
            isPlayer = player;
            sceneObject = inScene;
            IsSpawned = pending = true;
            nm.spawned[NetworkObjectId] = this;
            if (inScene)
            {
                Arrive();
                return;
            }
            ulong id = NetworkObjectId;
            EngineHost.NextFrame(() =>
            {
                if (this != null && pending && id == NetworkObjectId)
                    Arrive();
            });
        }

        void Arrive()
        {
            pending = false;
            foreach (var b in Behaviours())
                try { b.OnNetworkSpawn(); }
                catch (Exception e) { Debug.LogException(e); }
        }

        /// <summary>
        /// Despawn here takes no argument and always destroys the object; Netcode's Despawn(bool
        /// destroy = true) lets the caller keep it.
        /// </summary>
        public void Despawn()
        {
            if (!IsSpawned)
                throw new InvalidOperationException("Object is not spawned");
            DespawnInternal(true);
        }

        internal void DespawnInternal(bool destroy)
        {
            manager.spawned.Remove(NetworkObjectId);
            bool seen = !pending;
            IsSpawned = pending = isPlayer = false;
            if (seen)
                foreach (var b in Behaviours())
                    try { b.OnNetworkDespawn(); }
                    catch (Exception e) { Debug.LogException(e); }
            if (destroy)
                Destroy(gameObject);
        }

        NetworkBehaviour[] Behaviours()
            => Array.FindAll(GetComponentsInChildren<NetworkBehaviour>(true), b => ReferenceEquals(b.NetworkObject, this));

        internal static NetworkObject Find(ulong id)
        {
            var nm = NetworkManager.Singleton;
            return nm != null && nm.spawned.TryGetValue(id, out var o) && o != null ? o : null;
        }
    }

    public struct NetworkObjectReference
    {
        readonly ulong id;

        NetworkObjectReference(NetworkObject networkObject)
        {
            if (networkObject == null)
                throw new ArgumentNullException(nameof(networkObject));
            if (!networkObject.IsSpawned)
                throw new ArgumentException("NetworkObjectReference can only be created from spawned NetworkObjects.");
            id = networkObject.NetworkObjectId;
        }

        NetworkObjectReference(GameObject gameObject)
            : this(gameObject == null ? throw new ArgumentNullException(nameof(gameObject)) : gameObject.GetComponent<NetworkObject>()
                ?? throw new ArgumentException("Cannot create NetworkObjectReference from GameObject without a NetworkObject component."))
        {
        }

        public bool TryGet(out NetworkObject networkObject)
        {
            networkObject = NetworkObject.Find(id);
            return networkObject != null;
        }

        public static implicit operator NetworkObjectReference(NetworkObject networkObject) => new NetworkObjectReference(networkObject);
        public static implicit operator NetworkObjectReference(GameObject gameObject) => new NetworkObjectReference(gameObject);
    }
}

// Stand-in for Netcode for GameObjects' NetworkManager, NetworkConfig and NetworkTransport (Unity.Netcode), written for this project's build; not the package.
using System;
using System.Collections.Generic;
using Unity.Netcode.Transports.UTP;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Unity.Netcode
{
    [Serializable]
    public class NetworkConfig
    {
        public NetworkTransport NetworkTransport;
        public GameObject PlayerPrefab;
        public bool ConnectionApproval;
        public byte[] ConnectionData = new byte[0];
    }

    public abstract class NetworkTransport : MonoBehaviour
    {
    }

    // The world server is not rebuilt: StartClient connects to a stand-in server in this process. It approves,
    // has the client load HostSceneName, spawns that scene's and the persistent network objects, then the
    // player. The server is client 0 and owns the scene objects; the local client is client 1.
    public class NetworkManager : MonoBehaviour
    {
        public const ulong ServerClientId = 0;
        const ulong StandInClientId = 1;

        public static string HostSceneName = "World";
        public static NetworkManager Singleton { get; private set; }

        public NetworkConfig NetworkConfig = new NetworkConfig();
        public event Action<ulong> OnClientConnectedCallback;

        public bool IsClient { get; private set; }
        public bool IsListening { get; private set; }
        public ulong LocalClientId { get; private set; }
        // Only the client role is stood in: the server's part runs inside StartClient and the RPC bodies.
        public bool IsServer => false;

        internal readonly Dictionary<ulong, NetworkObject> spawned = new Dictionary<ulong, NetworkObject>();
        ulong lastObjectId;
        int session;

        void Awake()
        {
            Singleton = this;
        }

        void OnDestroy()
        {
            if (ReferenceEquals(Singleton, this))
                Singleton = null;
        }

        public bool StartClient()
        {
            if (IsListening)
            {
                Debug.LogWarning("[Netcode] Cannot start Client while an instance is already running");
                return false;
            }
            var transport = NetworkConfig.NetworkTransport as UnityTransport;
            if (transport == null)
            {
                Debug.LogError("[Netcode] No transport has been selected!");
                return false;
            }
            if (string.IsNullOrEmpty(transport.ConnectionData.Address))
            {
                Debug.LogError("[Netcode] Invalid network endpoint: no address");
                return false;
            }
            IsClient = IsListening = true;
            int s = session;
            EngineHost.NextFrame(() =>
            {
                if (s == session)
                    Connect(transport);
            });
            return true;
        }

        void Connect(UnityTransport transport)
        {
            LocalClientId = StandInClientId;
            Debug.Log($"[Netcode] Client {LocalClientId} approved by {transport.ConnectionData.Address}:{transport.ConnectionData.Port}, loading scene {HostSceneName}");
            SceneManager.LoadScene(HostSceneName);
            int s = session;
            EngineHost.NextFrame(() =>
            {
                if (s == session)
                    Synchronize();
            });
        }

        void Synchronize()
        {
            if (SceneManager.GetActiveScene().name != HostSceneName)
            {
                Debug.LogError($"[Netcode] Scene {HostSceneName} did not load; disconnecting");
                Shutdown();
                return;
            }
            // Scene and persistent objects arrive with the scene: they get OnNetworkSpawn now, before their Start.
            foreach (var root in new List<GameObject>(EngineHost.SceneRoots()))
                foreach (var o in root.GetComponentsInChildren<NetworkObject>(true))
                    if (!o.IsSpawned)
                        o.SpawnInternal(this, ServerClientId, false, true);
            var prefab = NetworkConfig.PlayerPrefab;
            var player = prefab != null ? Instantiate(prefab).GetComponent<NetworkObject>() : null;
            if (player != null)
                player.SpawnInternal(this, LocalClientId, true, false);
            else
                Debug.LogError("[Netcode] No player prefab with a NetworkObject is set");
            OnClientConnectedCallback?.Invoke(LocalClientId);
        }

        internal ulong NextObjectId() => ++lastObjectId;

        public void Shutdown()
        {
            if (!IsListening)
                return;
            session++;
            foreach (var o in new List<NetworkObject>(spawned.Values))
                if (o != null && o.IsSpawned)
                    o.DespawnInternal(!o.sceneObject);
            spawned.Clear();
            IsClient = IsListening = false;
            LocalClientId = 0;
            Debug.Log("[Netcode] Shut down");
        }
    }
}

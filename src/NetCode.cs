using UnityEngine;
using Unity.Netcode;

/// <summary>
/// Singleton that manages the persistent network manager instance.
/// </summary>
[RequireComponent(typeof(NetworkManager))]
public class NetCode : MonoBehaviour
{
	private static NetCode inst = null;
	private NetworkManager net = null;
	public bool netcodeReady;

	/// <summary>
	/// Get the singleton instance.
	/// </summary>
	public static NetCode Get() { return inst; }

	/// <summary>
	/// Get Netcode network manager
	/// </summary>
	public NetworkManager NetworkManager() { return net; }

	/// <summary>
	/// Until this runs, NetworkManager() returns null.
	/// </summary>
	public void Init()
	{
		net = GetComponent<NetworkManager>();
		// Every connecting client must now pass the NetworkManager's approval check before it
		// joins.
		net.NetworkConfig.ConnectionApproval = true;
	}

	protected void Awake()
	{
		DontDestroyOnLoad(this);
		netcodeReady = false;
		inst = this;
	}
}

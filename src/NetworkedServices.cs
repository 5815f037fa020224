/*
 * Keeps one persistent object that holds the connection and chat network behaviours and exposes
 * them through a static singleton.
 */
using UnityEngine;
using Unity.Netcode;

/// <summary>
/// Provider of network synchronized services.
/// </summary>
[RequireComponent(typeof(ConnectionService))]
[RequireComponent(typeof(ChatService))]
public class NetworkedServices : MonoBehaviour
{
	private static NetworkedServices inst = null;
	private ConnectionService connection = null;
	private ChatService chat = null;

	/// <summary>
	/// Get the singleton instance.
	/// </summary>
	public static NetworkedServices Get() { return inst; }

	public ConnectionService Connection() { return connection; }
	public ChatService Chat() { return chat; }

	/// <summary>
	/// Connection() and Chat() return null until Init runs; Awake only registers the instance.
	/// </summary>
	public void Init()
	{
		connection = GetComponent<ConnectionService>();
		chat = GetComponent<ChatService>();
	}

	protected void Awake()
	{
		DontDestroyOnLoad(this);

		inst = this;
	}
}

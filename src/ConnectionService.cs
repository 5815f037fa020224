using Unity.Collections;
using Unity.Netcode;
using UnityEngine;

/// <summary>
/// Provide connection management services to all network sessions.
/// </summary>
public class ConnectionService : NetworkBehaviour
{
	public enum ConnectionState
	{
		None,
		Provisional,
		Approved,
		Rejected
	}

	/// <summary>
	/// Starts at None. Only Approved counts as connected; Provisional and Rejected both report
	/// false.
	/// </summary>
	private ConnectionState connectionState = ConnectionState.None;

	public ConnectionState GetConnectionState() { return connectionState; }
	public bool Connected() { return connectionState == ConnectionState.Approved; }
}

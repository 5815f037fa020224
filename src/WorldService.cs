/*
 * Holds the worlds available to the signed-in user, keyed by uuid, and tells listeners when the
 * list is refreshed. UpdateWorldsAvailable asks the backend using the user's token. The success
 * callback rebuilds the dictionary and notifies listeners, while the failure callback logs and
 * empties it.
 */
using System.Collections.Generic;
using UnityEngine;
using static BackendAPI.Contract;

/// <summary>
/// Service providing world-level functionality to clients.
/// </summary>
public class WorldService : MonoBehaviour
{
	private bool initialized = false;
	private BackendAPI api;

	public WorldInfo world = null;
	private Dictionary<string, WorldInfoFull> worlds = new Dictionary<string, WorldInfoFull>();

	private List<WorldServiceListener> listeners = new List<WorldServiceListener>();

	public interface WorldServiceListener
	{
		void OnWorldsAvailableChanged();
	}

	public class WorldInfo
	{
		private string uuid;
		private string title;
		private string owner;

		public WorldInfo(string uuid, string title, string owner)
		{
			this.uuid = uuid;
			this.title = title;
			this.owner = owner;
		}

		public string GetUUID()
		{
			return uuid;
		}
		public string GetTitle()
		{
			return title;
		}
		public string GetOwner()
		{
			return owner;
		}
	}

	/// <summary>
	/// Initialize.
	/// </summary>
	public void Initialize(BackendAPI api)
	{
		initialized = false;

		this.api = api;

		initialized = true;
	}

	/// <summary>
	/// Add world service listener.
	/// </summary>
	public void AddWorldServiceListener(WorldServiceListener listener)
	{
		listeners.Add(listener);
	}

	/// <summary>
	/// Remove world service listener.
	/// </summary>
	public void RemoveWorldServiceListener(WorldServiceListener listener)
	{
		listeners.Remove(listener);
	}

	/// <summary>
	/// Get worlds, AKA lobbies, available to this user.
	/// </summary>
	public Dictionary<string, WorldInfoFull> GetWorldsAvailable()
	{
		// Returns the live dictionary, which each backend response clears and refills in place.
		return this.worlds;
	}

	/// <summary>
	/// Download available worlds info.
	/// </summary>
	public void UpdateWorldsAvailable()
	{
		// Before Initialize this returns silently, with no request and no listener call.
		if (!initialized)
		{
			return;
		}
		this.api.GetWorlds(
			ClientServices.Get().User().GetToken(),
			OnGetWorldsSuccess,
			OnGetWorldsFailure
		);
	}

	private void OnGetWorldsSuccess(long resultCode, WorldListResponse worldListResponse)
	{
		// A non-200 code on the success path also empties the map, so a 204 reply leaves listeners
		// seeing zero worlds.
		if (resultCode == 200)
		{
			worlds.Clear();
			foreach (WorldInfoFull world in worldListResponse.data)
			{
				// Dictionary.Add throws on a repeated uuid, which ends the loop before listeners
				// are notified.
				worlds.Add(world.uuid, world);
			}
		}
		else
		{
			worlds.Clear();
		}
		foreach (WorldServiceListener listener in listeners)
		{
			listener.OnWorldsAvailableChanged();
		}
	}

	private void OnGetWorldsFailure(long resultCode, string error, string result)
	{
		Debug.Log(string.Format("WORLD_SERVICE OnGetWorldsFailure {0} {1} {2}",
			resultCode, error, result
		));
		worlds.Clear();
	}
}

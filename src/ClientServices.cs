/*
 * Starts the client's service components in a fixed order and reports progress to registered
 * listeners. Init loads the configuration, sets the frame rate and builds the backend client, then
 * pings the backend. The ping answers asynchronously, so Init returns before services are ready. A
 * reply with a compatible version continues into InitWorlds and then InitServices, which fetch
 * sibling components and pass them the shared API object. Each failure the code catches fires one
 * listener event and ends the sequence. The instance stored in Awake is reached through the static
 * Get, and most accessors return null until their stage has run.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using static BackendAPI.Contract;

/// <summary>
/// Handle available modules to provide to clients.
/// </summary>
[RequireComponent(typeof(WorldService))]
[RequireComponent(typeof(AccessControlService))]
[RequireComponent(typeof(BackendService))]
[RequireComponent(typeof(NotificationsService))]
[RequireComponent(typeof(InputService))]
[RequireComponent(typeof(DownloadManagerService))]
[RequireComponent(typeof(ResourceCacheService))]
[RequireComponent(typeof(ResourceLoaderService))]
[RequireComponent(typeof(UserService))]
[RequireComponent(typeof(VRService))]
public class ClientServices : MonoBehaviour
{
	/// <summary>
	/// Awake sets CLIENT; no code in this class selects SERVER.
	/// </summary>
	public enum Platform
	{
		CLIENT,
		SERVER
	}

	[HideInInspector]
	public bool immersive = false;

	/// <summary>
	/// Callbacks arrive as InitializationStarted first, then either one error callback or
	/// InitializationComplete.
	/// </summary>
	public interface ServicesListener
	{
		void InitializationStarted();
		void ConfigError();
		void BackendClientInitError();
		void BackendAccessError();
		void VersionError();
		void WorldInfoError();
		void ServiceInitError(Exception ex);
		void InitializationComplete();
	}

	/// <summary>
	/// The Fire methods iterate this list with foreach, so a listener must not add or remove
	/// listeners from inside a callback.
	/// </summary>
	private readonly List<ServicesListener> listeners = new();
	/// <summary>
	/// Assigned in Awake; if several instances wake, the last one wins.
	/// </summary>
	private static ClientServices inst = null;
	private Platform platform;
	private string workdir = null;

	private LoggerService logger = null;
	private AccessControlService accessControl = null;
	private BackendAPI api = null;
	private ConfigurationService config = null;
	private UserService user = null;
	private VRService vr = null;
	private WorldService worlds = null;
	private BackendService backend = null;
	private NotificationsService notifications = null;
	private InputService input = null;
	private DownloadManagerService downloadManager = null;
	private ResourceCacheService resourceCache = null;
	private ResourceLoaderService resourceLoader = null;

	/// <summary>
	/// Add service listener.
	/// </summary>
	public void AddListener(ServicesListener listener)
	{
		listeners.Add(listener);
	}

	/// <summary>
	/// Remove service listener.
	/// </summary>
	public void RemoveListener(ServicesListener listener)
	{
		listeners.Remove(listener);
	}

	/// <summary>
	/// Perform services initialization.
	/// </summary>
	public void Init(string workdir)
	{
		// Stored only for GetWorkDir; no later step in this class reads it.
		this.workdir = workdir;

		FireInitializationStarted();

		// configuration
		try
		{
			// Construction and Refresh share one try, so an exception from either is reported as a
			// config error before the frame rate or API are touched.
			config = new("client.conf");
			config.Refresh();
		}
		catch (Exception ex)
		{
			Debug.Log("SERVICES ERROR config error: " + ex.Source + " " + ex.Message);
			FireConfigError();
			return;
		}

		//
		// capability services
		//
		Application.targetFrameRate = config.Get<int>("platform", "framerate");

		// backend interface
		try
		{
			// The URI comes from the backend section of the configuration; a failing constructor
			// stops before any network request is made.
			api = new(config.Get<string>("backend", "uri"));
		}
		catch (Exception ex)
		{
			Debug.Log("SERVICES ERROR backend API initialization failed: " + ex.Source + " " + ex.Message);
			FireBackendClientInitError();
			return;
		}

		// + check backend access
		api.Ping(
			(_, r) =>
			{
				// Only the version prefix is compared: "4.1.3" passes, "4.2.0" fires VersionError,
				// and "4.10" would also pass.
				if (!r.data.ver.StartsWith("4.1"))
				{
					Debug.Log("SERVICES ERROR incompatible version");
					FireVersionError();
				}
				else
				{
					InitWorlds();
				}
			},
			(_, _, _) =>
			{
				// The failure code, message and error are discarded; listeners learn only that
				// access failed.
				Debug.Log("SERVICES ERROR backend ping failed");
				FireBackendAccessError();
			}
		);
	}

	/// <summary>
	/// This call runs outside the try in InitServices, so an exception from WorldService.Initialize
	/// does not fire ServiceInitError.
	/// </summary>
	protected void InitWorlds()
	{
		worlds = GetComponent<WorldService>();
		worlds.Initialize(api);

		InitServices();
	}

	protected void InitServices()
	{
		// All services below share one try, so the first exception skips the remaining ones,
		// leaves their fields null and fires ServiceInitError.
		try
		{
			// access control
			accessControl = GetComponent<AccessControlService>();
			accessControl.Initialize(api);

			// backend
			backend = GetComponent<BackendService>();
			backend.Initialize(api);

			// user
			user = GetComponent<UserService>();
			user.Initialize(api);

			// vr
			vr = GetComponent<VRService>();
			// VR initialization takes no API object; it only inspects the local machine.
			vr.Initialize();

			// notifications
			notifications = GetComponent<NotificationsService>();

			// input
			input = GetComponent<InputService>();

			// download manager
			downloadManager = GetComponent<DownloadManagerService>();
			// Concurrency is fixed at two downloads, while the speed cap is read from the maxdl
			// key in the net section.
			downloadManager.SetMaxConcurrentDownloads(2);
			downloadManager.SetMaxSpeed(config.Get<int>("net", "maxdl"));

			// resource cache
			resourceCache = GetComponent<ResourceCacheService>();
			// The cache root is a fixed path, independent of the workdir passed to Init.
			resourceCache.Initialize(@"c:/impulsecache");
			resourceCache.SetOnline(true);

			// loader
			resourceLoader = GetComponent<ResourceLoaderService>();
		}
		catch (Exception ex)
		{
			Debug.LogError("SERVICE ERROR " +  ex.Source + " " + ex.Message);
			Debug.LogException(ex);
			FireServiceInitError(ex);
			return;
		}

		// Reached only when every service in the try initialized without throwing.
		Debug.Log("SERVICES init complete");
		FireInitializationComplete();
	}

	protected void Awake()
	{
		// Keeps this GameObject and all its required service components alive across scene loads.
		DontDestroyOnLoad(this);

		platform = Platform.CLIENT;
		Debug.Log("PLATFORM client");

		inst = this;
	}

	/// <summary>
	/// Each Fire method calls one callback on every listener in registration order.
	/// </summary>
	protected void FireInitializationStarted()
	{
		foreach (ServicesListener listener in listeners)
			listener.InitializationStarted();
	}
	protected void FireConfigError()
	{
		foreach (ServicesListener listener in listeners)
			listener.ConfigError();
	}
	protected void FireBackendClientInitError()
	{
		foreach (ServicesListener listener in listeners)
			listener.BackendClientInitError();
	}
	protected void FireBackendAccessError()
	{
		foreach (ServicesListener listener in listeners)
			listener.BackendAccessError();
	}
	protected void FireVersionError()
	{
		foreach (ServicesListener listener in listeners)
			listener.VersionError();
	}
	protected void FireWorldInfoError()
	{
		foreach (ServicesListener listener in listeners)
			listener.WorldInfoError();
	}
	protected void FireServiceInitError(Exception ex)
	{
		foreach (ServicesListener listener in listeners)
			listener.ServiceInitError(ex);
	}
	protected void FireInitializationComplete()
	{
		foreach (ServicesListener listener in listeners)
			listener.InitializationComplete();
	}

	/// <summary>
	/// Null until Init has been called.
	/// </summary>
	public string GetWorkDir() { return workdir; }

	/// <summary>
	/// Get the singleton instance.
	/// </summary>
	public static ClientServices Get() { return inst; }

	public ConfigurationService Config() { return config; }
	public UserService User() { return user; }
	public VRService VR() { return vr; }
	public WorldService Worlds() { return worlds; }
	public AccessControlService AccessControl() { return accessControl; }
	public BackendService Backend() { return backend; }
	public LoggerService Log() { return logger; }
	public Platform GetPlatform() { return platform; }
	public NotificationsService Notifications() { return notifications; }
	public InputService Input() { return input; }
	public DownloadManagerService DownloadManager() { return downloadManager; }
	public ResourceCacheService ResourceCache() { return resourceCache; }
	public ResourceLoaderService ResourceLoader() { return resourceLoader; }
}

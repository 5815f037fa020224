using System;
using System.Collections;
using System.Collections.Generic;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.XR.Management;
using UnityEngine.SceneManagement;

/// <summary>
/// Service that provides VR-related utility functionality.
/// </summary>
public class VRService : MonoBehaviour
{
	private bool initialized = false;
	/// <summary>
	/// Stays null when no runtime is registered or its manifest can't be read.
	/// IsOpenXRRuntimeAvailable treats null as "no runtime".
	/// </summary>
	private String activeOpenXRRuntime = null;

	/// <summary>
	/// Get the active OpenXR runtime.
	/// </summary>
	public String GetActiveOpenXRRuntime()
	{
		// Both getters throw until Initialize has run. ClientServices calls it during
		// InitServices.
		if (!initialized)
		{
			throw new System.InvalidOperationException();
		}
		return activeOpenXRRuntime;
	}

	/// <summary>
	/// Determine if an active OpenXR runtime is present.
	/// </summary>
	public bool IsOpenXRRuntimeAvailable()
	{
		if (!initialized)
		{
			throw new System.InvalidOperationException();
		}
		return activeOpenXRRuntime != null;
	}

	/// <summary>
	/// Initialize.
	/// </summary>
	public void Initialize()
	{
		// Runs only once; later calls keep the first result and don't read the registry again.
		if (initialized)
		{
			return;
		}
		try
		{
			// A null path here makes ReadAllText throw. The catch below then leaves the runtime
			// null.
			String runtimeConfigFile = ActiveOpenXRRuntimeRegistryCheck();
			JObject runtimeConfig = JObject.Parse(System.IO.File.ReadAllText(runtimeConfigFile));
			// Takes runtime.name from the manifest JSON. A manifest without a "runtime" object
			// throws and is caught below.
			activeOpenXRRuntime = (String)((JObject)runtimeConfig["runtime"])["name"];
		}
		catch (Exception ex)
		{
			Debug.LogWarning(String.Format("VR_SERVICE Initialization failed: {0}", ex));
		}
		Debug.LogWarning(activeOpenXRRuntime != null ? "VR_SERVICE Initialization suceeded, active runtime: " + activeOpenXRRuntime : "VR_SERVICE Initialization failed, active runtime not found");
		// Set even when lookup failed, so the getters then report "no runtime" instead of
		// throwing.
		initialized = true;
	}

	/// <summary>
	/// Returns the manifest path only when ActiveRuntime is set and the file exists; otherwise
	/// null.
	/// </summary>
	private static String ActiveOpenXRRuntimeRegistryCheck()
	{
		try
		{
			// Registry64 reads the 64-bit view even from a 32-bit process.
			using (RegistryKey hklm64 = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
			{
				using (RegistryKey key = hklm64.OpenSubKey(@"SOFTWARE\Khronos\OpenXR\1"))
				{
					if (key != null)
					{
						object obj = key.GetValue("ActiveRuntime");
						if (obj != null)
						{
							String runtime = obj.ToString();
							if (!string.IsNullOrEmpty(runtime) && System.IO.File.Exists(runtime))
							{
								return runtime;
							}
						}
					}
				}
			}
		}
		catch (Exception ex)
		{
			throw ex;
		}
		return null;
	}

	/// <summary>
	/// Coroutine. onXRInitialized runs only after a loader became active and subsystems started; it
	/// must be non-null. On either failure it ends without calling it.
	/// </summary>
	public IEnumerator InitializeXR(Action onXRInitialized)
	{
		Debug.Log("[Lobby] Starting programmatic OpenXR initialization...");

		// Check if we have a valid asset configuration state loaded first
		if (XRGeneralSettings.Instance == null || XRGeneralSettings.Instance.Manager == null)
		{
			Debug.LogError("[Lobby] XR Plug-in Management configuration structure is missing.");
			yield break;
		}

		XRManagerSettings xrManager = XRGeneralSettings.Instance.Manager;

		// Asynchronously trigger the native backend loader plugins
		yield return xrManager.InitializeLoader();

		if (xrManager.activeLoader == null)
		{
			Debug.LogError("[Lobby] OpenXR loader initialization failed. Headset could be asleep or unplugged.");
			yield break;
		}

		Debug.Log($"[Lobby] Loader active: {xrManager.activeLoader.name}. Starting XR Subsystems...");

		// Signal tracking and rendering pathways to begin execution
		xrManager.StartSubsystems();
		yield return new WaitForEndOfFrame(); // Wait for subsystem frame sync alignment

		onXRInitialized.Invoke();
	}

	/// <summary>
	/// Safely shuts down active XR subsystems and releases native runtime loader pathways.
	/// </summary>
	/// <param name="nextSceneName">Optional scene name to load after shutdown completes.</param>
	public void ShutdownXR(string nextSceneName = null)
	{
		StartCoroutine(ShutdownXRRoutine(nextSceneName));
	}

	private IEnumerator ShutdownXRRoutine(string nextSceneName)
	{
		XRManagerSettings xrManager = XRGeneralSettings.Instance.Manager;

		// Teardown is skipped when XR never finished initializing. The scene load below still
		// happens.
		if (xrManager != null && xrManager.isInitializationComplete)
		{
			Debug.Log("[XR Shutdown] Stopping tracking and rendering subsystems...");

			// 1. Stop Subsystems (Frees up tracking, rendering, and input context allocations)
			xrManager.StopSubsystems();
			// Subsystems get a frame to stop before the loader they run on is deinitialized; keep
			// this order.
			yield return new WaitForEndOfFrame(); // Allow one frame for subsystem teardown allocations

			Debug.Log("[XR Shutdown] De-initializing loader to release runtime hooks...");

			// 2. De-initialize Loader (Unhook the OpenXR device runtime completely)
			xrManager.DeinitializeLoader();

			Debug.Log("[XR Shutdown] OpenXR runtime released cleanly.");
		}

		// 3. Optional Scene Transition after safe shutdown
		if (!string.IsNullOrEmpty(nextSceneName))
		{
			SceneManager.LoadScene(nextSceneName);
		}
	}

	/// <summary>
	/// Same stop-then-deinitialize order, done synchronously without a frame wait.
	/// </summary>
	private void OnApplicationQuit()
	{
		XRManagerSettings xrManager = XRGeneralSettings.Instance.Manager;
		if (xrManager != null && xrManager.isInitializationComplete)
		{
			// Safeguard cleanup in case XR is still running when the application exits
			xrManager.StopSubsystems();
			xrManager.DeinitializeLoader();
			Debug.Log("[XR Shutdown] Hard application exit cleanup complete.");
		}
	}
}

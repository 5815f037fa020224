// Stand-in for XR Plug-in Management (UnityEngine.XR.Management), written for this project's build; not the engine.
// One stand-in loader that starts; no device runtime is driven.
using System.Collections;

namespace UnityEngine.XR.Management
{
    public class XRLoader
    {
        public string name { get; set; }
    }

    public class XRManagerSettings
    {
        private readonly XRLoader loader = new XRLoader { name = "StandInXRLoader" };

        public XRLoader activeLoader { get; private set; }

        public bool isInitializationComplete { get; private set; }

        public IEnumerator InitializeLoader()
        {
            yield return null;
            activeLoader = loader;
            isInitializationComplete = true;
            Debug.Log($"XR loader {loader.name} initialized");
        }

        public void StartSubsystems()
        {
            // This only logs, while XR Plug-in Management starts the active loader's subsystems.
            Debug.Log(activeLoader != null ? "XR subsystems started" : "XR subsystems not started: no active loader");
        }

        public void StopSubsystems()
        {
            Debug.Log("XR subsystems stopped");
        }

        public void DeinitializeLoader()
        {
            activeLoader = null;
            isInitializationComplete = false;
            Debug.Log($"XR loader {loader.name} deinitialized");
        }
    }

    public class XRGeneralSettings
    {
        public static XRGeneralSettings Instance { get; } = new XRGeneralSettings();

        public XRManagerSettings Manager { get; } = new XRManagerSettings();
    }
}

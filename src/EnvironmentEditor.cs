/*
 * Keeps one networked sunlight value and applies it locally. On spawn and on every change, the
 * value is copied to the light, to the ambient and reflection intensity and to the skybox
 * exposure, and the listeners are notified. SetWorldSunlightIntensity checks edit permission on
 * the caller, then asks the server to write the variable.
 */
using System.Collections.Generic;
using Unity.Netcode;
using UnityEngine;

public class EnvironmentEditor : NetworkBehaviour
{
    [SerializeField] Light lightsource;
    [SerializeField]
    public NetworkVariable<float> sunlightIntensity = new NetworkVariable<float>(0f, NetworkVariableReadPermission.Everyone, NetworkVariableWritePermission.Owner);
    private readonly List<EnvironmentListener> listeners = new List<EnvironmentListener>();

    public void AddEnvironmentListener(EnvironmentListener listener)
    {
        listeners.Add(listener);
    }

    public void RemoveEnvironmentListener(EnvironmentListener listener)
    {
        listeners.Remove(listener);
    }

    public override void OnNetworkSpawn()
    {
        base.OnNetworkSpawn();
        Debug.Log("ENVIRONMENT_EDITOR NetworkSpawn");
        // Subscribed before the first apply; the handler ignores both arguments and rereads Value.
        sunlightIntensity.OnValueChanged += (float previousValue, float newValue) => { UpdateSunlightIntensity(); };
        UpdateSunlightIntensity();
    }

    protected void UpdateSunlightIntensity()
    {
        Debug.Log($"ENVIRONMENT_EDITOR sunlight intensity set to {sunlightIntensity.Value}");
        lightsource.intensity = sunlightIntensity.Value;
        RenderSettings.ambientIntensity = sunlightIntensity.Value;
        RenderSettings.reflectionIntensity = sunlightIntensity.Value;
        // Writes _Exposure on the RenderSettings skybox material, so a skybox material must be
        // assigned.
        RenderSettings.skybox.SetFloat("_Exposure", sunlightIntensity.Value);
        FireEnvironmentChanged();
    }

    protected void FireEnvironmentChanged()
    {
        foreach (EnvironmentListener listener in listeners)
        {
            listener.OnEnvironmentChanged(sunlightIntensity.Value);
        }
    }

    public void SetWorldSunlightIntensity(float sunlightIntensity)
    {
        // Permission is checked on the calling client; on refusal an error notification is shown
        // and no RPC is sent.
        if (!ClientServices.Get().AccessControl().CanEditWorld())
        {
            ClientServices.Get().Notifications().Error("You do not have permission to edit this world's properties");
            return;
        }
        SetWorldSunlightIntensityServerRpc(sunlightIntensity);
    }

    [Rpc(SendTo.Server)]
    protected void SetWorldSunlightIntensityServerRpc(float sunlightIntensity)
    {
        this.sunlightIntensity.Value = sunlightIntensity;
    }

    [ClientRpc]
    protected void WorldPropertiesSetClientRpc(float sunlightIntensity)
    {
        this.sunlightIntensity.Value = sunlightIntensity;
    }
}

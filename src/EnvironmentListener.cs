/// <summary>
/// Callback that receives a new sunlight intensity when the environment changes.
/// </summary>
public interface EnvironmentListener
{
    void OnEnvironmentChanged(float sunlightIntensity);
}

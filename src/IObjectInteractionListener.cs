/// <summary>
/// Callbacks for a WorldObject being selected, or entering or leaving a ProximityZone.
/// </summary>
public interface IObjectInteractionListener
{
    void OnObjectSelected(WorldObject o);

    void OnObjectProximityZoneEntered(WorldObject o, ProximityZone zone);

    void OnObjectProximityZoneExited(WorldObject o, ProximityZone zone);
}

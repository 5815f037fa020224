/// <summary>
/// Callback that receives the WorldObject that changed.
/// </summary>
public interface WorldObjectListener
{
    void OnWorldObjectChanged(WorldObject target);
}

/*
 * Unity lifecycle base for Netcode components. Awake, Start and Update run the Common hook and
 * then one role hook. OnNetworkSpawn calls the base and then only a role hook. Subclasses override
 * the empty virtual hooks, not the Unity methods.
 */
using Unity.Netcode;

// Splits each message into a common step and one role step: Server on the server platform, Player for the
// local player, Avatar for the other players.
public abstract class TelroRiaBehaviour : NetworkBehaviour
{
    protected enum Role
    {
        Server,
        Player,
        Avatar
    }

    /// <summary>
    /// Recomputed on every call rather than stored, so each lifecycle step uses the role as it
    /// stands at that moment. With no ClientServices instance, the role is never Server.
    /// </summary>
    protected Role GetRole()
    {
        if (ClientServices.Get() != null && ClientServices.Get().GetPlatform() == ClientServices.Platform.SERVER)
        {
            return Role.Server;
        }
        return IsLocalPlayer ? Role.Player : Role.Avatar;
    }

    /// <summary>
    /// Awake, Start and Update are not virtual, so a subclass that declares them again hides these
    /// dispatchers instead of extending them.
    /// </summary>
    protected void Awake()
    {
        CommonAwake();
        switch (GetRole())
        {
            case Role.Server: ServerAwake(); break;
            case Role.Player: PlayerAwake(); break;
            default: AvatarAwake(); break;
        }
    }

    protected void Start()
    {
        CommonStart();
        switch (GetRole())
        {
            case Role.Server: ServerStart(); break;
            case Role.Player: PlayerStart(); break;
            default: AvatarStart(); break;
        }
    }

    protected void Update()
    {
        CommonUpdate();
        switch (GetRole())
        {
            case Role.Server: ServerUpdate(); break;
            case Role.Player: PlayerUpdate(); break;
            default: AvatarUpdate(); break;
        }
    }

    /// <summary>
    /// Unlike the other steps, there is no Common hook here, so spawn work that every role needs
    /// has to be repeated in each role override.
    /// </summary>
    public override void OnNetworkSpawn()
    {
        base.OnNetworkSpawn();
        switch (GetRole())
        {
            case Role.Server: ServerOnNetworkSpawn(); break;
            case Role.Player: PlayerOnNetworkSpawn(); break;
            default: AvatarOnNetworkSpawn(); break;
        }
    }

    protected virtual void CommonAwake() { }
    protected virtual void ServerAwake() { }
    protected virtual void PlayerAwake() { }
    protected virtual void AvatarAwake() { }
    protected virtual void CommonStart() { }
    protected virtual void ServerStart() { }
    protected virtual void PlayerStart() { }
    protected virtual void AvatarStart() { }
    protected virtual void CommonUpdate() { }
    protected virtual void ServerUpdate() { }
    protected virtual void PlayerUpdate() { }
    protected virtual void AvatarUpdate() { }
    protected virtual void ServerOnNetworkSpawn() { }
    protected virtual void PlayerOnNetworkSpawn() { }
    protected virtual void AvatarOnNetworkSpawn() { }
}

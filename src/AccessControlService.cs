/*
 * Polls the backend every ten seconds for the current user's access to the current world, keeps it
 * as an integer bitmask, and answers permission checks from that mask. Initialize must supply the
 * BackendAPI before checks return anything but false. Object edit and delete checks also pass for
 * the object's owner, whatever the mask holds.
 */
using UnityEngine;

public class AccessControlService : MonoBehaviour
{
    private bool initialized = false;
    private BackendAPI api;

    private float elapsedSinceLastSync = 0.0f;
    /// <summary>
    /// Bitmask of granted permissions; 0 grants nothing until the first successful sync.
    /// </summary>
    private int access = 0;

    /// <summary>
    /// Each flag is one bit so they combine; for example, access 6 means create and edit.
    /// </summary>
    private static int PERMISSION_VISIT = 1;
    private static int PERMISSION_CREATE = 2;
    private static int PERMISSION_EDIT = 4;
    private static int PERMISSION_DELETE = 8;

    public bool IsInitialized()
    {
        return initialized;
    }

    public void Initialize(BackendAPI api)
    {
        this.api = api;
        initialized = true;
    }

    protected void Update()
    {
        elapsedSinceLastSync += Time.deltaTime;
        // The timer is reset to zero rather than reduced by 10, so any time past the threshold is
        // dropped.
        if (elapsedSinceLastSync > 10.0f)
        {
            elapsedSinceLastSync = 0.0f;
            Sync();
        }
    }

    public void Sync()
    {
       // Without a logged-in user or a loaded world there is nothing to query, so the current mask
       // is kept.
       if (ClientServices.Get().User().GetCurrentUser() == null || ClientServices.Get().Worlds().world == null)
       {
           return;
        }

        string userID = ClientServices.Get().User().GetToken();
        string worldID = ClientServices.Get().Worlds().world.GetUUID();

        Debug.Log("ACCESS_CONTROL syncing access for " + worldID);
        // The answer arrives asynchronously in OnGetWorldAccessSuccess; a failure is only logged
        // and leaves access at its previous value.
        api.GetWorldAccess(
            userID,
            worldID,
            OnGetWorldAccessSuccess,
            (code, message, error) => {
                Debug.Log(string.Format("{0} {1} {2}", code, message, error));
            });
    }

    public bool CanDeleteWorldObject(WorldObject worldObject)
    {
        if (!initialized)
        {
            return false;
        }
        
        // The owner, matched by the current user's email, may delete without the delete bit.
        return 
            worldObject.owner.Value.ToString() == ClientServices.Get().User().GetCurrentUser().email ||
            HasPermission(PERMISSION_DELETE);
    }

    public bool CanEditWorldObject(WorldObject worldObject)
    {
        if (!initialized)
        {
            return false;
        }

        return 
            worldObject.owner.Value.ToString() == ClientServices.Get().User().GetCurrentUser().email ||
            HasPermission(PERMISSION_EDIT);
    }

    public bool CanCreateWorldContent()
    {
        if (!initialized)
        {
            return false;
        }

        return HasPermission(PERMISSION_CREATE);
    }

    public bool CanEditWorld()
    {
        if (!initialized)
        {
            return false;
        }

        // Either the create bit or the edit bit is enough.
        return HasPermission(PERMISSION_CREATE) || HasPermission(PERMISSION_EDIT);
    }

    protected void OnGetWorldAccessSuccess(long code, BackendAPI.Contract.WorldAccessResponse response)
    {
        // int.Parse throws on a non-numeric string, which leaves access unchanged.
        access = int.Parse(response.data.access);
        Debug.Log(string.Format("ACCESS_CONTROL access {0}", access));
    }

    protected bool HasPermission(int permissionBitmask)
    {
        // Every bit in the mask must be set: access 5 passes mask 4, but fails a combined mask of
        // 6.
        return (access & permissionBitmask) == permissionBitmask;
    }
}

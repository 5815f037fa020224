/*
 * Lets a client create and edit shared world objects over Netcode for GameObjects. Two separate
 * mode flags gate the work: creating must be on before SpawnModel or SpawnPrim send anything, and
 * editing must be on before an object can be selected or changed. A selection arrives through
 * OnObjectSelected and passes through SetTarget, which moves the red outline and the collider
 * overlay and notifies the registered listeners. Each public edit method checks the mode, the
 * selection and the access rules on the calling client, then sends a server RPC. That RPC writes
 * the matching network variable on the object's WorldObject, ModelObject or PrimObject component,
 * and the value replicates to every client from there.
 */
using System;
using System.Collections.Generic;
using ColliderVisualizer;
using Newtonsoft.Json;
using Unity.Netcode;
using UnityEngine;

/// <summary>
/// Implements IObjectInteractionListener so the selection system can hand this editor the chosen
/// WorldObject and report proximity zone events.
/// </summary>
public class ObjectEditor : NetworkBehaviour, IObjectInteractionListener
{
    /// <summary>
    /// Controls whether spawn calls are honoured. It is independent of EditMode, so both modes can
    /// be on at once.
    /// </summary>
    public enum CreateMode
    {
        Idle,
        Creating
    }

    /// <summary>
    /// Controls whether selection and edits are honoured. While it is Idle, SetTarget ignores every
    /// call and the target stays null.
    /// </summary>
    public enum EditMode
    {
        Idle,
        Editing
    }

    /// <summary>
    /// Starts as Idle, the enum's zero value, because Awake sets only editMode.
    /// </summary>
    private CreateMode createMode;
    private EditMode editMode;

    /// <summary>
    /// Instantiated by SpawnModelServerRpc. It must carry NetworkObject, WorldObject and
    /// ModelObject components, because that method fetches all three and uses them without null
    /// checks.
    /// </summary>
    [SerializeField] private GameObject modelObjectPrefab;

    /// <summary>
    /// Parent transform under which the server instantiates every spawned model and primitive.
    /// </summary>
    [SerializeField] private Transform objects;

    /// <summary>
    /// Instantiated by SpawnPrimServerRpc. It must carry NetworkObject, WorldObject and PrimObject
    /// components.
    /// </summary>
    [SerializeField] private GameObject primObjectPrefab;


    /// <summary>
    /// Listeners are called in registration order on each target change. The list accepts
    /// duplicates, and Remove drops only the first match.
    /// </summary>
    private readonly List<EditTargetListener> editTargetListeners = new();


    private readonly List<Transform> objectsInProximity = new();
    private Transform player = null;

    /// <summary>
    /// The object selected on this client. It can be non-null only while editMode is Editing,
    /// because SetTarget refuses the other mode and SetEditing(false) clears it before switching.
    /// </summary>
    private GameObject target;

    public void AddEditTargetListener(EditTargetListener listener)
    {
        editTargetListeners.Add(listener);
    }

    public void RemoveEditTargetListener(EditTargetListener listener)
    {
        editTargetListeners.Remove(listener);
    }

    public EditMode GetEditMode()
    {
        return editMode;
    }

    public CreateMode GetCreateMode()
    {
        return createMode;
    }

    /// <summary>
    /// Sets editMode explicitly, while createMode relies on its default of Idle.
    /// </summary>
    protected void Awake()
    {
        editMode = EditMode.Idle;
    }

    /// <summary>
    /// Adds a new Outline component on every call, so the caller must remove the previous one
    /// first, as SetTarget does. A null target is ignored.
    /// </summary>
    protected static void AddOutline(GameObject target)
    {
        if (target != null)
        {
            var outline = target.AddComponent<Outline>();
            outline.OutlineColor = Color.red;
            outline.OutlineWidth = 5f;
            outline.OutlineMode = Outline.Mode.OutlineAll;
            outline.enabled = true;
        }
    }

    /// <summary>
    /// Adds a ColliderVisualizer with the SolidAndWire shader and a black wire, and calls
    /// Initialize before enabling it. A null target is ignored.
    /// </summary>
    protected void AddColliderVisual(GameObject target)
    {
        if (target != null)
        {
            var colliderVisual = target.AddComponent<ColliderVisualizer.ColliderVisualizer>();
            colliderVisual.coloredShader = Shader.Find("ColliderVisualizer/SolidAndWire");
            colliderVisual.WireColor = Color.black;
            colliderVisual.Initialize();
            colliderVisual.enabled = true;
        }
    }

    /// <summary>
    /// Destroy takes effect at the end of the current frame, so the Outline stays attached until
    /// then.
    /// </summary>
    protected static void RemoveOutline(GameObject target)
    {
        if (target != null)
        {
            var outline = target.GetComponent<Outline>();
            if (outline != null) Destroy(outline);
        }
    }

    /// <summary>
    /// Removes the overlay added by AddColliderVisual. A null target or a missing component does
    /// nothing.
    /// </summary>
    protected static void RemoveColliderVisual(GameObject target)
    {
        if (target != null)
        {
            var colliderVisual = target.GetComponent<ColliderVisualizer.ColliderVisualizer>();
            if (colliderVisual != null) Destroy(colliderVisual);
        }
    }

    /// <summary>
    /// Turning creating on requires CanCreateWorldContent. If that is denied, an error is shown and
    /// the mode stays as it was. Turning creating off is never refused.
    /// </summary>
    public void SetCreating(bool isCreating)
    {
        if (isCreating && !ClientServices.Get().AccessControl().CanCreateWorldContent())
        {
            ClientServices.Get().Notifications()
                .Error("You do not have permission to create content in this world");
            return;
        }

        // The info message appears only on a change from Idle to Creating, not when creating is
        // enabled again while already on.
        if (createMode != CreateMode.Creating && isCreating)
            ClientServices.Get().Notifications().Info("Creating mode");

        createMode = isCreating ? CreateMode.Creating : CreateMode.Idle;
    }

    /// <summary>
    /// Follows the same pattern as SetCreating, but checks CanEditWorld.
    /// </summary>
    public void SetEditing(bool isEditing)
    {
        if (isEditing && !ClientServices.Get().AccessControl().CanEditWorld())
        {
            ClientServices.Get().Notifications()
                .Error("You do not have permission to edit this world");
            return;
        }

        if (editMode != EditMode.Editing && isEditing)
            ClientServices.Get().Notifications().Info("Editing mode");

        // Clears the selection before the mode changes. SetTarget returns early outside Editing,
        // so moving this call after the assignment would leave the outline and the stale target in
        // place.
        if (!isEditing) SetTarget(null);

        editMode = isEditing ? EditMode.Editing : EditMode.Idle;
    }

    /// <summary>
    /// If permission is denied, SetCreating leaves the mode at Idle, so the next toggle tries to
    /// enable creating again.
    /// </summary>
    public void ToggleCreating()
    {
        SetCreating(createMode != CreateMode.Creating);
    }

    public void ToggleEditing()
    {
        SetEditing(editMode != EditMode.Editing);
    }

    /// <summary>
    /// Does nothing outside Editing. On a real change it strips the highlight from the old object,
    /// stores and highlights the new one, then calls each listener with the new target first and
    /// the old one second. Passing the current target again notifies no one, and either listener
    /// argument may be null.
    /// </summary>
    protected void SetTarget(GameObject target)
    {
        if (editMode != EditMode.Editing) return;

        if (this.target != target)
        {
            var oldTarget = this.target;
            RemoveOutline(this.target);
            RemoveColliderVisual(this.target);
            this.target = target;
            AddOutline(this.target);
            AddColliderVisual(this.target);

            foreach (var listener in editTargetListeners) listener.OnEditTargetChanged(this.target, oldTarget);
        }
    }

    /// <summary>
    /// Unity's overloaded null comparison also treats a destroyed GameObject as null, so a target
    /// that has been destroyed yields null here.
    /// </summary>
    public Transform GetTarget()
    {
        return target == null ? null : target.transform;
    }

    protected void Update()
    {
    }

    /// <summary>
    /// Uses a scale of 1 and no audio source.
    /// </summary>
    public void SpawnModel(string url, string name, string text)
    {
        SpawnModel(url, name, text, 1f, null, null, null);
    }

    /// <summary>
    /// The single float is applied to all three axes, so a scale of 2 becomes (2, 2, 2).
    /// </summary>
    public void SpawnModel(string url, string name, string text, float scale)
    {
        SpawnModel(url, name, text, scale, null, null, null);
    }

    /// <summary>
    /// Derives the position and yaw from the main camera, which must exist and have a parent
    /// transform.
    /// </summary>
    public void SpawnModel(string url, string name, string text, float scale, string audiosourceURL,
        string audiosourceAssetCollectionURL, string audiosourceAssetID)
    {
        var playerTransform = Camera.main.transform;
        // The spawn point is 3 units along the forward axis of the camera's parent, converted from
        // that parent's local space into world space.
        var position = playerTransform.parent.TransformPoint(Vector3.forward * 3);
        // Keeps only the y part of the rotation axis. A camera turned 90 degrees about (0, 1, 0)
        // gives the same 90 degree yaw, while the x and z parts of any tilt axis are zeroed.
        playerTransform.rotation.ToAngleAxis(out var angle, out var axis);
        axis.x = axis.z = 0;
        var orientation = Quaternion.AngleAxis(angle, axis);

        SpawnModel(url, name, text, position, orientation, Vector3.one * scale, audiosourceURL,
            audiosourceAssetCollectionURL, audiosourceAssetID);
    }

    /// <summary>
    /// Explicit-placement overload. It returns silently outside Creating mode and repeats the
    /// permission check, because it can be called directly without passing through SetCreating.
    /// </summary>
    public void SpawnModel(string url, string name, string text, Vector3 position, Quaternion rotation, Vector3 scale,
        string audiosourceURL, string audiosourceAssetCollectionURL, string audiosourceAssetID)
    {
        if (createMode != CreateMode.Creating) return;

        if (!ClientServices.Get().AccessControl().CanCreateWorldContent())
        {
            ClientServices.Get().Notifications()
                .Error("You do not have permission to create content in this world");
            return;
        }

        // The current user's email is sent to the server and stored as the object's creator.
        var inventoryItemCreator = ClientServices.Get().User().GetCurrentUser().email;

        SpawnModelServerRpc(OwnerClientId, url, name, inventoryItemCreator, text, position, rotation, scale,
            audiosourceURL, audiosourceAssetCollectionURL, audiosourceAssetID);
    }

    /// <summary>
    /// Spawns a primitive 3 units ahead of the camera parent with white color, no texture URI, unit
    /// scale and no audio source.
    /// </summary>
    public void SpawnPrim(PrimitiveType type, string name, string text, string textureAssetCollectionURI,
        string textureAssetID)
    {
        SpawnPrim(type, name, text, textureAssetCollectionURI, textureAssetID, null, null, null);
    }

    public void SpawnPrim(PrimitiveType type, string name, string text,
        string textureAssetCollectionURI, string textureAssetID, string audiosourceURL,
        string audiosourceAssetCollectionURL, string audiosourceAssetID)
    {
        // Uses the same placement as the SpawnModel overload: 3 units ahead in the camera parent's
        // space, with yaw only.
        var playerTransform = Camera.main.transform;
        var position = playerTransform.parent.TransformPoint(Vector3.forward * 3);
        playerTransform.rotation.ToAngleAxis(out var angle, out var axis);
        axis.x = axis.z = 0;
        var orientation = Quaternion.AngleAxis(angle, axis);

        SpawnPrim(type, name, text, Color.white, null, position, orientation,
            Vector3.one, textureAssetCollectionURI, textureAssetID, audiosourceURL,
            audiosourceAssetCollectionURL, audiosourceAssetID);
    }

    public void SpawnPrim(PrimitiveType type, string name, string text, Color color, string textureURI,
        Vector3 position, Quaternion rotation, Vector3 scale, string textureAssetCollectionURI, string textureAssetID,
        string audiosourceURL, string audiosourceAssetCollectionURL, string audiosourceAssetID)
    {
        // Applies the same mode gate and permission gate as the full SpawnModel overload.
        if (createMode != CreateMode.Creating) return;

        if (!ClientServices.Get().AccessControl().CanCreateWorldContent())
        {
            ClientServices.Get().Notifications()
                .Error("You do not have permission to create content in this world");
            return;
        }

        var inventoryItemCreator = ClientServices.Get().User().GetCurrentUser().email;

        SpawnPrimServerRpc(OwnerClientId, type, name, inventoryItemCreator, text, color, textureURI, position,
            rotation, scale, textureAssetCollectionURI, textureAssetID, audiosourceURL, audiosourceAssetCollectionURL,
            audiosourceAssetID);
    }

    /// <summary>
    /// Locked objects are skipped silently, with no notification, before the permission check runs.
    /// The target is assumed to carry a WorldObject.
    /// </summary>
    public void DeleteTarget()
    {
        if (editMode != EditMode.Editing) return;
        if (target == null) return;

        var worldObject = target.GetComponent<WorldObject>();
        if (worldObject.locked.Value) return;

        if (!ClientServices.Get().AccessControl().CanDeleteWorldObject(worldObject))
        {
            ClientServices.Get().Notifications()
                .Error("You do not have permission to delete " + worldObject.objectName.Value);
            return;
        }

        // The GameObject converts implicitly to a NetworkObjectReference, so the target needs a
        // spawned NetworkObject.
        DeleteTargetServerRpc(target);
    }

    /// <summary>
    /// Unlike DeleteTarget and TransformTarget, this setter and the other property setters do not
    /// read the locked flag, so text can change on a locked object.
    /// </summary>
    public void SetTargetText(string text)
    {
        if (editMode != EditMode.Editing) return;

        if (target == null) return;

        if (!ClientServices.Get().AccessControl().CanEditWorldObject(target.GetComponent<WorldObject>()))
        {
            ClientServices.Get().Notifications()
                .Error("You do not have permission to edit " + target.GetComponent<WorldObject>().objectName.Value);
            return;
        }

        SetTargetTextServerRpc(target, text);
    }

    /// <summary>
    /// There is no lock check here, which is what lets a locked object be unlocked again.
    /// </summary>
    public void SetTargetLocked(bool locked)
    {
        if (editMode != EditMode.Editing) return;

        if (target == null) return;

        if (!ClientServices.Get().AccessControl().CanEditWorldObject(target.GetComponent<WorldObject>()))
        {
            ClientServices.Get().Notifications()
                .Error("You do not have permission to edit " + target.GetComponent<WorldObject>().objectName.Value);
            return;
        }

        SetTargetLockedServerRpc(target, locked);
    }

    public void SetTargetInvisible(bool invisible)
    {
        if (editMode != EditMode.Editing) return;

        if (target == null) return;

        if (!ClientServices.Get().AccessControl().CanEditWorldObject(target.GetComponent<WorldObject>()))
        {
            ClientServices.Get().Notifications()
                .Error("You do not have permission to edit " + target.GetComponent<WorldObject>().objectName.Value);
            return;
        }

        SetTargetInvisibleServerRpc(target, invisible);
    }

    /// <summary>
    /// The arguments are deltas applied on the server. Translation is added in world space,
    /// rotation is multiplied in front of the local rotation, and scale is added to the local
    /// scale, so identity and Vector3.zero leave rotation and scale unchanged. Locked objects are
    /// ignored silently.
    /// </summary>
    public void TransformTarget(Vector3 translation, Quaternion rotation, Vector3 scale)
    {
        if (editMode != EditMode.Editing) return;
        if (target == null) return;

        var worldObject = target.GetComponent<WorldObject>();
        if (worldObject.locked.Value) return;

        if (!ClientServices.Get().AccessControl().CanEditWorldObject(worldObject))
        {
            ClientServices.Get().Notifications()
                .Error("You do not have permission to edit " + worldObject.objectName.Value);
            return;
        }


        TransformTargetServerRpc(target, translation, rotation, scale);
    }

    /// <summary>
    /// Moves the target along world x by 0.1, or by 0.5 when fast. For example, from x = 2 one fast
    /// call ends at x = 2.5. The identity rotation and zero scale delta keep rotation and scale as
    /// they are.
    /// </summary>
    public void MoveRight(bool fast)
    {
        var translation = new Vector3(fast ? 0.5f : 0.1f, 0f, 0f);
        TransformTarget(translation, Quaternion.identity, Vector3.zero);
    }


    /// <summary>
    /// Mirrors MoveRight with negative x. From x = 2 a slow call ends at x = 1.9.
    /// </summary>
    public void MoveLeft(bool fast)
    {
        var translation = new Vector3(fast ? -0.5f : -0.1f, 0f, 0f);
        TransformTarget(translation, Quaternion.identity, Vector3.zero);
    }


    /// <summary>
    /// Returns true once the request has been sent, not once the server has applied it. It returns
    /// false for the wrong mode, no target or denied permission.
    /// </summary>
    public bool SetTargetColor(Color color)
    {
        if (editMode != EditMode.Editing) return false;
        if (target == null) return false;

        if (!ClientServices.Get().AccessControl().CanEditWorldObject(target.GetComponent<WorldObject>()))
        {
            ClientServices.Get().Notifications()
                .Error("You do not have permission to edit " + target.GetComponent<WorldObject>().objectName.Value);
            return false;
        }

        SetTargetColorServerRpc(target, color);

        return true;
    }


    /// <summary>
    /// The parameters arrive in the order URL, asset ID, collection URL, and that order is kept in
    /// the server RPC call.
    /// </summary>
    public void SetTargetTexture(string textureURL, string textureAssetID, string textureAssetCollectionURL)
    {
        if (editMode != EditMode.Editing) return;
        if (target == null) return;

        if (!ClientServices.Get().AccessControl().CanEditWorldObject(target.GetComponent<WorldObject>()))
        {
            ClientServices.Get().Notifications()
                .Error("You do not have permission to edit " + target.GetComponent<WorldObject>().objectName.Value);
            return;
        }

        SetTargetTextureServerRpc(target, textureURL, textureAssetID, textureAssetCollectionURL);
    }

    /// <summary>
    /// Writes to audio fields held on WorldObject, so it applies to models and primitives alike.
    /// </summary>
    public void SetTargetAudiosourceURL(string audiosourceURL, string audiosourceAssetID,
        string audiosourceAssetCollectionURL)
    {
        if (editMode != EditMode.Editing) return;
        if (target == null) return;

        if (!ClientServices.Get().AccessControl().CanEditWorldObject(target.GetComponent<WorldObject>()))
        {
            ClientServices.Get().Notifications()
                .Error("You do not have permission to edit " + target.GetComponent<WorldObject>().objectName.Value);
            return;
        }

        SetTargetAudiosourceURLServerRpc(target, audiosourceURL, audiosourceAssetID, audiosourceAssetCollectionURL);
    }

    public void SetTargetLoopPlayback(bool loopPlayback)
    {
        if (editMode != EditMode.Editing) return;
        if (target == null) return;

        if (!ClientServices.Get().AccessControl().CanEditWorldObject(target.GetComponent<WorldObject>()))
        {
            ClientServices.Get().Notifications()
                .Error("You do not have permission to edit " + target.GetComponent<WorldObject>().objectName.Value);
            return;
        }

        SetTargetLoopPlaybackServerRpc(target, loopPlayback);
    }

    public void SetTargetAudioAutoplay(bool audioAutoplay)
    {
        if (editMode != EditMode.Editing) return;
        if (target == null) return;

        if (!ClientServices.Get().AccessControl().CanEditWorldObject(target.GetComponent<WorldObject>()))
        {
            ClientServices.Get().Notifications()
                .Error("You do not have permission to edit " + target.GetComponent<WorldObject>().objectName.Value);
            return;
        }

        SetTargetAudioAutoplayServerRpc(target, audioAutoplay);
    }

    /// <summary>
    /// The volume is forwarded without clamping.
    /// </summary>
    public void SetTargetVolume(float volume)
    {
        if (editMode != EditMode.Editing) return;
        if (target == null) return;

        if (!ClientServices.Get().AccessControl().CanEditWorldObject(target.GetComponent<WorldObject>()))
        {
            ClientServices.Get().Notifications()
                .Error("You do not have permission to edit " + target.GetComponent<WorldObject>().objectName.Value);
            return;
        }

        SetTargetVolumeServerRpc(target, volume);
    }

    /// <summary>
    /// The distance is forwarded unchanged, and no relation to the max distance is enforced here.
    /// </summary>
    public void SetTargetMinDistance(float distance)
    {
        if (editMode != EditMode.Editing) return;
        if (target == null) return;

        if (!ClientServices.Get().AccessControl().CanEditWorldObject(target.GetComponent<WorldObject>()))
        {
            ClientServices.Get().Notifications()
                .Error("You do not have permission to edit " + target.GetComponent<WorldObject>().objectName.Value);
            return;
        }

        SetTargetMinDistanceServerRpc(target, distance);
    }

    public void SetTargetMaxDistance(float distance)
    {
        if (editMode != EditMode.Editing) return;
        if (target == null) return;

        if (!ClientServices.Get().AccessControl().CanEditWorldObject(target.GetComponent<WorldObject>()))
        {
            ClientServices.Get().Notifications()
                .Error("You do not have permission to edit " + target.GetComponent<WorldObject>().objectName.Value);
            return;
        }

        SetTargetMaxDistanceServerRpc(target, distance);
    }

    public void SetTargetCollidable(bool collidable)
    {
        if (editMode != EditMode.Editing) return;
        if (target == null) return;

        if (!ClientServices.Get().AccessControl().CanEditWorldObject(target.GetComponent<WorldObject>()))
        {
            ClientServices.Get().Notifications()
                .Error("You do not have permission to edit " + target.GetComponent<WorldObject>().objectName.Value);
            return;
        }

        SetTargetCollidableServerRpc(target, collidable);
    }

    /// <summary>
    /// The content flags and distance are forwarded as given. The audio variants below follow the
    /// same shape.
    /// </summary>
    public void SetTargetContentOnInteraction(bool v)
    {
        if (editMode != EditMode.Editing) return;
        if (target == null) return;

        if (!ClientServices.Get().AccessControl().CanEditWorldObject(target.GetComponent<WorldObject>()))
        {
            ClientServices.Get().Notifications()
                .Error("You do not have permission to edit " + target.GetComponent<WorldObject>().objectName.Value);
            return;
        }

        SetTargetContentOnInteractionServerRpc(target, v);
    }

    public void SetTargetContentOnProximity(bool v)
    {
        if (editMode != EditMode.Editing) return;
        if (target == null) return;

        if (!ClientServices.Get().AccessControl().CanEditWorldObject(target.GetComponent<WorldObject>()))
        {
            ClientServices.Get().Notifications()
                .Error("You do not have permission to edit " + target.GetComponent<WorldObject>().objectName.Value);
            return;
        }

        SetTargetContentOnProximityServerRpc(target, v);
    }

    public void SetTargetContentOnProximityDistance(float v)
    {
        if (editMode != EditMode.Editing) return;
        if (target == null) return;

        if (!ClientServices.Get().AccessControl().CanEditWorldObject(target.GetComponent<WorldObject>()))
        {
            ClientServices.Get().Notifications()
                .Error("You do not have permission to edit " + target.GetComponent<WorldObject>().objectName.Value);
            return;
        }

        SetTargetContentOnProximityDistanceServerRpc(target, v);
    }

    public void SetTargetAudioOnInteraction(bool v)
    {
        if (editMode != EditMode.Editing) return;
        if (target == null) return;

        if (!ClientServices.Get().AccessControl().CanEditWorldObject(target.GetComponent<WorldObject>()))
        {
            ClientServices.Get().Notifications()
                .Error("You do not have permission to edit " + target.GetComponent<WorldObject>().objectName.Value);
            return;
        }

        SetTargetAudioOnInteractionServerRpc(target, v);
    }

    public void SetTargetAudioOnProximity(bool v)
    {
        if (editMode != EditMode.Editing) return;
        if (target == null) return;

        if (!ClientServices.Get().AccessControl().CanEditWorldObject(target.GetComponent<WorldObject>()))
        {
            ClientServices.Get().Notifications()
                .Error("You do not have permission to edit " + target.GetComponent<WorldObject>().objectName.Value);
            return;
        }

        SetTargetAudioOnProximityServerRpc(target, v);
    }

    public void SetTargetAudioOnProximityDistance(float v)
    {
        if (editMode != EditMode.Editing) return;
        if (target == null) return;

        if (!ClientServices.Get().AccessControl().CanEditWorldObject(target.GetComponent<WorldObject>()))
        {
            ClientServices.Get().Notifications()
                .Error("You do not have permission to edit " + target.GetComponent<WorldObject>().objectName.Value);
            return;
        }

        SetTargetAudioOnProximityDistanceServerRpc(target, v);
    }

    /// <summary>
    /// Runs on the server for any client that calls it. The object is instantiated under objects
    /// and spawned first, and only after Spawn are its network variables filled and its transform
    /// set.
    /// </summary>
    [Rpc(SendTo.Server, InvokePermission = RpcInvokePermission.Everyone)]
    public void SpawnModelServerRpc(ulong invoker, string url, string name, string creator, string text,
        Vector3 position, Quaternion rotation, Vector3 scale, string audiosourceURL,
        string audiosourceAssetCollectionURL, string audiosourceAssetID)
    {
        var resource = GameObject.Instantiate(modelObjectPrefab, objects);
        var networkObject = resource.GetComponent<NetworkObject>();
        networkObject.Spawn();
        ModelObjectSpawnedClientRpc(networkObject);

        var worldObject = resource.GetComponent<WorldObject>();
        worldObject.objectName.Value = name;
        worldObject.creator.Value = creator;
        worldObject.objectText.Value = text;
        // Uses the server's local time, formatted with the server's current culture.
        worldObject.createdOn.Value = DateTime.Now.ToString();

        var worldModelObject = resource.GetComponent<ModelObject>();
        worldModelObject.modelURL.Value = url;
        worldModelObject.audiosourceURL.Value = audiosourceURL;
        worldModelObject.audiosourceAssetCollectionURL.Value = audiosourceAssetCollectionURL;
        worldModelObject.audiosourceAssetID.Value = audiosourceAssetID;

        // Position, rotation and scale are applied after the network variables have been written.
        networkObject.transform.position = position;
        networkObject.transform.rotation = rotation;
        networkObject.transform.localScale = scale;
    }

    /// <summary>
    /// Follows the same sequence as SpawnModelServerRpc but fills the PrimObject fields.
    /// SpawnPrim's defaults, such as white and a null texture URI, land here as sent.
    /// </summary>
    [Rpc(SendTo.Server, InvokePermission = RpcInvokePermission.Everyone)]
    public void SpawnPrimServerRpc(ulong invoker, PrimitiveType type, string name, string creator, string text,
        Color color, string textureURI, Vector3 position, Quaternion rotation, Vector3 scale,
        string textureAssetCollectionURI, string textureAssetID, string audiosourceURL,
        string audiosourceAssetCollectionURL, string audiosourceAssetID)
    {
        var resource = GameObject.Instantiate(primObjectPrefab, objects);
        var networkObject = resource.GetComponent<NetworkObject>();
        networkObject.Spawn();
        PrimObjectSpawnedClientRpc(networkObject);

        var worldObject = resource.GetComponent<WorldObject>();
        worldObject.objectName.Value = name;
        worldObject.creator.Value = creator;
        worldObject.objectText.Value = text;
        worldObject.createdOn.Value = DateTime.Now.ToString();

        var worldPrimObject = resource.GetComponent<PrimObject>();

        worldPrimObject.primColor.Value = color;
        worldPrimObject.primType.Value = type;
        worldPrimObject.primTextureURL.Value = textureURI;
        worldPrimObject.textureAssetCollectionURL.Value = textureAssetCollectionURI;
        worldPrimObject.textureAssetID.Value = textureAssetID;
        worldPrimObject.audiosourceURL.Value = audiosourceURL;
        worldPrimObject.audiosourceAssetCollectionURL.Value = audiosourceAssetCollectionURL;
        worldPrimObject.audiosourceAssetID.Value = audiosourceAssetID;

        networkObject.transform.position = position;
        networkObject.transform.rotation = rotation;
        networkObject.transform.localScale = scale;
    }

    /// <summary>
    /// Resolves the reference on the server. If the object no longer exists or is not spawned,
    /// nothing happens, so a second delete of the same object does nothing.
    /// </summary>
    [Rpc(SendTo.Server, InvokePermission = RpcInvokePermission.Everyone)]
    protected void DeleteTargetServerRpc(NetworkObjectReference target)
    {
        if (target.TryGet(out var obj))
        {
            var networkObject = obj.GetComponent<NetworkObject>();
            if (networkObject != null && networkObject.IsSpawned) networkObject.Despawn();
        }
    }

    /// <summary>
    /// For example, position (1, 0, 0) with translation (0.5, 0, 0) becomes (1.5, 0, 0), and scale
    /// (1, 1, 1) plus a zero delta stays (1, 1, 1).
    /// </summary>
    [Rpc(SendTo.Server, InvokePermission = RpcInvokePermission.Everyone)]
    protected void TransformTargetServerRpc(NetworkObjectReference target, Vector3 translation, Quaternion rotation,
        Vector3 scale)
    {
        if (target.TryGet(out var obj))
        {
            obj.transform.position += translation;
            // Multiplying on the left applies the incoming rotation after the existing local
            // rotation, about the parent's axes.
            obj.transform.localRotation = rotation * obj.transform.localRotation;
            obj.transform.localScale += scale;
        }
    }

    /// <summary>
    /// Expects a PrimObject on the target. Besides setting the network variable, it tells each
    /// client to tint the MeshRenderer material directly.
    /// </summary>
    [Rpc(SendTo.Server, InvokePermission = RpcInvokePermission.Everyone)]
    protected void SetTargetColorServerRpc(NetworkObjectReference target, Color color)
    {
        if (target.TryGet(out var obj))
        {
            var worldPrimObject = obj.GetComponent<PrimObject>();

            worldPrimObject.primColor.Value = color;
            PrimColorSetClientRpc(target, color);
        }
    }

    /// <summary>
    /// Stores the three texture fields on the PrimObject. The collection URL and the asset ID go to
    /// their own variables whatever the parameter order.
    /// </summary>
    [Rpc(SendTo.Server, InvokePermission = RpcInvokePermission.Everyone)]
    protected void SetTargetTextureServerRpc(NetworkObjectReference target, string textureURL,
        string textureAssetID, string textureAssetCollectionURL)
    {
        if (target.TryGet(out var obj))
        {
            var worldPrimObject = obj.GetComponent<PrimObject>();

            worldPrimObject.primTextureURL.Value = textureURL;
            worldPrimObject.textureAssetCollectionURL.Value = textureAssetCollectionURL;
            worldPrimObject.textureAssetID.Value = textureAssetID;
        }
    }

    /// <summary>
    /// The audio fields live on WorldObject, so this works for any spawned world object, not only
    /// models.
    /// </summary>
    [Rpc(SendTo.Server, InvokePermission = RpcInvokePermission.Everyone)]
    protected void SetTargetAudiosourceURLServerRpc(NetworkObjectReference target, string audiosourceURL,
        string audiosourceAssetID, string audiosourceAssetCollectionURL)
    {
        if (target.TryGet(out var obj))
        {
            var worldAudioObject = obj.GetComponent<WorldObject>();

            worldAudioObject.audiosourceURL.Value = audiosourceURL;
            worldAudioObject.audiosourceAssetCollectionURL.Value = audiosourceAssetCollectionURL;
            worldAudioObject.audiosourceAssetID.Value = audiosourceAssetID;
        }
    }

    [Rpc(SendTo.Server, InvokePermission = RpcInvokePermission.Everyone)]
    protected void SetTargetLoopPlaybackServerRpc(NetworkObjectReference target, bool loopPlayback)
    {
        if (target.TryGet(out var obj))
        {
            var worldAudioObject = obj.GetComponent<WorldObject>();
            worldAudioObject.loopPlayback.Value = loopPlayback;
        }
    }

    [Rpc(SendTo.Server, InvokePermission = RpcInvokePermission.Everyone)]
    protected void SetTargetAudioAutoplayServerRpc(NetworkObjectReference target, bool audioAutoplay)
    {
        if (target.TryGet(out var obj))
        {
            var worldAudioObject = obj.GetComponent<WorldObject>();
            worldAudioObject.audioAutoplay.Value = audioAutoplay;
        }
    }

    [Rpc(SendTo.Server, InvokePermission = RpcInvokePermission.Everyone)]
    protected void SetTargetVolumeServerRpc(NetworkObjectReference target, float volume)
    {
        if (target.TryGet(out var obj))
        {
            var worldAudioObject = obj.GetComponent<WorldObject>();
            worldAudioObject.volume.Value = volume;
        }
    }

    [Rpc(SendTo.Server, InvokePermission = RpcInvokePermission.Everyone)]
    protected void SetTargetMinDistanceServerRpc(NetworkObjectReference target, float distance)
    {
        if (target.TryGet(out var obj))
        {
            var worldAudioObject = obj.GetComponent<WorldObject>();
            worldAudioObject.audioMinDistance.Value = distance;
        }
    }

    [Rpc(SendTo.Server, InvokePermission = RpcInvokePermission.Everyone)]
    protected void SetTargetMaxDistanceServerRpc(NetworkObjectReference target, float distance)
    {
        if (target.TryGet(out var obj))
        {
            var worldAudioObject = obj.GetComponent<WorldObject>();
            worldAudioObject.audioMaxDistance.Value = distance;
        }
    }

    /// <summary>
    /// Like the setters that follow, it writes one WorldObject network variable, from which the
    /// value replicates to clients.
    /// </summary>
    [Rpc(SendTo.Server, InvokePermission = RpcInvokePermission.Everyone)]
    protected void SetTargetCollidableServerRpc(NetworkObjectReference target, bool collidable)
    {
        if (target.TryGet(out var obj))
        {
            var worldObject = obj.GetComponent<WorldObject>();

            worldObject.collidable.Value = collidable;
        }
    }

    [Rpc(SendTo.Server, InvokePermission = RpcInvokePermission.Everyone)]
    protected void SetTargetTextServerRpc(NetworkObjectReference target, string text)
    {
        if (target.TryGet(out var obj))
        {
            var worldObject = obj.GetComponent<WorldObject>();

            worldObject.objectText.Value = text;
        }
    }

    /// <summary>
    /// Sets the flag that DeleteTarget and TransformTarget read on the client before they send
    /// their requests.
    /// </summary>
    [Rpc(SendTo.Server, InvokePermission = RpcInvokePermission.Everyone)]
    protected void SetTargetLockedServerRpc(NetworkObjectReference target, bool locked)
    {
        if (target.TryGet(out var obj))
        {
            var worldObject = obj.GetComponent<WorldObject>();

            worldObject.locked.Value = locked;
        }
    }

    [Rpc(SendTo.Server, InvokePermission = RpcInvokePermission.Everyone)]
    protected void SetTargetInvisibleServerRpc(NetworkObjectReference target, bool invisible)
    {
        if (target.TryGet(out var obj))
        {
            var worldObject = obj.GetComponent<WorldObject>();

            worldObject.invisible.Value = invisible;
        }
    }


    [Rpc(SendTo.Server, InvokePermission = RpcInvokePermission.Everyone)]
    protected void SetTargetContentOnInteractionServerRpc(NetworkObjectReference target, bool v)
    {
        if (target.TryGet(out var obj))
        {
            var worldObject = obj.GetComponent<WorldObject>();
            worldObject.contentOnInteraction.Value = v;
        }
    }

    [Rpc(SendTo.Server, InvokePermission = RpcInvokePermission.Everyone)]
    protected void SetTargetContentOnProximityServerRpc(NetworkObjectReference target, bool v)
    {
        if (target.TryGet(out var obj))
        {
            var worldObject = obj.GetComponent<WorldObject>();
            worldObject.contentOnProximity.Value = v;
        }
    }

    [Rpc(SendTo.Server, InvokePermission = RpcInvokePermission.Everyone)]
    protected void SetTargetContentOnProximityDistanceServerRpc(NetworkObjectReference target, float v)
    {
        if (target.TryGet(out var obj))
        {
            var worldObject = obj.GetComponent<WorldObject>();
            worldObject.contentOnProximityDistance.Value = v;
        }
    }

    [Rpc(SendTo.Server, InvokePermission = RpcInvokePermission.Everyone)]
    protected void SetTargetAudioOnInteractionServerRpc(NetworkObjectReference target, bool v)
    {
        if (target.TryGet(out var obj))
        {
            var worldObject = obj.GetComponent<WorldObject>();
            worldObject.audioOnInteraction.Value = v;
        }
    }

    [Rpc(SendTo.Server, InvokePermission = RpcInvokePermission.Everyone)]
    protected void SetTargetAudioOnProximityServerRpc(NetworkObjectReference target, bool v)
    {
        if (target.TryGet(out var obj))
        {
            var worldObject = obj.GetComponent<WorldObject>();
            worldObject.audioOnProximity.Value = v;
        }
    }

    [Rpc(SendTo.Server, InvokePermission = RpcInvokePermission.Everyone)]
    protected void SetTargetAudioOnProximityDistanceServerRpc(NetworkObjectReference target, float v)
    {
        if (target.TryGet(out var obj))
        {
            var worldObject = obj.GetComponent<WorldObject>();
            worldObject.audioOnProximityDistance.Value = v;
        }
    }

    [ClientRpc]
    protected void ModelObjectSpawnedClientRpc(NetworkObjectReference target)
    {
    }

    [ClientRpc]
    protected void PrimObjectSpawnedClientRpc(NetworkObjectReference target)
    {
    }

    /// <summary>
    /// Runs on each client. MeshRenderer.material gives this renderer its own material instance,
    /// and the method returns early when no MeshRenderer is present.
    /// </summary>
    [ClientRpc]
    protected void PrimColorSetClientRpc(NetworkObjectReference target, Color color)
    {
        if (target.TryGet(out var go))
        {
            var mr = go.GetComponent<MeshRenderer>();
            if (mr == null) return;
            mr.material.color = color;
        }
    }

    [ClientRpc]
    protected void TextureSetClientRpc(NetworkObjectReference target, string textureURL)
    {
    }

    [ClientRpc]
    protected void AudiosourceSetClientRpc(NetworkObjectReference target, string audiosourceURL)
    {
    }

    /// <summary>
    /// Returns quietly when the reference cannot be resolved or the object has no WorldObject.
    /// </summary>
    [ClientRpc]
    protected void LoopPlaybackSetClientRpc(NetworkObjectReference target, bool loopPlayback)
    {
        if (target.TryGet(out var go))
        {
            var worldObject = go.GetComponent<WorldObject>();
            if (worldObject == null) return;
            worldObject.loopPlayback.Value = loopPlayback;
        }
    }

    [ClientRpc]
    protected void AudioAutoplaySetClientRpc(NetworkObjectReference target, bool audioAutoplay)
    {
        if (target.TryGet(out var go))
        {
            var worldObject = go.GetComponent<WorldObject>();
            if (worldObject == null) return;
            worldObject.audioAutoplay.Value = audioAutoplay;
        }
    }

    [ClientRpc]
    protected void VolumeSetClientRpc(NetworkObjectReference target, float volume)
    {
        if (target.TryGet(out var go))
        {
            var worldObject = go.GetComponent<WorldObject>();
            if (worldObject == null) return;
            worldObject.volume.Value = volume;
        }
    }

    [ClientRpc]
    protected void MinDistanceSetClientRpc(NetworkObjectReference target, float distance)
    {
        if (target.TryGet(out var go))
        {
            var worldObject = go.GetComponent<WorldObject>();
            if (worldObject == null) return;
            worldObject.audioMinDistance.Value = distance;
        }
    }

    [ClientRpc]
    protected void MaxDistanceSetClientRpc(NetworkObjectReference target, float distance)
    {
        if (target.TryGet(out var go))
        {
            var worldObject = go.GetComponent<WorldObject>();
            if (worldObject == null) return;
            worldObject.audioMaxDistance.Value = distance;
        }
    }

    [ClientRpc]
    protected void CollidableSetClientRpc(NetworkObjectReference target, bool collidable)
    {
    }


    [ClientRpc]
    protected void TextSetClientRpc(NetworkObjectReference target, string text)
    {
    }

    [ClientRpc]
    protected void LockedSetClientRpc(NetworkObjectReference target, bool locked)
    {
    }

    [ClientRpc]
    protected void InvisibleSetClientRpc(NetworkObjectReference target, bool invisible)
    {
    }

    [ClientRpc]
    protected void ContentOnInteractionSetClientRpc(NetworkObjectReference target, bool v)
    {
    }

    [ClientRpc]
    protected void ContentOnProximitySetClientRpc(NetworkObjectReference target, bool v)
    {
    }

    [ClientRpc]
    protected void ContentOnProximityDistanceSetClientRpc(NetworkObjectReference target, float v)
    {
    }

    [ClientRpc]
    protected void AudioOnInteractionSetClientRpc(NetworkObjectReference target, bool v)
    {
    }

    [ClientRpc]
    protected void AudioOnProximitySetClientRpc(NetworkObjectReference target, bool v)
    {
    }

    [ClientRpc]
    protected void AudioOnProximityDistanceSetClientRpc(NetworkObjectReference target, float v)
    {
    }

    /// <summary>
    /// Selection callback. Outside Editing mode SetTarget drops the choice, so a selection made
    /// while not editing leaves no highlight. A null argument clears the current target.
    /// </summary>
    public void OnObjectSelected(WorldObject target)
    {
        if (target != null)
        {
            Debug.Log("OBJECT_EDITOR TARGET " + target.name);
            SetTarget(target.gameObject);
        }
        else
        {
            Debug.Log("OBJECT_EDITOR TARGET none");
            SetTarget(null);
        }
    }

    public void OnObjectProximityZoneEntered(WorldObject o, ProximityZone zone)
    {
    }

    public void OnObjectProximityZoneExited(WorldObject o, ProximityZone zone)
    {
    }
}

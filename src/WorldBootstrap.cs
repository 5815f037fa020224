/*
 * Wires up a world scene. Awake creates the UI manager from its prefab so it exists before any
 * Start runs. Start syncs access control and announces the entered world. It then hands the object
 * and environment editors to the UI manager and the input service, and registers the content panel
 * and the object editor as interaction listeners.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class WorldBootstrap: MonoBehaviour
{
    [SerializeField]  WorldClientUIManager worldClientUIManagerPrefab;
    [SerializeField]  InteractionController interactionController;
    [SerializeField]  ObjectEditor objectEditor;
    [SerializeField]  EnvironmentEditor environmentEditor;

    WorldClientUIManager worldClientUIManager;

    protected void Awake()
    {
        worldClientUIManager = Instantiate(worldClientUIManagerPrefab);
    }

    protected void Start()
    {
        Debug.Log("WORLD_BOOTSTRAP START");

        ClientServices.Get().AccessControl().Sync();
        ClientServices.Get().Notifications().Info("Entered " + ClientServices.Get().Worlds().world.GetTitle());

        worldClientUIManager.SetObjectEditor(objectEditor);
        worldClientUIManager.SetEnvironmentEditor(environmentEditor);
        ClientServices.Get().Input().SetObjectEditor(objectEditor);

        // Passing true includes inactive children, so the panel is found even while it is hidden.
        var objectContentPanelManager = worldClientUIManager.GetComponentInChildren<ObjectContentPanelManager>(true);
        objectContentPanelManager.objectEditor = objectEditor;

        interactionController.AddObjectInteractionListener(objectContentPanelManager);
        interactionController.AddObjectInteractionListener(objectEditor);

        ClientServices.Get().Input().SetWorldClientUIManager(worldClientUIManager);
    }
}

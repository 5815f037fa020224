/*
 * Manages the client's UI panels among its children, inactive ones included. Awake hides all seven
 * panels. The editors are passed to the panels that take them, some panels get show/hide and
 * active-state accessors, and a Logout button is drawn. Every call searches the children again
 * instead of caching the panels, and a missing panel makes that call throw a
 * NullReferenceException.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class WorldClientUIManager : MonoBehaviour
{
    protected void Awake()
    {
        // Passing true lets the search find panels that are already inactive.
        GetComponentInChildren<CreatePanelManager>(true).gameObject.SetActive(false);
        GetComponentInChildren<EditPanelManager>(true).gameObject.SetActive(false);
        GetComponentInChildren<TexturePanelManager>(true).gameObject.SetActive(false);
        GetComponentInChildren<AudiosourcePanelManager>(true).gameObject.SetActive(false);
        GetComponentInChildren<ObjectContentPanelManager>(true).gameObject.SetActive(false);
        GetComponentInChildren<ChatPanelManager>(true).gameObject.SetActive(false);
        GetComponentInChildren<WorldPropertiesPanelManager>(true).gameObject.SetActive(false);
    }
    
    /// <summary>
    /// Only these four panels receive the object editor here.
    /// </summary>
    public void SetObjectEditor(ObjectEditor objectEditor)
    {
        GetComponentInChildren<CreatePanelManager>(true).SetObjectEditor(objectEditor);
        GetComponentInChildren<EditPanelManager>(true).SetObjectEditor(objectEditor);
        GetComponentInChildren<TexturePanelManager>(true).SetObjectEditor(objectEditor);
        GetComponentInChildren<AudiosourcePanelManager>(true).SetObjectEditor(objectEditor);
    }

    public void SetEnvironmentEditor(EnvironmentEditor environmentEditor)
    {
        GetComponentInChildren<WorldPropertiesPanelManager>(true).SetEnvironmentEditor(environmentEditor);
    }

    public void SetCreatePanelActive(bool active)
    {
        var panel = GetComponentInChildren<CreatePanelManager>(true).gameObject;
        panel.SetActive(active);
    }
    
    public void SetEditPanelActive(bool active)
    {
        var panel = GetComponentInChildren<EditPanelManager>(true).gameObject;
        panel.SetActive(active);
    }

    public bool GetChatPanelActive()
    {
        var panel = GetComponentInChildren<ChatPanelManager>(true).gameObject;
        // activeSelf reports the panel's own flag, even if a parent is inactive.
        return panel.activeSelf;
    }
    
    public void SetChatPanelActive(bool active)
    {
        var panel = GetComponentInChildren<ChatPanelManager>(true).gameObject;
        panel.SetActive(active);
    }
    
    public bool GetWorldPropertiesPanelActive()
    {
        var panel = GetComponentInChildren<WorldPropertiesPanelManager>(true).gameObject;
        return panel.activeSelf;
    }
    
    public void SetWorldPropertiesPanelActive(bool active)
    {
        var panel = GetComponentInChildren<WorldPropertiesPanelManager>(true).gameObject;
        panel.SetActive(active);
    }

    public void OnGUI()
    {
        // GUI.Button returns true only on the frame it is clicked.
        if (GUI.Button(new Rect(10, 10, 100, 30), "Logout")) {
            
            // Shuts the network down before leaving. In immersive mode the VR service shuts XR
            // down with the target scene; otherwise "Lobby" loads directly.
            NetCode.Get().NetworkManager().Shutdown();
            var scene = "Lobby";
            
            if (ClientServices.Get().immersive) {
                ClientServices.Get().VR().ShutdownXR(scene);
            } else {
                SceneManager.LoadScene(scene);    
            }
        }
    }
}

/*
 * Binds Input System actions to world-editing commands and UI panel toggles. Start subscribes a
 * handler to each referenced action's performed event and enables the action. The handlers forward
 * to the ObjectEditor and WorldClientUIManager, which can be set in the inspector or replaced
 * later through the setters. The create and edit toggles switch the editor's mode first, then show
 * the matching panel based on the new mode. The chat and world-properties toggles invert the
 * panel's current visibility.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public class InputService : MonoBehaviour
{
    [Header("World UI")] [Space] 
    [SerializeField]
    private ObjectEditor objectEditor;
    [SerializeField]
    private WorldClientUIManager worldClientUIManager;

    [SerializeField]
    private InputActionReference deleteObject;
    [SerializeField]
    private InputActionReference toggleCreateMode;
    [SerializeField]
    private InputActionReference toggleEditMode;
    [SerializeField]
    private InputActionReference objectTranslateRight;
    [SerializeField]
    private InputActionReference objectTranslateLeft;
    [SerializeField]
    private InputActionReference toggleChat;
    [SerializeField]
    private InputActionReference toggleWorldPropertiesPanel;
    
    /// <summary>
    /// Every action reference must be assigned in the inspector, or Start throws at the first
    /// missing one.
    /// </summary>
    protected void Start()
    {
        Debug.Log("<color='red'>INPUT_SERVICE Start</color>");
        deleteObject.action.performed += OnDeleteObject;
        deleteObject.action.Enable();

        toggleCreateMode.action.performed += OnToggleCreateMode;
        toggleCreateMode.action.Enable();
            
        toggleEditMode.action.performed += OnToggleEditMode;
        toggleEditMode.action.Enable();

        objectTranslateRight.action.performed += OnObjectTranslateRight;
        objectTranslateRight.action.Enable();

        objectTranslateLeft.action.performed += OnObjectTranslateLeft;
        objectTranslateLeft.action.Enable();

        toggleChat.action.performed += OnToggleChat;
        toggleChat.action.Enable();

        toggleWorldPropertiesPanel.action.performed += OnToggleWorldPropertiesPanel;
        toggleWorldPropertiesPanel.action.Enable();
    }

    /// <summary>
    /// The handlers read this field when they run, so a replacement editor takes effect on the next
    /// input.
    /// </summary>
    public void SetObjectEditor(ObjectEditor objectEditor)
    {
        Debug.Log($"<color='red'>INPUT_SERVICE SetObjectEditor objectEditor={objectEditor}</color>");
        this.objectEditor = objectEditor;
    }

    public void SetWorldClientUIManager(WorldClientUIManager worldClientUIManager)
    {
        Debug.Log($"<color='red'>INPUT_SERVICE SetWorldClientUIManager worldClientUIManager={worldClientUIManager}</color>");
        this.worldClientUIManager = worldClientUIManager;
    }

    protected void OnDeleteObject(InputAction.CallbackContext context)
    {
        objectEditor.DeleteTarget();
    }

    protected void OnObjectTranslateRight(InputAction.CallbackContext context)
    {
        // Holding left Shift passes true; the key is read through the legacy Input class, not
        // through the action.
        objectEditor.MoveRight(Input.GetKey(KeyCode.LeftShift));
    }

    protected void OnObjectTranslateLeft(InputAction.CallbackContext context)
    {
        objectEditor.MoveLeft(Input.GetKey(KeyCode.LeftShift));
    }

    protected void OnToggleCreateMode(InputAction.CallbackContext context)
    {
        objectEditor.ToggleCreating();
        // The mode is read after toggling, so the panel matches the editor's new state.
        worldClientUIManager.SetCreatePanelActive(objectEditor.GetCreateMode() == ObjectEditor.CreateMode.Creating);
    }

    protected void OnToggleEditMode(InputAction.CallbackContext context)
    {
        Debug.Log($"INPUT_SERVICE OnToggleEditMode objectEditor={objectEditor}, worldClientUIManager={worldClientUIManager}");
        objectEditor.ToggleEditing();
        worldClientUIManager.SetEditPanelActive(objectEditor.GetEditMode() == ObjectEditor.EditMode.Editing);
    }

    protected void OnToggleChat(InputAction.CallbackContext context)
    {
        // The panel's current state is read and inverted, so each press flips it.
        worldClientUIManager.SetChatPanelActive(!worldClientUIManager.GetChatPanelActive());
    }

    protected void OnToggleWorldPropertiesPanel(InputAction.CallbackContext context)
    {
        worldClientUIManager.SetWorldPropertiesPanelActive(
            !worldClientUIManager.GetWorldPropertiesPanelActive());
    }
}

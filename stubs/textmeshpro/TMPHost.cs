// Host-side typing for the TextMeshPro stand-in (TMPro): what a user's typing and Enter do to a TMP_InputField;
// written for this project's build; not part of the package.
using UnityEngine.EventSystems;

namespace TMPro
{
    public static class TMPHost
    {
        // Focuses the field (it becomes the selected object) and sets its text; false when it takes no input.
        public static bool Type(TMP_InputField field, string text)
        {
            if (field == null || !field.IsActive() || !field.IsInteractable()) return false;
            EventSystem.current.SetSelectedGameObject(field.gameObject);
            field.ActivateInputField();
            if (text != null) field.text = text;
            return true;
        }

        // Types the text (null keeps it), then Enter: the field ends editing (onEndEdit) and submits (onSubmit).
        // onEndEdit comes first so that a submit listener may focus the field again, as the chat panel does.
        public static bool Submit(TMP_InputField field, string text)
        {
            if (!Type(field, text)) return false;
            field.DeactivateInputField();
            field.onSubmit.Invoke(field.text);
            return true;
        }
    }
}

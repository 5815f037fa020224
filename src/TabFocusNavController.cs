/*
 * Moves UI focus to the Selectable below this input field when it is submitted or editing ends.
 */
using UnityEngine;
using TMPro;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class TabFocusNavController : MonoBehaviour
{
    public void Start()
    {
        GetComponent<TMP_InputField>().onSubmit.AddListener(s => { SelectNext(s); });
        GetComponent<TMP_InputField>().onEndEdit.AddListener(s => { SelectNext(s); });
    }

    public void SelectNext(string s)
    {
        // Follows the Selectable's downward navigation; when nothing lies below, focus stays where
        // it is.
        Selectable next = GetComponent<Selectable>().FindSelectableOnDown();
        if (next != null)
        {
            EventSystem.current.SetSelectedGameObject(next.gameObject);
        }
    }
}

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
        EventSystem.current.SetSelectedGameObject(GetComponent<Selectable>().FindSelectableOnDown().gameObject);
    }
}

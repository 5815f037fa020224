/*
 * Keeps one of two interactor objects active at a time. The primary starts active. A press of the
 * selector action switches to the secondary, and when the secondary's XRRayInteractor ends a
 * selection the primary comes back.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.XR.Interaction.Toolkit;
using UnityEngine.XR.Interaction.Toolkit.Interactors;

public class InteractorSelector : MonoBehaviour
{
    [SerializeField]
    public InputActionReference secondaryInteractorSelector;

    public GameObject primaryInteractor;
    public GameObject secondaryInteractor;

    protected void Start()
    {
        ActivateInteractors(1);

        secondaryInteractor.GetComponent<XRRayInteractor>().selectExited.AddListener(
            (SelectExitEventArgs ev) => {
                    ActivateInteractors(1);                
        });
    }

    protected void Update()
    {
        if (secondaryInteractorSelector.action.WasPressedThisFrame()) {
            ActivateInteractors(2);
        }
    }

    /// <summary>
    /// Bit 0x01 drives the primary and bit 0x02 the secondary. For example, mask 2 turns the
    /// primary off and the secondary on, and mask 3 would turn both on.
    /// </summary>
    protected void ActivateInteractors(int activeInteractorsMask)
    {
        primaryInteractor.SetActive((activeInteractorsMask & 0x01) == 1);
        secondaryInteractor.SetActive((activeInteractorsMask & 0x02) == 2);
    }
}

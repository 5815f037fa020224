/*
 * Runs the startup screen. Awake shows only the entry-point UI. Start waits up to about five
 * seconds for the backend, then shows either the login UI or the service-unavailable UI. It then
 * registers as a backend listener, so later state changes switch the view.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Video;

public class OnboardingManager : MonoBehaviour, BackendService.BackendStateListener
{
    [SerializeField]
    private GameObject EntryPointUI;
    [SerializeField]
    private GameObject LoginUI;
    [SerializeField]
    private GameObject ServiceUnavailableUI;
    [SerializeField]
    private VideoPlayer BackgroundVideo;

    protected void Awake()
    {
        ResetUI();
    }

    protected void Start()
    {
        StartCoroutine(Connect());
    }

    protected IEnumerator Connect()
    {
        long then = System.DateTime.Now.Ticks;

        yield return new WaitForSecondsRealtime(0.1f);

        BackendService backend = ClientServices.Get().Backend();
        // 5E7 ticks is 5 seconds. The backend is checked about once a second, and the loop ends
        // early once it is up.
        while (!backend.IsUp() && System.DateTime.Now.Ticks - then < 5E7)
        {
            yield return new WaitForSecondsRealtime(1.0f);
        }

        UpdateUI(backend.IsUp());
        // The listener is registered only after the first UpdateUI, so changes during the wait are
        // caught by polling instead.
        backend.AddBackendListener(this);
    }

    protected void OnDestroy()
    {
        ClientServices.Get().Backend().RemoveBackendListener(this);
    }

    protected void ResetUI()
    {
        LoginUI.SetActive(false);
        ServiceUnavailableUI.SetActive(false);
        EntryPointUI.SetActive(true);
        BackgroundVideo.Play();
        BackgroundVideo.Pause();
    }

    protected void UpdateUI(bool isBackendUp)
    {
        // The login and service-unavailable views are always opposite, and the entry point stays
        // hidden after the first update.
        LoginUI.SetActive(isBackendUp);
        ServiceUnavailableUI.SetActive(!isBackendUp);
        EntryPointUI.SetActive(false);

        if (isBackendUp)
        {
            BackgroundVideo.Play();
        }
        else
        {
            BackgroundVideo.Pause();
        }
    }

    public void OnBackendStateChange(bool isBackendUp)
    {
        UpdateUI(isBackendUp);
    }
}

/*
 * Runs the login screen. It shows a welcome line with the configured install title, sends the
 * entered email and password to the user service, and reacts to auth events as an AuthListener. It
 * registers in Start and unregisters in OnDestroy. Progress and failures of the LOG_IN action
 * appear in txtMessage. On success it waits briefly, then loads the afterLogin scene.
 */
using com.jalbero.jm.auth;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;

public class LoginManager : MonoBehaviour, AuthListener
{
    [SerializeField]
    private TMP_Text messageText;
    [SerializeField]
    private TMP_InputField inputFieldEmail;
    [SerializeField]
    private TMP_InputField inputFieldPassword;
    [SerializeField]
    private TMP_Text txtMessage;
    [SerializeField]
    private string afterLogin;

    public void Start()
    {
        // Welcome text
        messageText.SetText($"Welcome to {ClientServices.Get().Config().Get<string>("install", "title")}!\n" +
            $"Please enter your email and password to login.");

        // Add this instance as an auth listener
        ClientServices.Get().User().AddAuthListener(this);
    }

    protected void OnDestroy()
    {
        ClientServices.Get().User().RemoveAuthListener(this);
    }

    public void OnLoginButtonClick()
    {
        // The outcome arrives through the listener callbacks, not as a return value.
        ClientServices.Get().User().Login(inputFieldEmail.text, inputFieldPassword.text);
    }

    public void OnLoggedIn(string uid)
    {
       
        txtMessage.color = Color.white;
        // This assumes the user service already holds the current user when OnLoggedIn runs.
        txtMessage.text = $"Logged in as {ClientServices.Get().User().GetCurrentUser().GetDisplayName()}";
        ClientServices.Get().Notifications().Success($"Logged in as {ClientServices.Get().User().GetCurrentUser().GetDisplayName()}");
    }

    public void OnLoggedOut()
    {
        
    }

    public void OnActionStarted(AuthListener.Action action)
    {
        if (action == AuthListener.Action.LOG_IN)
        {
            txtMessage.color = Color.white;
            txtMessage.text = "Logging in...";
        }
    }

    public void OnActionCancelled(AuthListener.Action action, string message)
    {
        
    }

    public void OnActionSucceeded(AuthListener.Action action, string message)
    {
        Debug.Log(string.Format("LOGIN {0} {1}", action, message));
        if (action == AuthListener.Action.LOG_IN)
        {
            // The scene load goes through a coroutine, so the switch happens after a short delay
            // instead of inside the callback.
            StartCoroutine(ProceedAfterLogin());
        }
    }

    public void OnActionFailed(AuthListener.Action action, long code, string message, string error)
    {
        Debug.Log(string.Format("LOGIN ERROR {0} {1} {2}: {3} ", action, code, error, message));
        if (action == AuthListener.Action.LOG_IN)
        {
            txtMessage.color = Color.red;
            // Example: "Login failed (error 401, unauthorized: "bad password")".
            txtMessage.text = $"Login failed (error {code}, {error}: \"{message}\")";
        }
    }

    protected IEnumerator ProceedAfterLogin()
    {
        // A realtime wait is not affected by Time.timeScale.
        yield return new WaitForSecondsRealtime(0.1f);
        SceneManager.LoadScene(afterLogin);
    }
}

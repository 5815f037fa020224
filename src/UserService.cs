/*
 * Drives a two-step sign-in against a BackendAPI and reports progress to registered AuthListener
 * objects. Login authenticates with the user id and password. On a backend code of "0" the
 * returned token is kept and used with the same id to fetch the profile, and the user counts as
 * logged in only once that profile arrives. The action field records which step is in flight: the
 * started, succeeded, failed and cancelled notifiers update it before calling listeners in
 * registration order.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json.Linq;
using static BackendAPI.Contract;
using com.jalbero.jm.auth;

public class UserService : MonoBehaviour
{

    /// <summary>
    /// Created in Initialize, so adding listeners before that hits a null list; a second Initialize
    /// replaces the list and drops every registered listener.
    /// </summary>
    private List<AuthListener> listeners;
    
    private bool initialized;
    
    /// <summary>
    /// User id from the latest Login, kept because the profile fetch needs it; cleared on either
    /// failure.
    /// </summary>
    private string challenger;
    private string token;
    private UserInfo user;

    /// <summary>
    /// The step currently in flight; NONE when idle.
    /// </summary>
    private AuthListener.Action action;

    private BackendAPI api;

    protected void Awake()
    {
        this.initialized = false;
    }

    public void Initialize(
        BackendAPI api)
    {

        this.initialized = false;
        
        this.challenger = null;
        this.token = null;

        this.user = null;

        this.action = AuthListener.Action.NONE;
        
        this.api = api;

        this.listeners = new List<AuthListener>();
        this.initialized = true;
    }

    public UserInfo GetCurrentUser()
    {
        return this.user;
    }

    public string GetToken()
    {
        return this.token;
    }

    public bool IsActionPending()
    {
        return (this.action != AuthListener.Action.NONE);
    }

    public AuthListener.Action GetActionPending()
    {
        return this.action;
    }

    /// <summary>
    /// True only after the profile fetch succeeds, not as soon as a token is held.
    /// </summary>
    public bool IsLoggedIn()
    {
        return (this.user != null);
    }

    /// <summary>
    /// Does nothing before Initialize. Each call starts a new attempt without checking
    /// IsActionPending.
    /// </summary>
    public void Login(string userId, string password)
    {
        if (this.initialized)
        {
            this.challenger = userId;

            FireOnActionStarted(AuthListener.Action.LOG_IN);

            api.AuthenticateUser(
                userId,
                password,
                OnAuthSuccess,
                OnAuthFailure);
        }
    }

    protected void OnAuthSuccess(
        long code,
        AuthInfoResponse response)
    {
        // The backend reports its own status in response.code, so anything other than "0" is a
        // failure even inside this success callback; that code must parse as a long, or long.Parse
        // throws.
        if (response.code == "0")
        {
            this.token = response.data.auth;
            
            FireOnActionSucceeded(AuthListener.Action.LOG_IN, response.message);
            
            FireOnActionStarted(AuthListener.Action.FETCH_DATA);
            
            api.GetUserProfile(
                this.challenger,
                this.token,
                OnGetUserDataSuccess,
                OnGetUserDataFailure);
        }
        else
        {
            this.challenger = null;

            FireOnActionFailed(
                AuthListener.Action.LOG_IN,
                long.Parse(response.code),
                response.message,
                "BackendError");
        }
    }

    protected void OnGetUserDataSuccess(
        long code,
        UserInfoResponse response)
    {
        this.user = response.data;
        
        FireOnActionSucceeded(AuthListener.Action.FETCH_DATA, response.message);
        // Listeners receive the profile's email as the uid.
        FireOnLoggedIn(user.email);
    }

    protected void OnAuthFailure(
        long code,
        string message,
        string error)
    {
        this.challenger = null;
        
        FireOnActionFailed(AuthListener.Action.LOG_IN, code, message, error);
    }

    protected void OnGetUserDataFailure(
        long code,
        string message,
        string error)
    {
        // Dropping both challenger and token means a failed profile fetch leaves no partial login
        // behind.
        this.challenger = null;
        this.token = null;
        
        FireOnActionFailed(AuthListener.Action.FETCH_DATA, code, message, error);
    }

    /// <summary>
    /// Registered listeners are kept, and no backend call is made.
    /// </summary>
    public void Logout()
    {
        if (this.initialized)
        {
            this.token = null;
            this.user = null;
            FireOnLoggedOut();
        }
    }

    public void AddAuthListener(AuthListener listener)
    {
        this.listeners.Add(listener);
    }

    public void RemoveAuthListener(AuthListener listener)
    {
        this.listeners.Remove(listener);
    }

    public void RemoveAllAuthListeners()
    {
        this.listeners.Clear();
    }

    protected void FireOnLoggedIn(string uid)
    {
        foreach (AuthListener l in this.listeners)
        {
            l.OnLoggedIn(uid);
        }
    }

    protected void FireOnLoggedOut()
    {
        foreach (AuthListener l in this.listeners)
        {
            l.OnLoggedOut();
        }
    }

    protected void FireOnActionStarted(AuthListener.Action action)
    {
        this.action = action;
        
        foreach (AuthListener l in this.listeners)
        {
            l.OnActionStarted(action);
        }
    }

    protected void FireOnActionCancelled(
        AuthListener.Action action,
        string message)
    {
        this.action = AuthListener.Action.NONE;
        
        foreach (AuthListener l in this.listeners)
        {
            l.OnActionCancelled(action, message);
        }
    }

    protected void FireOnActionSucceeded(
        AuthListener.Action action,
        string message)
    {
        this.action = AuthListener.Action.NONE;
        
        foreach (AuthListener l in this.listeners)
        {
            l.OnActionSucceeded(action, message);
        }
    }

    protected void FireOnActionFailed(
        AuthListener.Action action,
        long code,
        string message,
        string error)
    {
        this.action = AuthListener.Action.NONE;
        
        foreach (AuthListener l in this.listeners)
        {
            l.OnActionFailed(action, code, message, error);
        }
    }

}

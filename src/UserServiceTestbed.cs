/*
 * Registers itself as an authentication listener on the user service and starts a login on start.
 * It then logs every auth callback with its arguments to the Unity console.
 */
using System;
using com.jalbero.jm.auth;
using UnityEngine;
using static BackendAPI.Contract;

public class UserServiceTestbed : MonoBehaviour, AuthListener
{
	public void OnActionCancelled(AuthListener.Action action, string message)
	{
		Debug.Log(string.Format("OnActionCancelled {0} {1}", action, message));
	}

	public void OnActionFailed(AuthListener.Action action, long code, string message, string error)
	{
		Debug.Log(string.Format("OnActionFailed {0} {1} {2} {3}", action, code, message, error));
	}

	public void OnActionStarted(AuthListener.Action action)
	{
		Debug.Log(string.Format("OnActionStarted {0}", action));
	}

	public void OnActionSucceeded(AuthListener.Action action, string message)
	{
		Debug.Log(string.Format("OnActionSucceeded {0} {1}", action, message));
	}

	public void OnLoggedIn(string uid)
	{
		Debug.Log("OnLoggedIn " + uid);
	}

	public void OnLoggedOut()
	{
		Debug.Log("OnLoggedOut");
	}

	protected void Start()
	{
		// Registering before Login means callbacks raised while Login is still running also reach
		// this object. ClientServices must have initialized its user service first, or User() is
		// null.
		ClientServices.Get().User().AddAuthListener(this);
		ClientServices.Get().User().Login("tester@example.com", "<PASSWORD>");
	}

	protected void Update()
	{
		
	}
}

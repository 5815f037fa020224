/*
 * Calls the backend API from a scene object. On start it builds a BackendAPI client and requests
 * one user profile. It then logs either the result code and name fields, or the failure code,
 * message and error.
 */
using UnityEngine;
using static BackendAPI.Contract;

public class BackendServiceTestbed : MonoBehaviour
{

	protected void Start()
	{
		BackendAPI api = new BackendAPI("http://backend.example/impulse/platform/api/v1");
		// Each callback gets the numeric result code first; success handlers also get the parsed
		// response object.
		api.GetUserProfile("tester@example.com", "<ACCESS_TOKEN>", OnGetUserProfileSuccess, OnFailure);
	}

	protected void OnPingSuccess(long code, PingResponse o)
	{
		Debug.Log(code);
		Debug.Log(o.data.ver);
		Debug.Log(o.data.host);
		Debug.Log(o.data.tz);
		Debug.Log(o.data.now);
	}

	protected void OnAuthSuccess(long code, AuthInfoResponse o)
	{
		Debug.Log(code);
		Debug.Log(o.data.auth);
	}

	protected void OnGetUserProfileSuccess(long code, UserInfoResponse o)
	{
		Debug.Log(code);
		Debug.Log(o.data.alias);
		Debug.Log(o.data.name_first);
		Debug.Log(o.data.name_last);
	}

	protected void OnFailure(long code, string message, string error)
	{
		Debug.Log(code);
		Debug.Log(message);
		Debug.Log(error);
	}
}

/*
 * Sets up the lobby screen. On start it shows the immersive-enter button and runtime panel only
 * when an OpenXR runtime is active. Once the embedded web view is ready, it loads an HTML file
 * into it.
 */
using UnityEngine;
using UnityEngine.UI;
using Vuplex.WebView;
using TMPro;
using System;
using System.IO;
using com.jalbero.jm.auth;

public class LobbyUIManager : MonoBehaviour
{
	[SerializeField]
	private CanvasWebViewPrefab webView = null;

	[SerializeField]
	private Button immersiveWorldEnterButton = null;

	[SerializeField]
	private GameObject activeXRRuntimeInfoPanel;

	protected void Start()
	{
		// VR() is null until ClientServices finishes InitServices, and VRService throws
		// InvalidOperationException before its Initialize has run.
		bool xrActive = ClientServices.Get().VR().IsOpenXRRuntimeAvailable();
		immersiveWorldEnterButton.gameObject.SetActive(xrActive);
		activeXRRuntimeInfoPanel.SetActive(xrActive);
		if (xrActive)
		{
			activeXRRuntimeInfoPanel.GetComponentInChildren<TMP_Text>().text = "Active OpenXR runtime: " + ClientServices.Get().VR().GetActiveOpenXRRuntime();
		}
		webView.Initialized += OnWebViewInitialized;
	}

	private void OnWebViewInitialized(object sender, System.EventArgs e)
	{
		// NOTE testcode
		webView.WebView.LoadHtml(File.ReadAllText("OVERVIEW.html"));
	}
}

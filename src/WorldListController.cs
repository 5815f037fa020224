/*
 * Keeps a UI list of world options in step with the world service's map of available worlds, and
 * connects the network client to the chosen one. Start builds the list, registers as a listener
 * and starts a coroutine that asks the service to update every three seconds. Refresh compares the
 * existing child options with the map by UUID, destroys the missing ones, updates the rest and
 * creates the new ones. Option rows report clicks here, which sets `selected` and loads the
 * world's home page in the web view. Entering a world sets the connection data and token, starts
 * the client, then stops polling and unregisters.
 */
using static BackendAPI.Contract;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using TMPro;
using Unity.Netcode;
using Unity.Netcode.Transports.UTP;
using UnityEngine;
using UnityEngine.UI;
using Vuplex.WebView;
using static WorldService;

[RequireComponent(typeof(RectTransform))]
[RequireComponent(typeof(LayoutGroup))]
public class WorldListController : MonoBehaviour, WorldServiceListener
{
    [SerializeField] private WorldOptionController worldOptionPrefab;
    [SerializeField] private CanvasWebViewPrefab webView;

    /// <summary>
    /// The option last clicked, or null; it is reset when its world leaves the map or reports up ==
    /// 0.
    /// </summary>
    private WorldOptionController selected = null;

    /// <summary>
    /// Kept so EnterWorld can stop the polling loop once the client starts.
    /// </summary>
    private Coroutine refreshCoroutine;

    /// <summary>
    /// Loops until stopped and only asks the service to update; the list itself is rebuilt by
    /// Refresh, which runs from Start and OnWorldsAvailableChanged.
    /// </summary>
    public IEnumerator RefreshWorlds()
    {
        while (true)
        {
            yield return new WaitForSeconds(3);
            ClientServices.Get().Worlds().UpdateWorldsAvailable();
        }
    }

    /// <summary>
    /// "Fetch world list"
    /// </summary>
    public void Refresh()
    {
        var worlds = ClientServices.Get().Worlds().GetWorldsAvailable();
        Debug.Log($"LOBBY Updating worlds list for {worlds.Count} world(s)...");
        var currentOptions = new Dictionary<string, WorldOptionController>();
        var removeOptions = new List<GameObject>();
        var createOptions = new List<WorldInfoFull>();

        // Every child is expected to carry a WorldOptionController; two children with the same
        // UUID would make Add throw.
        int numOpts = transform.childCount;
        for (int i = numOpts - 1; i >= 0; i--)
        {
            var opt = transform.GetChild(i).GetComponent<WorldOptionController>();
            currentOptions.Add(opt.GetUUID(), opt);
        }

        foreach (var worldInfo in worlds)
        {
            // The map's keys are compared with each option's UUID, so a world is created only when
            // no row has its key.
            if (!currentOptions.ContainsKey(worldInfo.Key))
                createOptions.Add(worldInfo.Value);
        }

        foreach (var opt in currentOptions)
        {
            // A row whose UUID is gone from the map is queued for destruction; if it was selected,
            // the selection and the web view are reset.
            if (!worlds.TryGetValue(opt.Key, out WorldInfoFull wif))
            {
                removeOptions.Add(opt.Value.gameObject);
                if (selected != null && selected.GetUUID() == opt.Value.GetUUID())
                {
                    Debug.Log("-------- w-rem-A");
                    selected.Clear();
                    selected = null;
                    webView.WebView.LoadHtml("portal.example");
                }
            } else
            {
                opt.Value.UpdateWorldInfo(wif);
                // A world that is still listed but down keeps its row; UpdateWorldInfo has already
                // greyed it and removed its pointer triggers, so this only drops its highlight and
                // any selection.
                if (wif.up == 0)
                {
                    Debug.Log("-------- w-rem-B");
                    opt.Value.Clear();
                    if (selected != null && selected.GetUUID() == opt.Value.GetUUID())
                    {
                        Debug.Log("-------- w-rem-C");
                        selected = null;
                        webView.WebView.LoadHtml("portal.example");
                    }
                }
            }
        }

        foreach (var opt in removeOptions)
        {
            Destroy(opt);
        }

        foreach (var worldInfo in createOptions)
        {
            Debug.Log($"LOBBY world {worldInfo.name} {worldInfo.up}");
            // Parented under this transform, so the next Refresh finds the new row among the
            // children.
            GameObject obj = Instantiate(worldOptionPrefab.gameObject, Vector3.zero, Quaternion.identity, transform);
            obj.name = worldInfo.name;

            WorldOptionController worldOption = obj.GetComponent<WorldOptionController>();
            worldOption.Initialize(worldInfo);
        }

        // The layout rebuild is deferred to the end of the frame.
        StartCoroutine(UpdateLayoutGroup());

        Debug.Log($"LOBBY fetch world list done");
    }

    protected void Start()
    {
        Refresh();
        ClientServices.Get().Worlds().AddWorldServiceListener(this);
        refreshCoroutine = StartCoroutine(RefreshWorlds());
    }

    public void OnOptionPointerClick(WorldOptionController option)
    {
        // Clears every other row, so only one row shows the selected colour.
        for (int i = 0; i != transform.childCount; i++)
        {
            var c = transform.GetChild(i).GetComponent<WorldOptionController>();
            if (c == option)
            {
                selected = c;
                c.Select();
                var home = c.GetHome();
                // With no home URL the web view shows generated welcome text instead of loading a
                // page.
                if (home == null || home == "")
                {
                    webView.WebView.LoadHtml($"Welcome to {c.name}");
                }
                else
                {
                    webView.WebView.LoadUrl(home);
                }
            } else
            {
                c.Clear();
            }
        }
    }

    public void OnDesktopEnterWorldClicked()
    {
        ClientServices.Get().immersive = false;
        EnterWorld();
    }

    /// <summary>
    /// In immersive mode XR is initialised first, and EnterWorld runs only in the callback once
    /// that finishes.
    /// </summary>
    public void OnImmersiveEnterWorldClicked()
    {
        ClientServices.Get().immersive = true;
        StartCoroutine(ClientServices.Get().VR().InitializeXR(() =>
        {
            EnterWorld();
        }));
    }

    protected void EnterWorld()
    {
        // Does nothing when no row is selected.
        if (selected != null)
        {
            try
            {
                // The chosen world is recorded on the service before the connection is attempted.
                ClientServices.Get().Worlds().world = new WorldInfo(selected.GetUUID(), selected.GetName(), selected.GetOwner());
                Debug.Log(selected.GetName() ?? "");
                ((UnityTransport)NetCode.Get().NetworkManager()
                    .NetworkConfig.NetworkTransport)
                    .SetConnectionData(
                        selected.GetHost(),
                        (ushort)selected.GetPort()
                    );
                // The user's token, encoded as UTF-8 bytes, becomes the connection payload sent
                // with the connect request.
                NetCode.Get().NetworkManager()
                    .NetworkConfig
                    .ConnectionData = Encoding.UTF8.GetBytes(ClientServices.Get().User().GetToken());

                NetCode.Get().NetworkManager().StartClient();

                // Polling stops and the listener is removed only if StartClient returned without
                // throwing; after an exception both stay active and the error is only logged.
                if (refreshCoroutine != null)
                {
                    StopCoroutine(refreshCoroutine);
                    refreshCoroutine = null;
                }
                ClientServices.Get().Worlds().RemoveWorldServiceListener(this);

            }
            catch (System.Exception e)
            {
                Debug.Log($"WORLDLISTCONTROLLER Error entering world: {e}");
            }

        }
    }

    public void OnOptionPointerEnter(WorldOptionController option)
    {
        option.Highlight();
    }

    public void OnOptionPointerExit(WorldOptionController option)
    {
        // On leaving, the selected row goes back to the selected colour and any other row to the
        // default.
        if (option == selected)
        {
            option.Select();
        }
        else
        {
            option.Clear();
        }
    }

    protected IEnumerator UpdateLayoutGroup()
    {
        // Waiting to the end of the frame lets the rows added and destroyed in Refresh take effect
        // before the layout is rebuilt.
        yield return new WaitForEndOfFrame();
        LayoutRebuilder.ForceRebuildLayoutImmediate((RectTransform)transform);
    }

    public void OnWorldsAvailableChanged()
    {
        Refresh();
    }
}

/*
 * Starts the application: Start resolves a working directory, registers this object as a listener
 * on the ClientServices singleton, initializes it with that directory, and then initializes
 * NetCode and NetworkedServices. Initialization outcomes arrive through the listener callbacks.
 * Each error callback logs and shows a fixed message through Fatal. On completion, it turns on
 * connection approval, looks up four shaders by name and loads the Onboarding scene.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System;
using System.IO;
using UnityEngine.SceneManagement;

public class AppBootstrap: MonoBehaviour, ClientServices.ServicesListener
{
    /// <summary>
    /// Error display: Fatal activates ui and writes the message into text.
    /// </summary>
    [SerializeField] private GameObject ui;
    [SerializeField] private TMP_Text text;

    /// <summary>
    /// Absolute path of the process's current directory, set in Start and handed to
    /// ClientServices.Init.
    /// </summary>
    string workDir = null;

    /// <summary>
    /// Activates the error panel and replaces its label with the message; nothing is stopped or
    /// quit here.
    /// </summary>
    protected void Fatal(string text, int errorlevel = 0)
    {
        ui.SetActive(true);
        this.text.text = text;
    }
    
    protected void Awake()
    {
    }

    // Start is called before the first frame update
    protected void Start()
    {
        Debug.Log("BOOTSTRAP Start");

        // "." resolves against the process working directory, so workDir follows where the app was
        // launched from, not where the executable lives.
        workDir = System.IO.Path.GetFullPath(".");

        // Added before Init so that callbacks raised during Init already reach this object.
        ClientServices.Get().AddListener(this);
        ClientServices.Get().Init(workDir);

        NetCode.Get().Init();

        NetworkedServices.Get().Init();
    }

    public void InitializationStarted()
    {
        Debug.Log("BOOTSTRAP services initialization started");
    }

    public void ConfigError()
    {
        Debug.Log("BOOTSTRAP services initialization config error");
        Fatal("Missing or invalid configuration. Please re-install.");
    }

    public void BackendClientInitError()
    {
        Debug.Log("BOOTSTRAP services initialization backend access error");
        Fatal("Could not initialize the service backend client. Please re-install or contact support.");
    }

    public void BackendAccessError()
    {
        Debug.Log("BOOTSTRAP services initialization backend access error");
        Fatal("Could not reach the service backend. Please try again later.");
    }

    public void VersionError()
    {
        Debug.Log("BOOTSTRAP services initialization version error");
        Fatal("This client version is unsupported. Please download the latest client at http://client-downloads.example:65326.");
    }

    public void WorldInfoError()
    {
        Debug.Log("BOOTSTRAP services initialization version error");
        Fatal("Could not retrieve world information. Please try again later or contact support.");
    }

    public void ServiceInitError(Exception ex)
    {
        // Only the exception's Source and Message reach the log; the user sees a generic message.
        Debug.Log("BOOTSTRAP services initialization error: " + ex.Source + " " + ex.Message);
        Fatal("Initialization error. Please contact support.");
    }

    public void InitializationComplete()
    {
        Debug.Log("BOOTSTRAP services initialization complete");

        // Start client

        Debug.Log("BOOTSTRAP client start");

        // Makes the network manager require approval of connections; set after services are ready
        // and before the next scene loads.
        NetCode.Get().NetworkManager().NetworkConfig.ConnectionApproval = true;

        // Each lookup only logs whether the shader exists; the returned Shader is not kept.
        FindShader("Vuplex/Default Web Shader");
        FindShader("glTF/PbrMetallicRoughness");
        FindShader("glTF/PbrSpecularGlossiness");
        FindShader("glTF/Unlit");

        // LoadScene without a mode loads in single mode, unloading the bootstrap scene.
        SceneManager.LoadScene("Onboarding");
    }

    public static void Quit(int code)
    {
        Application.Quit(code);
    }

    /// <summary>
    /// Returns Shader.Find's result, which is null when no shader of that name is available, after
    /// logging found or not found.
    /// </summary>
    protected static Shader FindShader(string shaderName)
    {
        Shader shader = Shader.Find(shaderName);
        if (shader != null)
        {
            Debug.Log("BOOTSTRAP FINDSHADER found shader " + shaderName + " as " + shader.name);
        } else {
            Debug.Log("BOOTSTRAP FINDSHADER ERROR could not find shader " + shaderName);
        }
        return shader;
    }
}

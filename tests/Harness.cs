using System;
using System.Diagnostics;
using System.IO;
using System.Text.Json.Nodes;
using BackendStandIn;
using Example;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using Xunit;

// Runs the client from Init as a user would: a temp working folder with client.conf and OVERVIEW.html, the backend
// stand-in in-process on a free port (over a copy of its data that a test may edit), the example's scenes and loop.
public sealed class Harness : IDisposable
{
    public static readonly string Root = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(BackendServer.DefaultDataFile), "..", ".."));
    public const string Title = "Harness Land";

    public readonly string Dir = Directory.CreateTempSubdirectory("client-").FullName;
    public readonly string DataFile;
    public BackendServer Backend = new BackendServer();
    readonly StringWriter log = new StringWriter();
    readonly TextWriter output = Console.Out;
    readonly string cwd = Directory.GetCurrentDirectory();

    // conf: the client.conf lines ({uri} is the backend's address); null leaves the file out.
    public Harness(string conf = "platform.framerate=60\nbackend.uri={uri}\nnet.maxdl=0\ninstall.title=" + Title,
        bool backendUp = true, Action<JsonNode> data = null)
    {
        DataFile = Path.Combine(Dir, "data.json");
        var json = JsonNode.Parse(File.ReadAllText(BackendServer.DefaultDataFile));
        json["files"] = Path.Combine(Path.GetDirectoryName(BackendServer.DefaultDataFile), "files");
        data?.Invoke(json);
        File.WriteAllText(DataFile, json.ToJsonString());
        Backend.Start(DataFile);
        if (!backendUp) Backend.Stop();
        if (conf != null) File.WriteAllText(Path.Combine(Dir, "client.conf"), conf.Replace("{uri}", Backend.BaseUri));
        File.Copy(Path.Combine(Root, "OVERVIEW.html"), Path.Combine(Dir, "OVERVIEW.html"));
        Console.SetOut(TextWriter.Synchronized(log));
        Directory.SetCurrentDirectory(Dir);
        EngineHost.Reset();
        InputAction.All.Clear();
        lock (ToastNotification.Shown) ToastNotification.Shown.Clear();
        Scenes.Register();
        SceneManager.LoadScene("Init");
    }

    public string Log => log.ToString();
    public string Screen => Host.Screen();
    public string Scene => SceneManager.GetActiveScene().name;
    public string Do(string line) => Host.Execute(line);

    // Runs frames until the condition holds or the time is up; returns the seconds it took.
    public double Until(Func<bool> condition, double seconds, string what)
    {
        var clock = Stopwatch.StartNew();
        EngineHost.Run(() => !condition() && clock.Elapsed.TotalSeconds < seconds);
        Assert.True(condition(), $"not within {seconds} s: {what}\n{Screen}");
        return clock.Elapsed.TotalSeconds;
    }

    public double Shows(string text, double seconds = 10) => Until(() => Screen.Contains(text), seconds, text);
    public double Gone(string text, double seconds = 10) => Until(() => !Screen.Contains(text), seconds, "gone: " + text);

    public void Edit(Action<JsonNode> change)
    {
        var json = JsonNode.Parse(File.ReadAllText(DataFile));
        change(json);
        File.WriteAllText(DataFile, json.ToJsonString());
    }

    // From start-up to the Lobby with Alice's account.
    public void LogIn()
    {
        Shows("text MessageText: Welcome to");
        Do("type EmailField alice@example.com");
        Do("type PasswordField alice-pass");
        Do("click Login");
        Until(() => Scene == "Lobby", 10, "Lobby");
    }

    public void Dispose()
    {
        Backend.Stop();
        EngineHost.Reset();
        Directory.SetCurrentDirectory(cwd);
        Console.SetOut(output);
        try { Directory.Delete(Dir, true); } catch (IOException) { }
    }
}

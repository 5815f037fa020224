using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

// Start-up, onboarding, login, the lobby and its world list, run from Init through the host example as a user would.
public class LobbyTests
{
    [Fact]
    public void StartUpReachesOnboarding()
    {
        using var h = new Harness();
        h.Until(() => h.Scene == "Onboarding", 10, "Onboarding");
        Assert.Contains("SERVICES init complete", h.Log);
        Assert.Contains("text EntryText", h.Screen);
        Assert.DoesNotContain("FatalText", h.Screen);
    }

    [Theory]
    [InlineData("missing", "Missing or invalid configuration. Please re-install.")]
    [InlineData("no uri", "Could not initialize the service backend client.")]
    [InlineData("stopped", "Could not reach the service backend. Please try again later.")]
    [InlineData("version", "This client version is unsupported.")]
    public void StartUpErrorShowsItsMessage(string fault, string message)
    {
        // Each fault picks the Harness input that provokes it. The last case makes the backend
        // report version 4.2.0.
        using var h = fault switch
        {
            "missing" => new Harness(conf: null),
            "no uri" => new Harness(conf: "platform.framerate=60\nnet.maxdl=0\ninstall.title=X"),
            "stopped" => new Harness(backendUp: false),
            _ => new Harness(data: d => d["info"]["ver"] = "4.2.0"),
        };
        // The client stays in Bootstrap, showing the fault's message within five seconds.
        h.Shows("text FatalText: " + message, 5);
        Assert.Equal("Bootstrap", h.Scene);
    }

    [Fact]
    public void OnboardingFollowsTheBackend()
    {
        using var h = new Harness();
        h.Until(() => h.Scene == "Onboarding", 10, "Onboarding");
        // The port is kept so the backend can return at the address written into client.conf.
        int port = h.Backend.Port;
        h.Backend.Stop();
        double took = h.Shows("text UnavailableText: The service is unavailable", 8);
        // The notice must appear between 4 and 6.5 seconds after the stop, which bounds how long
        // the client takes to notice.
        Assert.True(took > 4 && took < 6.5, $"unavailable after {took} s");
        Assert.DoesNotContain("field EmailField", h.Screen);

        // Restarting brings the login form back and hides the notice. A second stop shows the
        // notice again.
        h.Backend.Start(h.DataFile, port);
        h.Shows("field EmailField", 5);
        Assert.DoesNotContain("UnavailableText", h.Screen);
        h.Backend.Stop();
        h.Shows("text UnavailableText", 5);
        Assert.DoesNotContain("field EmailField", h.Screen);
    }

    [Fact]
    public void LoginWelcomesFailsAndSucceeds()
    {
        using var h = new Harness();
        h.Shows($"text MessageText: Welcome to {Harness.Title}!");
        Assert.Contains("field EmailField", h.Screen);

        h.Do("type EmailField alice@example.com");
        h.Do("type PasswordField wrong-pass");
        h.Do("click Login");
        // A wrong password leaves the client in Onboarding with a status message.
        h.Shows("text StatusText: Login failed (", 5);
        Assert.Equal("Onboarding", h.Scene);

        h.Do("type PasswordField alice-pass");
        h.Do("click Login");
        h.Shows("Logged in as Alice", 5);
        h.Until(() => h.Scene == "Lobby", 5, "Lobby");
        Assert.Contains("toast [success] Logged in as Alice", h.Screen);
        Assert.Contains("TOAST [success] Logged in as Alice", h.Log);

        // The login screen is gone and hears no later logins.
        ClientServices.Get().User().Login("alice@example.com", "wrong-pass");
        h.Do("wait 1");
        // The one LOGIN ERROR is the earlier wrong password. A second would mean the old screen
        // still reacted.
        Assert.Single(Regex.Matches(h.Log, "LOGIN ERROR"));
    }

    [Fact]
    public void LobbyShowsOverviewVersionAndNews()
    {
        using var h = new Harness();
        h.LogIn();
        // The expected text is OVERVIEW.html with its head removed, every tag turned into a space
        // and runs of whitespace collapsed, the form the webview line shows.
        string overview = Regex.Replace(Regex.Replace(File.ReadAllText(Path.Combine(h.Dir, "OVERVIEW.html")), "(?s)<head>.*</head>|<[^>]*>", " "), @"\s+", " ").Trim();
        h.Shows("webview WebView: " + overview, 5);
        string screen = h.Screen;
        Assert.Contains("button EnterButton: Enter", screen);
        Assert.DoesNotContain("EnterImmersiveButton", screen);
        Assert.DoesNotContain("RuntimeText", screen);
        Assert.Contains("gui label: v5.13.3", screen);
        Assert.Contains("gui label: Latest News", screen);
        Assert.Contains("gui label: Fetching, please wait...", screen);
    }

    [Fact]
    public void WorldListHoverSelectAndRemoval()
    {
        using var h = new Harness();
        h.LogIn();
        double took = h.Shows("item Workshop", 6);
        // The list must appear within 4.5 seconds of reaching the Lobby.
        Assert.True(took < 4.5, $"worlds after {took} s");
        // Workshop is listed grey and, as the steps below show, ignores hover and click.
        Assert.Contains("text Name: Workshop (grey)", h.Screen);
        Assert.Contains("text Name: Plaza\n", h.Screen);

        // Hover colours an item blue and leaving clears it. A click selects one item at a time in
        // red and shows that world's page in the webview.
        h.Do("hover Plaza");
        Assert.Contains("item Plaza (blue)", h.Screen);
        h.Do("leave Plaza");
        Assert.DoesNotContain("item Plaza (blue)", h.Screen);
        string before = h.Screen;
        h.Do("hover Workshop");
        h.Do("click Workshop");
        Assert.Equal(before, h.Screen);

        h.Do("click Plaza");
        Assert.Contains("item Plaza (red)", h.Screen);
        Assert.Contains($"webview WebView: {h.Backend.BaseUri}files/home.html", h.Screen);
        h.Do("click Garden");
        Assert.Contains("item Garden (red)", h.Screen);
        Assert.DoesNotContain("item Plaza (red)", h.Screen);
        Assert.Contains("webview WebView: Welcome to Garden", h.Screen);

        // Removing Garden from the backend data while it is selected drops it from the list and
        // clears both the selection and its page.
        h.Edit(d => d["worlds"].AsArray().Remove(d["worlds"].AsArray().First(w => (string)w["name"] == "Garden")));
        h.Gone("item Garden", 5);
        Assert.DoesNotContain("(red)", h.Screen);
        Assert.DoesNotContain("Welcome to Garden", h.Screen);
        Assert.Contains("item Plaza", h.Screen);
    }
}

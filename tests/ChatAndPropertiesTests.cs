/*
 * Each test makes its own Harness in a using declaration, so it is disposed when the test ends. It
 * drives the game with text commands through h.Do, then checks the text of h.Screen and h.Log and
 * reads service and scene-component state directly. Enter waits for the access line in the log, so
 * every check that depends on the user's access level runs after that level has arrived. The chat
 * test subscribes to ChatService to compare what was delivered with the stored history. The logout
 * test only logs in through the harness and never enters a world.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using com.jalbero.jm.auth;
using Example;
using TMPro;
using UnityEngine;
using Xunit;

// Chat, world properties and UserService.Logout, run from Init through the host example.
public class ChatAndPropertiesTests
{
    // Enters Plaza as alice (access 15) or bob (access 1) and waits for the access sync.
    static void Enter(Harness h, string user)
    {
        WorldTests.Enter(h, user);
        // Matching only the prefix accepts any access level; the visitor test then checks the full
        // line with its newline to pin bob at 1.
        h.Until(() => h.Log.Contains("ACCESS_CONTROL access "), 3, "access synced");
    }

    /// <summary>
    /// Searches every scene root, inactive objects included, and returns the first match; First
    /// throws InvalidOperationException when no scene object has a T.
    /// </summary>
    static T Find<T>() => EngineHost.SceneRoots().SelectMany(r => r.GetComponentsInChildren<T>(true)).First();

    [Fact]
    public void ChatKeyOpensThePanelAndALineReachesEveryoneWithItsSender()
    {
        using var h = new Harness();
        Enter(h, "alice");
        var chat = NetworkedServices.Get().Chat();
        var heard = new List<ChatService.ChatMessageInfo>();
        // Subscribing before anything is typed lets heard catch every delivered message, so the
        // count checks at the end also cover repeats.
        chat.OnChatMessageReceived += heard.Add;
        Assert.DoesNotContain("ChatInput", h.Screen);
        h.Do("key toggleChat");
        Assert.Contains("field ChatInput: \"\"", h.Screen);

        // After a submit the field is emptied and keeps focus, shown by the "(focused)" suffix;
        // each line appears as the sender in brackets, the text, then " /".
        h.Do("submit ChatInput hello everyone");
        Assert.Contains("text Messages: [1] hello everyone /", h.Screen);
        Assert.Contains("field ChatInput: \"\" (focused)", h.Screen);
        var message = Assert.Single(heard);
        Assert.Equal(("hello everyone", "1", "1", ChatService.SenderAuthority.User),
            (message.message, message.senderID, message.senderAlias, message.senderAuthority));
        // The timestamp must parse as a round-trip date, and Duration makes the 10-second check
        // hold whether the stamp is ahead of or behind now.
        var sent = DateTime.Parse(message.timestamp, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
        Assert.True((DateTime.UtcNow - sent).Duration() < TimeSpan.FromSeconds(10), message.timestamp);
        // The stored history must hold exactly the delivered messages in the same order.
        Assert.Equal(heard, chat.Messages());

        // With no text the field is submitted as it stands, which is empty; the next line submits
        // three spaces, and TMPHost still returns true because the field accepts input.
        h.Do("submit ChatInput");
        Assert.True(TMPHost.Submit(Host.Find("ChatInput").GetComponent<TMP_InputField>(), "   "));
        // Neither the empty nor the blank submit added a message.
        Assert.Single(chat.Messages());
        Assert.Contains("field ChatInput: \"\" (focused)", h.Screen);
        h.Do("submit ChatInput and again");
        Assert.Contains("text Messages: [1] hello everyone / [1] and again /", h.Screen);

        var scroll = Host.Find("ChatScroll").GetComponent<UnityEngine.UI.ScrollRect>();
        // The view is scrolled to the top before the panel is closed and reopened.
        scroll.verticalNormalizedPosition = 1;
        h.Do("key toggleChat");
        Assert.DoesNotContain("Messages", h.Screen);
        h.Do("key toggleChat");
        Assert.Contains("text Messages: [1] hello everyone / [1] and again /", h.Screen);
        h.Do("wait 0.1");
        // After reopening and 0.1 s the position is 0 again, the bottom of the list, so reopening
        // shows the newest lines.
        Assert.Equal(0, scroll.verticalNormalizedPosition);
        h.Do("key toggleChat");
        Assert.DoesNotContain("ChatInput", h.Screen);
        // Closing and reopening the panel delivered nothing new: heard still holds only the two
        // lines sent.
        Assert.Equal(2, heard.Count);
    }

    /// <summary>
    /// Light intensity, ambient intensity, reflection intensity and skybox exposure; the sunlight
    /// setting is expected to drive all four to the same value.
    /// </summary>
    static float[] Environment() => new[] { Find<Light>().intensity, RenderSettings.ambientIntensity,
        RenderSettings.reflectionIntensity, RenderSettings.skybox.GetFloat("_Exposure") };

    [Fact]
    public void SunlightSliderSetsTheEnvironmentAndThePanelFollows()
    {
        using var h = new Harness();
        Enter(h, "alice");
        h.Do("key toggleWorldPropertiesPanel");
        // The trailing newline makes the match exact, so a slider at 1.5 would not pass as 1.
        Assert.Contains("slider SunlightSlider: 1\n", h.Screen);
        Assert.Equal(new[] { 1f, 1f, 1f, 1f }, Environment());

        h.Do("slide SunlightSlider 0.5");
        Assert.Contains("ENVIRONMENT_EDITOR sunlight intensity set to 0.5", h.Log);
        Assert.Equal(new[] { 0.5f, 0.5f, 0.5f, 0.5f }, Environment());
        Assert.Contains("slider SunlightSlider: 0.5\n", h.Screen);

        // Set on the editor directly rather than through the slider; the panel must still show
        // 1.5, so it follows the value and not only its own slider.
        Find<EnvironmentEditor>().SetWorldSunlightIntensity(1.5f);
        Assert.Equal(new[] { 1.5f, 1.5f, 1.5f, 1.5f }, Environment());
        Assert.Contains("slider SunlightSlider: 1.5\n", h.Screen);
        Assert.DoesNotContain("toast [error]", h.Screen);

        h.Do("click CloseButton");
        Assert.DoesNotContain("SunlightSlider", h.Screen);
        h.Do("key toggleWorldPropertiesPanel");
        // Closing and reopening the panel keeps 1.5, so the panel is filled from the current value
        // when it opens.
        Assert.Contains("slider SunlightSlider: 1.5\n", h.Screen);
    }

    [Fact]
    public void VisitorGetsThePermissionMessageAndNothingChanges()
    {
        using var h = new Harness();
        Enter(h, "bob");
        // The newline matters: bob's level 1 is a prefix of alice's 15, so "access 1" alone would
        // match either.
        Assert.Contains("ACCESS_CONTROL access 1\n", h.Log);
        h.Do("key toggleWorldPropertiesPanel");
        Assert.Contains("slider SunlightSlider: 1\n", h.Screen);
        h.Do("slide SunlightSlider 0.5");
        // The denied slide shows a toast, leaves all four environment values and the networked
        // sunlightIntensity at 1, and writes no change to the log.
        Assert.Contains("toast [error] You do not have permission to edit this world's properties", h.Screen);
        Assert.Equal(new[] { 1f, 1f, 1f, 1f }, Environment());
        Assert.Equal(1f, Find<EnvironmentEditor>().sunlightIntensity.Value);
        Assert.DoesNotContain("sunlight intensity set to 0.5", h.Log);
        h.Do("click CloseButton");
        Assert.DoesNotContain("SunlightSlider", h.Screen);
    }

    /// <summary>
    /// Counts OnLoggedOut calls; every other callback is ignored.
    /// </summary>
    sealed class Listener : AuthListener
    {
        public int loggedOut;
        public void OnLoggedIn(string uid) { }
        public void OnLoggedOut() => loggedOut++;
        public void OnActionStarted(AuthListener.Action action) { }
        public void OnActionCancelled(AuthListener.Action action, string message) { }
        public void OnActionSucceeded(AuthListener.Action action, string message) { }
        public void OnActionFailed(AuthListener.Action action, long code, string message, string error) { }
    }

    [Fact]
    public void LogoutClearsTheUserAndTokenAndTellsEveryListener()
    {
        using var h = new Harness();
        h.LogIn();
        var user = ClientServices.Get().User();
        Assert.True(user.IsLoggedIn());
        Assert.NotNull(user.GetToken());
        // Two listeners, each expected to hear exactly one logout, show that every registered
        // listener is told once and not just the first.
        var listeners = new[] { new Listener(), new Listener() };
        foreach (var l in listeners) user.AddAuthListener(l);

        user.Logout();
        Assert.False(user.IsLoggedIn());
        Assert.Null(user.GetCurrentUser());
        Assert.Null(user.GetToken());
        Assert.All(listeners, l => Assert.Equal(1, l.loggedOut));
    }
}

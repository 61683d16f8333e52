/*
 * Runs the chat panel against a ChatServer that each test starts on the configured chat port,
 * stepping frames until the Lidgren client's socket traffic arrives. The tests check the panel's
 * slide-in and slide-out, its connection light, reconnecting after the server restarts, how sent
 * and received lines are formatted, and leaving the channel on close. The last two tests build a
 * bare ChatIniter object against port 8001 and check its log output. Every server is disposed by a
 * using declaration, which frees the port for the next test.
 */
using System;
using System.Threading;
using DesertWars;
using DesertWars.Assets.DesertWars.scripts.Chat;
using LordaraLib.ChatClient;
using LordaraLib.ClientConfig;
using LordaraLib.SharedLogic.Modules;
using LordaraLib.UI;
using UnityDI;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Xunit;

// The chat panel on the boot scene and the chat's test harness, with the chat server stand-in on this machine.
public class ChatTests : SceneTest
{
    static T Resolve<T>() => ContainerHolder.Container.Resolve<T>();
    /// <summary>
    /// All panel parts sit under the screen's "container" child.
    /// </summary>
    static T Part<T>(Component root, string part) => root.transform.Find("container/" + part).GetComponent<T>();
    static ChatClientLidgren Client => Resolve<ChatClientLidgren>();
    static bool Connected => Client.State == ChatClientLidgren.STATE.STATE_CONNECTED;

    // Frames, with a short wait for the sockets, until done (at most 5 s).
    static void Until(Func<bool> done)
    {
        // The 5 s limit is measured in wall-clock time and does not depend on frame count. The
        // final Assert checks done again, so a timeout fails the test instead of hanging it.
        for (var end = DateTime.Now.AddSeconds(5); !done() && DateTime.Now < end; Thread.Sleep(5)) Engine.Step(0f);
        Assert.True(done());
    }

    /// <summary>
    /// The server is created after the scene loads because its port comes from the resolved Config;
    /// the caller owns it and disposes it.
    /// </summary>
    static ChatServer Boot()
    {
        BootScene.Load();
        Engine.Step(0f);
        return new ChatServer(Resolve<Config>().ChatPort);
    }

    static ChatScreen Show() => Resolve<Gui>().Show<ChatScreen>(GuiScreenType.Overlay, false);

    [Fact]
    public void PanelSetsUpConnectsToTheLanguagesChannelSlidesInReconnectsAndCloses()
    {
        using var server = Boot();
        string joined = null;
        // The handler is attached before Show so the join made while connecting is not missed.
        Client.OnJoinChannel += channel => joined = channel;
        var chat = Show();
        var panel = (RectTransform)chat.transform.Find("container");
        // The panel starts off-screen at x = -400 and slides in over the next frames.
        Assert.Equal(-400f, panel.anchoredPosition.x);
        Assert.All(chat.GetComponentsInChildren<Text>(true), line => Assert.False(line.transform.parent.gameObject.activeSelf));
        Until(() => joined != null);
        // 0.3 s is enough for the slide to end at x = -4.
        Engine.Step(0.3f);
        Assert.Equal(("MetalMadness_Main_English", -4f, Color.green, true), (joined, panel.anchoredPosition.x, Part<Image>(chat, "connectionStatusImage").color, Part<Button>(chat, "sendMessageButton").enabled));
        // The scroll starts at the bottom, compared to three decimal places.
        Assert.Equal(0f, Part<ScrollRect>(chat, "scroll").verticalNormalizedPosition, 3);

        // The server goes down: the light turns red and the panel connects again once it is back.
        server.Dispose();
        Until(() => Part<Image>(chat, "connectionStatusImage").color == Color.red && !Part<Button>(chat, "sendMessageButton").enabled);
        // A new server on the same port lets the client reconnect without any call from the test.
        using var again = new ChatServer(Resolve<Config>().ChatPort);
        Until(() => Part<Image>(chat, "connectionStatusImage").color == Color.green);

        Part<Button>(chat, "closeBtn").onClick.Invoke();
        // Closing slides the panel back to -400 within 0.2 s and then deactivates the screen.
        Engine.Step(0.2f);
        Assert.Equal((-400f, false), (panel.anchoredPosition.x, chat.gameObject.activeSelf));
    }

    [Fact]
    public void SentTextLosesItsTagsOrIsReplacedWhenCensoredAndReceivedLinesColourPremiumNames()
    {
        using var server = Boot();
        // An active premium subscription that ends tomorrow makes the player's own name use the
        // colour checked below.
        Resolve<Purchaser>().Subscription = new SubscriptionInfo("premium_7", DateTime.UtcNow.AddDays(1));
        var chat = Show();
        Until(() => Connected);
        var input = Part<ChatInputField>(chat, "inputField");
        var lines = Part<RectTransform>(chat, "scroll/messageLayout");
        // The newest line is always in the tenth row (index 9); earlier lines move up one row per
        // message.
        string Last() => lines.GetChild(9).GetComponentInChildren<Text>(true).text;

        // Spaces around the text and the tags are removed before sending.
        input.text = "  <b>hi</b> ";
        Input.SetKey(KeyCode.Return, true);
        // Return sends the text, and the input is cleared in the same frame.
        Engine.Step(0f);
        Assert.Equal("", input.text);
        Until(() => Last() != "");
        Assert.Equal("<color=#FFD700><b>Player</b>:</color> hi", Last());

        input.text = "you IDIOT";
        Part<Button>(chat, "sendMessageButton").onClick.Invoke();
        // Waiting for row 8 makes sure the second message has arrived, because the first line has
        // moved up into that row.
        Until(() => lines.GetChild(8).GetComponentInChildren<Text>(true).text != "");
        // Censored text is replaced by one of the two phrases in the pattern.
        Assert.Matches("^<color=#FFD700><b>Player</b>:</color> (Good luck, have fun!|I love this game!)$", Last());
    }

    [Fact]
    public void AnotherPlayersLineIsWhiteAndAFingerOnTheScreenKeepsTheScroll()
    {
        using var server = Boot();
        var chat = Show();
        Until(() => Connected);
        Engine.Step(0.3f);
        var scroll = Part<ScrollRect>(chat, "scroll");
        scroll.verticalNormalizedPosition = 1;
        // A touch held on the screen stands for a finger on the chat, which should keep the user's
        // scroll position at the top.
        Input.SetTouchCount(1);
        var ann = new ChatClientLidgren();
        // A second client joins the same channel and sends "gg" as soon as it has joined.
        ann.OnJoinChannel += channel => ann.SendChatMessage("gg", result => { });
        ann.Init("Ann", "localhost", Resolve<Config>().ChatPort);
        ann.Connect("MetalMadness_Main_English", Guid.NewGuid());
        var line = Part<RectTransform>(chat, "scroll/messageLayout/Row0/Text").GetComponent<Text>();
        // The second client is not stepped by the engine, so it is pumped by hand here.
        Until(() => { ann.Update(); return line.text != ""; });
        Engine.Step(0.2f);
        // Another player's name is white, and the scroll stays at 1 because the touch is still
        // down.
        Assert.Equal(("<color=#FFFFFF><b>Ann</b>:</color> gg", 1f), (line.text, scroll.verticalNormalizedPosition));
    }

    [Fact]
    public void StripHtmlRemovesTagsAndAClosedPanelLeavesTheChannel()
    {
        // Tag pairs are removed, while a lone "<" followed by a space is left in place.
        Assert.Equal(("acd", "a < b"), (ChatScreen.StripHTML("a<b>c</b>d"), ChatScreen.StripHTML("a < b")));
        using var server = Boot();
        Show();
        Until(() => Connected);
        string left = null;
        Client.OnLeaveChannel += channel => left = channel;
        Resolve<Gui>().Close<ChatScreen>();
        Engine.Step(0f);
        // Closing the screen leaves the channel and disconnects within one frame.
        Assert.Equal(("MetalMadness_Main_English", false), (left, Connected));
    }

    [Fact]
    public void ChatIniterConnectsItsReadyClientToTheMainChannel()
    {
        // Uses the fixed port 8001 rather than Config's port, because ChatIniter connects on its
        // own.
        using var server = new ChatServer(8001);
        // This test and the next add the two components in opposite orders.
        var chat = new GameObject("Chat", typeof(ChatIniter), typeof(ChatClientUnity)).GetComponent<ChatClientUnity>();
        string joined = null;
        chat.OnJoinChannel += channel => joined = channel;
        var log = Log(() => Until(() => joined != null));
        Assert.Contains("ChatClient: Connected", log);
        Assert.Contains("ChatClient: Joined channel main", log);
    }

    [Fact]
    public void ChatIniterSendsATimedTestMessageEverySixSeconds()
    {
        using var server = new ChatServer(8001);
        var chat = new GameObject("Chat", typeof(ChatClientUnity), typeof(ChatIniter)).GetComponent<ChatClientUnity>();
        string received = null;
        // Set to "" on join, so the first wait ends at the join and the second wait ends at the
        // first message.
        chat.OnJoinChannel += channel => received = "";
        chat.OnReceiveMessage += (from, message) => received = message;
        Until(() => received != null);
        var log = Log(() =>
        {
            // A six-second step is what triggers the timed test message.
            Engine.Step(6f);
            Until(() => received != "");
        });
        Assert.Contains("result fro sending 6P1 is Delivered to 1", log);
        Assert.Contains("Atata Player11 mes 6P1", log);
    }
}

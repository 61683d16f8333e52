/*
 * Boots the scene, shows the battle HUD through the container's Gui, and drives its events feed
 * with Engine.Step to check each shown event's sprites, text, colour, scale pop and fade. Feed
 * loads the scene on every call, so each test starts from a fresh HUD. Part finds the feed's named
 * children.
 */
using DesertWars;
using LordaraLib.UI;
using TMPro;
using UnityDI;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The battle HUD's parts.
public class HudTests : SceneTest
{
    static readonly Color Red = new Color(1, 0, 0), Orange = new Color(1, 0.5f, 0), Blue = new Color(0, 0, 1);

    // The events feed of the boot's HUD, shown.
    static EventsFeed Feed()
    {
        BootScene.Load();
        return ContainerHolder.Container.Resolve<Gui>().Show<HUD>(GuiScreenType.Hud).EventsFeed;
    }

    /// <summary>
    /// If no child has that name, Find returns null and the GetComponent call throws, which fails
    /// the test.
    /// </summary>
    static T Part<T>(EventsFeed feed, string name) where T : Component => feed.transform.Find(name).GetComponent<T>();

    [Fact]
    public void EventsFeedShowsAnEventWithAPopOnceASecondAndFadesIt()
    {
        var feed = Feed();
        var group = feed.GetComponent<CanvasGroup>();
        Assert.Equal(0f, group.alpha);
        Assert.False(Part<Image>(feed, "eventBg").enabled || Part<Image>(feed, "eventIcon").enabled);

        feed.SetEvent(EventType.KILL, 3);
        Assert.Equal(("event_bg_3", "event_icon_KILL"), (Part<Image>(feed, "eventBg").sprite.name, Part<Image>(feed, "eventIcon").sprite.name));
        var text = Part<TextMeshProUGUI>(feed, "eventText");
        Assert.Equal(("KILL", Red, 1f), (text.text, text.color, group.alpha));
        // At 0.075 seconds into the pop the scale is at its 1.5 peak. By 0.175 seconds it is
        // shrinking, and a repeated KILL with no counter must not make it grow again.
        Engine.Step(0.075f);
        Assert.Equal(1.5f, feed.transform.localScale.x, 3);
        Engine.Step(0.1f);
        var shrinking = feed.transform.localScale.x;
        feed.SetEvent(EventType.KILL);
        Engine.Step(0.1f);
        Assert.True(feed.transform.localScale.x < shrinking);

        // Two seconds after the event it is still fully visible. Six more steps of 0.1 seconds
        // bring the alpha to zero or below.
        Engine.Step(1.7f);
        Assert.Equal(1f, group.alpha);
        for (int i = 0; i < 6; i++) Engine.Step(0.1f);
        Assert.True(group.alpha <= 0f);
    }

    [Fact]
    public void EventsFeedClampsTheCounterAndNamesPickupsByTheirKeys()
    {
        var feed = Feed();
        feed.SetEvent(EventType.PICKUP_HEAL, 9);
        var text = Part<TextMeshProUGUI>(feed, "eventText");
        Assert.Equal(("event_bg_5", "HEAL_PICKUP", Blue), (Part<Image>(feed, "eventBg").sprite.name, text.text, text.color));
        feed.SetEvent(EventType.PICKUP_BARRIER, 0);
        Assert.Equal(("event_bg_1", "BARRIER_PICKUP"), (Part<Image>(feed, "eventBg").sprite.name, text.text));
    }

    [Fact]
    public void RangeKillWeaponsAreTheSniperAndTheRailGun()
    {
        Assert.Equal(new[] { F3DFXType.RailGun, F3DFXType.Sniper }, EventsFeed.RANGEKILL_WEAPONS);
    }
}

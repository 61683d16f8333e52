/*
 * Follows one chest being opened: ChestAnimator.ShowChest creates the 3D Chest and shows
 * RewardsPopupScreen. The clips' events (OnShowChest, OnShowRewards, OnFadeIn, Faded,
 * OnAnimationFinished) are raised with SendMessage instead of waiting for the clips to play. The
 * popup shows one big card per reward, each claim opening the next, and then a summary grid deals
 * small cards. The tests read every result back through transform paths, and the two speed-up
 * buttons change how fast the reveal and the dealing run.
 */
using System.Collections.Generic;
using System.Linq;
using DesertWars;
using LordaraLib.SharedLogic;
using LordaraLib.SharedLogic.Modules;
using LordaraLib.UI;
using TMPro;
using UnityDI;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// A chest opened: the chests' show, the 3D chest and its clip's events, the rewards popup and its cards, on the boot scene.
public class ChestRewardTests : SceneTest
{
    /// <summary>
    /// Paths of the big card and the summary grid inside the popup.
    /// </summary>
    const string BigCard = "window/ChestRewardItemFull", Grid = "allRewardsBlock/scrollRect/allRewardsGrid";
    Gui _gui;
    ChestAnimator _show;

    void Boot()
    {
        BootScene.Load();
        Engine.Step(0f);
        _gui = Resolve<Gui>();
        _show = Resolve<ChestAnimator>();
    }

    static T Resolve<T>() => ContainerHolder.Container.Resolve<T>();
    static T Part<T>(Component root, string path) => root.transform.Find(path).GetComponent<T>();
    static string Text(Component root, string path) => Part<TMP_Text>(root, path).text;
    /// <summary>
    /// Uses activeInHierarchy, so a part inside a hidden block reads as hidden.
    /// </summary>
    static bool Shown(Component root, string path) => root.transform.Find(path).gameObject.activeInHierarchy;
    static bool Playing(Component animated, string state) => animated.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName(state);
    static void Press(Component root, string button) => Part<Button>(root, button).onClick.Invoke();
    /// <summary>
    /// Grants a reward several times before a reveal, so that the tokens already owned are set up.
    /// </summary>
    static void Give(string reward, int times) => Resolve<MoneyModule>().GiveReward(Rewards(reward)[0], times);
    static ChestDef Golden => Resolve<Definitions>().ChestDefs.First(chest => chest.Tag == "chest_golden");
    static List<ChestsRewardDef> Rewards(params string[] ids) => ids.Select(id => Resolve<Definitions>().ChestsRewardDefDict[id]).ToList();
    /// <summary>
    /// Shows which of the five card slots are visible as a string of 1s and 0s; three rewards give
    /// "11100".
    /// </summary>
    static string Cards(Component popup) => string.Concat(Enumerable.Range(0, 5).Select(i => Shown(popup, "window/Card" + i) ? 1 : 0));
    static ChestRewardItem[] SmallCards(Component popup) => Part<Transform>(popup, Grid).GetComponentsInChildren<ChestRewardItem>();
    /// <summary>
    /// The claim button is usable exactly when its CanvasGroup blocks raycasts.
    /// </summary>
    static bool Claimable(Component popup) => Part<CanvasGroup>(popup, "claimButton").blocksRaycasts;

    // The golden chest's rewards given and the chest shown, its clip reaching the rewards, and the reveal's first frame.
    RewardsPopupScreen Reveal(params string[] rewards)
    {
        // The rewards are granted before the chest is shown, so the cards read counts that already
        // include them.
        Rewards(rewards).ForEach(reward => Resolve<MoneyModule>().GiveReward(reward));
        _show.ShowChest((ChestType)Golden.ChestRarity, Golden, Rewards(rewards));
        // Raises the clip event that shows the rewards window, without playing the clip.
        Object.FindObjectOfType<Chest>().SendMessage("OnShowRewards");
        Engine.Step(0.02f);
        return _gui.Get<RewardsPopupScreen>();
    }

    /// <summary>
    /// Opens the summary and hurries the dealing; four 0.1 s frames are enough for a few cards,
    /// while nine rewards need 12.
    /// </summary>
    static void ShowAll(Component popup, int frames = 4)
    {
        Press(popup, "showAllButton");
        Press(popup, "speedupSmallRewards");
        for (var i = 0; i < frames; i++) Engine.Step(0.1f);
    }

    [Fact]
    public void ShowChestCopiesTheChestOfItsTypeAndHidesTheMenuUnderThePopup()
    {
        Boot();
        var menu = _gui.Show<ProfileScreen>();
        // The chest takes the type passed in (Epic) even though the golden definition is given.
        _show.ShowChest(ChestType.Epic, Golden, Rewards("hard_5"));
        var popup = _gui.Get<RewardsPopupScreen>();
        // The popup is moved under the pop-up canvas, and the menu is hidden while the chest
        // shows.
        Assert.Equal((ChestType.Epic, false, true, _gui.PopUpCanvas.transform), (Object.FindObjectOfType<Chest>().chestType, menu.gameObject.activeSelf, popup.gameObject.activeSelf, popup.transform.parent));
        // The tap hint is on, and the rewards window waits for the chest's OnShowRewards event.
        Assert.Equal((true, false), (popup.tapToOpen.enabled, Shown(popup, "window")));
    }

    [Fact]
    public void RewardsShownOnTheChestsEventAndCollectedBringBackTheMenu()
    {
        Boot();
        var menu = _gui.Show<ProfileScreen>();
        var claimed = 0;
        _show.OnRewardsClaimed += () => claimed++;
        var popup = Reveal("soft_500");
        Assert.Equal(("chest_golden_name", "1/1", true), (Text(popup, "lootBoxName"), Text(popup, "counterText"), Shown(popup, "window")));

        Press(popup, "okButton");
        var chest = Object.FindObjectOfType<Chest>();
        // Pressing OK closes the popup, brings the menu back, puts the chest camera at depth 3,
        // starts the fade and raises OnRewardsClaimed once.
        Assert.Equal((false, true, 3f, true, 1), (popup.gameObject.activeSelf, menu.gameObject.activeSelf, chest.camera.depth, Playing(chest, "fade"), claimed));
    }

    [Fact]
    public void ChestTakesTheCameraOpensOnATapAfterItIsShownAndFadesAway()
    {
        Boot();
        // The top camera is switched off while the chest's camera, at depth 0.5, is in use.
        var top = Object.FindObjectOfType<CameraStack>().TopCamera;
        _show.ShowChest(ChestType.Common, Golden, Rewards("soft_100"));
        var chest = Object.FindObjectOfType<Chest>();
        var popup = _gui.Get<RewardsPopupScreen>();
        // The press and the release fall in separate frames so both are seen.
        void Tap()
        {
            Input.SetKey(KeyCode.Mouse0, true);
            Engine.Step(0.02f);
            Input.SetKey(KeyCode.Mouse0, false);
            Engine.Step(0.02f);
        }
        Assert.Equal((0.5f, false), (chest.camera.depth, top.enabled));
        Tap();
        // A tap before OnShowChest does not open the chest.
        Assert.False(Playing(chest, "open"));
        chest.SendMessage("OnShowChest");
        Tap();
        Assert.Equal((true, false), (Playing(chest, "open"), popup.tapToOpen.enabled));
        chest.SendMessage("OnShowRewards");
        Engine.Step(0.02f);
        Assert.True(Shown(popup, "window"));

        chest.Fade();
        // Fading switches the top camera back on, and the Faded event removes the chest a frame
        // later.
        Assert.Equal((true, true), (Playing(chest, "fade"), top.enabled));
        chest.SendMessage("Faded");
        Engine.Step(0.02f);
        Assert.Null(Object.FindObjectOfType<Chest>());
    }

    [Fact]
    public void RevealStartsWithACardPerRewardAndEachClaimOpensTheNext()
    {
        Boot();
        var popup = Reveal("soft_500", "jeep_5", "hard_5");
        // Three rewards give three card slots and a count of 1/3; the first big card's header is
        // the soft money's, and claiming stays blocked.
        Assert.Equal(("11100", "1/3", true, "bank_inapp", false), (Cards(popup), Text(popup, "counterText"), Playing(popup, "start"), Text(popup, BigCard + "/headerText"), Claimable(popup)));

        Press(popup, "claimButton");
        Assert.Equal(("11000", true), (Cards(popup), Playing(popup, "open_first")));
        // The first claim only opens the first reward, so its fade-in keeps 1/3; the second claim
        // moves to the Jeep at 2/3 and blocks claiming again.
        popup.SendMessage("OnFadeIn");
        Assert.Equal("1/3", Text(popup, "counterText"));
        Press(popup, "claimButton");
        popup.SendMessage("OnFadeIn");
        Assert.Equal(("10000", true, false, "2/3"), (Cards(popup), Playing(popup, "open"), Claimable(popup), Text(popup, "counterText")));
        Assert.EndsWith(">Jeep_name", Text(popup, BigCard + "/headerText"));
    }

    [Fact]
    public void SummaryDealsTheSmallCardsOneByOneAndTheSpeedUpsHurryTheReveal()
    {
        Boot();
        var popup = Reveal("buggy_10", "soft_100");
        Press(popup, "speedupMain");
        // The speed-up sets the popup's animator and the big card's animator to ten times speed.
        Assert.Equal((10f, 10f), (popup.GetComponent<Animator>().speed, Part<Animator>(popup, BigCard).speed));
        Engine.Step(0.3f);
        Engine.Step(0.02f);
        // At that speed, 0.3 s and one more frame are enough for claiming to become possible.
        Assert.True(Claimable(popup));

        Press(popup, "showAllButton");
        Press(popup, "speedupSmallRewards");
        // The summary replaces the window, hides OK and deals its first card straight away.
        Assert.Equal((false, true, true, false, "Recieved", 1), (Shown(popup, "window"), Shown(popup, "allRewardsBlock"), Shown(popup, "speedupSmallRewards"),
            Shown(popup, "okButton"), Text(popup, "lootBoxName"), SmallCards(popup).Length));
        Engine.Step(0.1f);
        Engine.Step(0.02f);
        // One card is dealt per 0.1 s step and frame; OK and a disabled scroll appear only once
        // both cards are out.
        Assert.Equal((2, false), (SmallCards(popup).Length, Shown(popup, "okButton")));
        Engine.Step(0.1f);
        Engine.Step(0.02f);
        Assert.Equal((true, false, false), (Shown(popup, "okButton"), Shown(popup, "speedupSmallRewards"), Part<ScrollRect>(popup, "allRewardsBlock/scrollRect").enabled));
    }

    [Fact]
    public void TapHintPulsesAndGoToGarageClosesThePopupOnTheRewardsCar()
    {
        Boot();
        var popup = Reveal("jeep_5");
        // Steps to absolute times 1, 2 and 3 s; the hint's alpha swings between 0.35 and 0.55.
        var pulse = new[] { 1f, 2f, 3f }.Select(time => { Engine.Step(time - Time.time); return System.Math.Round(popup.tapToOpen.color.a, 3); }).ToArray();
        Assert.Equal(new[] { 0.35, 0.55, 0.35 }, pulse);

        popup.GoToGarage(Rewards("jeep_5")[0]);
        // GoToGarage closes the popup, fades the chest and opens the car selection screen.
        Assert.Equal((false, true, true), (popup.gameObject.activeSelf, Playing(Object.FindObjectOfType<Chest>(), "fade"), _gui.TopScreen is CarSelectScreen));
    }

    [Fact]
    public void SummaryCardsShowEachRewardInItsRarityAndMarkAnAffordableUpgrade()
    {
        Boot();
        // Eight grants of jeep_5 beforehand make the Jeep upgrade affordable, so its card shows
        // the upgrade mark and the railgun card does not.
        Give("jeep_5", 8);
        var popup = Reveal("jeep_5", "railgun_5", "hard_5");
        ShowAll(popup);
        var cards = SmallCards(popup);
        Assert.Equal(("x5", true, false, true, true, Tooltip.TipType.CarToken), (Text(cards[0], "amount"), Shown(cards[0], "carTokenIcon"), Shown(cards[0], "weaponTokenIcon"),
            Part<Image>(cards[0], "glow").enabled, Shown(cards[0], "upgrade"), cards[0].TooltipType));
        // Token cards name their kind in a smaller size above the item and use the border colour
        // of rarity 2.
        Assert.Equal(("<size=20>parts</size>\nJeep", Resolve<Rarity>().GetRarity(2).Color, 0.6f), (Text(cards[0], "name"), Part<Image>(cards[0], "border").color, Part<Image>(cards[0], "blur").color.a));
        Assert.Equal((true, false, false, Tooltip.TipType.WeaponToken), (Shown(cards[1], "weaponTokenIcon"), Shown(cards[1], "carTokenIcon"), Shown(cards[1], "upgrade"), cards[1].TooltipType));
        // The hard money card shows its amount with a sprite tag and has no glow.
        Assert.Equal(("<sprite name=money_hard> 5", true, false, "<size=20>resource</size>\nbank_real"), (Text(cards[2], "amount"), Shown(cards[2], "hardIcon"),
            Part<Image>(cards[2], "glow").enabled, Text(cards[2], "name")));
    }

    // Needs lane a2's UpgradeScreen prefab.
    [Fact]
    public void TokenCardOpensTheUpgradeScreenAndAMoneyCardNothing()
    {
        Boot();
        var popup = Reveal("soft_100", "railgun_5");
        ShowAll(popup);
        SmallCards(popup)[0].ShowUpgradeScreen();
        // A soft money card opens nothing, while a token card brings the UpgradeScreen to the top.
        Assert.Null(_gui.Get<UpgradeScreen>());
        SmallCards(popup)[1].ShowUpgradeScreen();
        Assert.True(_gui.TopScreen is UpgradeScreen);
    }

    [Fact]
    public void BigCardHeadsTheRewardAndCountsFromTheAmountBeforeIt()
    {
        Boot();
        Give("jeep_5", 8);
        var popup = Reveal("jeep_5", "hard_5");
        var card = Part<ChestRewardItemFull>(popup, BigCard);
        Engine.Step(0.02f);
        // After the eight earlier grants the Jeep card starts at 40/40, with a green fill and the
        // unlock icon.
        Assert.Equal(("<color=#" + Resolve<Rarity>().GetRarity(2).GetHexColor() + ">Jeep_name", "parts", "40/40", Color.green), (Text(card, "headerText"), Text(card, "cardTypeText"),
            Text(card, "sliderText"), Part<Image>(card, "slider/Fill").color));
        Assert.Equal((true, false, true, false), (Part<Image>(card, "unlockIcon").enabled, Part<Image>(card, "upgradeIcon").enabled, Shown(card, "slider"), Shown(card, "moneyAmount")));

        // Two fade-ins move on to the hard money card, whose money amount replaces the slider.
        popup.SendMessage("OnFadeIn");
        popup.SendMessage("OnFadeIn");
        Engine.Step(0.02f);
        Assert.Equal(("bank_real", "resource", "<size=40><sprite name=money_hard></size> 20", false, true), (Text(card, "headerText"), Text(card, "cardTypeText"),
            Text(card, "moneyAmount"), Shown(card, "slider"), Shown(card, "moneyAmount")));
    }

    [Fact]
    public void BigCardCountsUpWithItsClipAndItsEndLetsThePlayerClaimOn()
    {
        Boot();
        Give("buggy_10", 1);
        var popup = Reveal("buggy_10");
        var card = Part<ChestRewardItemFull>(popup, BigCard);
        var counts = new[] { 0.4f, 1f }.Select(clip =>
        {
            // Writes the card's progressBarValue field, standing in for the clip driving it.
            Set(card, "progressBarValue", clip);
            Engine.Step(0.02f);
            return (Text(card, "sliderText"), Part<Slider>(card, "slider").value, Shown(card, "upgrade"));
        }).ToArray();
        // The counts go up from 15 by the reward's 10 as the clip runs: at 0.4 that is 19, shown
        // as 19/20 with a slider value of 0.95; at 1 it is 25, the slider stops at 1 and the
        // upgrade mark shows.
        Assert.Equal(new[] { ("19/20", 0.95f, false), ("25/20", 1f, true) }, counts);

        Press(popup, "claimButton");
        card.SendMessage("OnAnimationFinished");
        // The card's finish event is what unblocks claiming after a claim.
        Assert.True(Claimable(popup));
    }

    // Rules the reveal rests on.

    [Fact]
    public void NextChestReusesTheSummaryCardsAndShowsOnlyItsOwnRewards()
    {
        Boot();
        var popup = Reveal("soft_100", "hard_5");
        ShowAll(popup);
        Press(popup, "okButton");
        Reveal("jeep_5");
        // The second chest shows one card slot and the window again, not the summary left from
        // before.
        Assert.Equal(("10000", false, true), (Cards(popup), Shown(popup, "allRewardsBlock"), Shown(popup, "window")));
        ShowAll(popup);
        // The grid holds the two cards from the first chest, and only the one for this chest is
        // active.
        Assert.Equal(("x5", 2), (Text(SmallCards(popup).Single(), "amount"), Part<Transform>(popup, Grid).GetComponentsInChildren<ChestRewardItem>(true).Length));

        // Nine rewards outgrow the two rows of four cells.
        Press(popup, "okButton");
        Reveal(Enumerable.Repeat("soft_100", 9).ToArray());
        ShowAll(popup, 12);
        // Nine rewards fill more than two rows of four cells, and all nine are still dealt.
        Assert.Equal(9, SmallCards(popup).Length);
    }

    [Fact]
    public void ClaimKeepsTheButtonBlockedPastTheSpeedUpsTimerAndLateFadesAfterTheSummaryAreIgnored()
    {
        Boot();
        var popup = Reveal("soft_100");
        Press(popup, "speedupMain");
        Press(popup, "claimButton");
        Engine.Step(0.3f);
        Engine.Step(0.02f);
        // Claiming after the speed-up keeps the button blocked even after the speed-up's 0.3 s has
        // run.
        Assert.False(Claimable(popup));
        popup.SendMessage("OnFadeIn");
        Press(popup, "claimButton");
        popup.SendMessage("OnFadeIn");
        Press(popup, "speedupMain");
        // With a single reward, the fade-in that comes after the summary is ignored, and the
        // speed-up then leaves the animator at normal speed.
        Assert.Equal(("1/1", false, 1f), (Text(popup, "counterText"), Shown(popup, "window"), popup.GetComponent<Animator>().speed));
    }
}

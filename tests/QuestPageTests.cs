/*
 * Loads the boot scene, which for a new player leaves the quest screen open over the menu. Each
 * test checks the screen's pages by reading the text, active state and particle state of named
 * child parts. Player actions go through SharedLogicCommand calls or by invoking a part's Button
 * onClick. Time passes through Engine.Step with the one-minute fixed step Boot sets. Pages redraw
 * from module events or when they are shown again, so several tests step a frame or switch pages
 * before reading. ShowOffer refreshes the offers before opening the package popup on one of them.
 */
using System;
using System.Linq;
using DesertWars;
using LordaraLib.SharedLogic.Modules;
using LordaraLib.UI;
using TMPro;
using UnityDI;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.UI;
using Xunit;
using Command = LordaraLib.SharedLogicClient.SharedLogicCommand;

// The quest screen's daily bonus and combat missions pages, the quest notices and the offer popup, on the boot scene.
public class QuestPageTests : SceneTest
{
    /// <summary>
    /// Both are set by Boot; _screen is the quest screen the boot left open.
    /// </summary>
    Gui _gui;
    QuestScreen _screen;

    // A new player's boot opens the menu with the quest screen over it, on the day's page.
    void Boot()
    {
        BootScene.Load();
        Engine.Step(0f);
        _gui = Resolve<Gui>();
        _screen = _gui.Get<QuestScreen>();
        // Sixty-second fixed time step for the hour- and day-long steps the tests take.
        Time.fixedDeltaTime = 60f;
    }

    static T Resolve<T>() => ContainerHolder.Container.Resolve<T>();
    /// <summary>
    /// Parts are looked up by name or path under root; Transform.Find returns null for a wrong
    /// name, so a typo fails with a null reference rather than an assertion.
    /// </summary>
    static GameObject Part(Component root, string part) => root.transform.Find(part).gameObject;
    static string Text(Component root, string part) => Part(root, part).GetComponent<TMP_Text>().text;
    static bool Shown(Component root, string part) => Part(root, part).activeSelf;
    static void Click(Component root, string part) => Part(root, part).GetComponent<Button>().onClick.Invoke();
    /// <summary>
    /// Reads whether the first active particle system under the day card is playing, not whether
    /// its object is active.
    /// </summary>
    static bool Sparkles(DailyRewardsItem day) => day.GetComponentInChildren<ParticleSystem>().isPlaying;
    /// <summary>
    /// Searched again on each use, so the arrays follow rebuilt rows and day cards; the default
    /// search skips components under inactive objects.
    /// </summary>
    DailyRewardsItem[] Days => _screen.GetComponentsInChildren<DailyRewardsItem>();
    QuestPageItem[] Rows => _screen.GetComponentsInChildren<QuestPageItem>();

    [Fact]
    public void CombatMissionsListTheRegularQuestsAndAreRebuiltWhenTheListChanges()
    {
        Boot();
        var page = _screen.GetComponentInChildren<QuestPage>();
        // A new player's three regular quests, in row order.
        Assert.Equal(new[] { "q_kills", "q_victory", "q_chest" }, Rows.Select(row => row.QuestDef.Id));
        // The reroll counter text is enabled while a reroll is left, and the no-quests notice is
        // hidden.
        Assert.Equal((true, false), (Part(page, "counters").GetComponent<TMP_Text>().enabled, Shown(page, "noQuestsAvailable")));

        // The day's reroll puts the one spare regular quest in the first row and uses up the rerolls.
        Command.DesertWarsQuestsModule.RerollQuest("q_kills");
        Assert.Equal(("q_cubes", false), (Rows[0].QuestDef.Id, Part(page, "counters").GetComponent<TMP_Text>().enabled));
    }

    [Fact]
    public void FailedRerollTellsTheWaitErrorsAreLoggedAndCompletedQuestsAreUnclaimed()
    {
        Boot();
        var page = _screen.GetComponentInChildren<QuestPage>();
        // The first reroll uses the day's only reroll; an hour later the second fails, and the box
        // shows the wait of 24 hours less the hour gone, 23:00.
        Command.DesertWarsQuestsModule.RerollQuest("q_kills");
        Engine.Step(3600f);
        Command.DesertWarsQuestsModule.RerollQuest("q_victory");
        Assert.Equal("Next reroll in 23:00", Text(_gui.Get<GenericMessageBoxScreen>(), "description"));
        // Incrementing an unknown quest id logs an error rather than throwing.
        Assert.Contains("Error: No quest q_none", Log(() => Command.DesertWarsQuestsModule.DebugIncrementQuestById("q_none", 1)));

        Assert.False(page.AnyUnclaimedQuests());
        // Three victories complete q_victory, which counts as unclaimed until its reward is taken.
        Command.DesertWarsQuestsModule.DebugIncrementQuestById("q_victory", 3);
        Assert.True(page.AnyUnclaimedQuests());
    }

    [Fact]
    public void QuestRowShowsItsProgressAndReward()
    {
        Boot();
        // Two of three victories leaves q_victory in progress.
        Command.DesertWarsQuestsModule.DebugIncrementQuestById("q_victory", 2);
        // A completed quest rebuilds the list.
        Command.DesertWarsQuestsModule.DebugIncrementQuestById("q_kills", 10);
        var (kills, victory) = (Rows[0], Rows[1]);
        // The completed kills row shows 10/10 with a full bar and green progress text, offers the
        // doubled claim and hides play.
        Assert.Equal(("q_kills_description", "10/10", 1f, true, false, Color.green), (Text(kills, "name"), Text(kills, "progress"), Part(kills, "slider").GetComponent<Image>().fillAmount,
            Shown(kills, "getRevenueX2Button"), Shown(kills, "playButton"), Part(kills, "progress").GetComponent<TMP_Text>().color));
        // Kills pays 100 soft money; victory, below, pays 5 hard money.
        Assert.Equal(("bank_inapp", "money_soft", "+100"), (Text(kills, "rewardTitle"), Part(kills, "rewardIcon").GetComponent<Image>().sprite.name, Text(kills, "rewardAmount")));
        // The unfinished victory row fills 2/3 and shows play but no claim button, with its name
        // in yellow.
        Assert.Equal(("2/3", 2f / 3, false, true, Color.yellow), (Text(victory, "progress"), Part(victory, "slider").GetComponent<Image>().fillAmount,
            Shown(victory, "getRevenueButton"), Shown(victory, "playButton"), Part(victory, "name").GetComponent<TMP_Text>().color));
        Assert.Equal(("bank_real", "money_hard", "+5"), (Text(victory, "rewardTitle"), Part(victory, "rewardIcon").GetComponent<Image>().sprite.name, Text(victory, "rewardAmount")));
    }

    [Fact]
    public void QuestRowOfAQuestInCooldownIsLockedWithItsTimeLeft()
    {
        Boot();
        Command.DesertWarsQuestsModule.DebugIncrementQuestById("q_kills", 10);
        // The claimed quest makes way for the spare one, open in half an hour.
        Command.DesertWarsQuestsModule.ClaimQuestReward("q_kills");
        // Ten minutes in, twenty of the thirty minutes remain: row 0 is q_cubes, locked, showing
        // 0:20:00.
        Engine.Step(600f);
        var row = Rows[0];
        Assert.Equal(("q_cubes", TimeSpan.FromMinutes(20), true), (row.QuestDef.Id, row.GetCooldown(), Shown(row, "cooldownLocker")));
        Assert.Equal("New mission in\n<size=50>0:20:00</size>", Text(row, "cooldownText"));
        // Twenty minutes more end the cooldown, and the same row object hides its locker without
        // being rebuilt.
        Engine.Step(1200f);
        Assert.False(Shown(row, "cooldownLocker"));
    }

    [Fact]
    public void QuestRowClaimsItsRewardDoublesItThroughAnAdAndGoesToTheQuest()
    {
        Boot();
        var money = Resolve<MoneyModule>();
        Command.DesertWarsQuestsModule.DebugIncrementQuestById("q_kills", 10);
        // Claiming opens the reward popup, and closing it pays: soft money goes from 1000 to 1100.
        Click(Rows[0], "getRevenueButton");
        Click(_gui.Get<QuestRewardPopupScreen>(), "closeButton");
        Assert.Equal(1100, money.Ingame);

        Command.DesertWarsQuestsModule.DebugIncrementQuestById("q_victory", 3);
        // With the rewarded placement ready, the x2 button runs an ad; its finished end pays the
        // doubled reward, bringing hard money to 30, and reopens the popup.
        Advertisement.ReadyPlacements.Add("rewardedVideo");
        Click(Rows[1], "getRevenueX2Button");
        Advertisement.End(ShowResult.Finished);
        Assert.Equal((30, true), (money.Real, _gui.Get<QuestRewardPopupScreen>().gameObject.activeSelf));
        // The watched-video statistic names the screen, the reason and the quest.
        Assert.Contains("VideoWatched: QuestScreen, DoubleReward, q_victory", GameStatistics.Events);

        // Before the tutorial's shotgun battle, a mission's play starts a team battle; after it, it goes where the quest is done: the chest quest lights up the menu.
        // A copy of the row, awake before its Init, plays as well.
        var chestQuest = UnityEngine.Object.Instantiate(Rows[2], Rows[2].transform.parent);
        // The copy is parented beside the original and given the chest quest's state.
        chestQuest.Init(Rows[2].QuestState);
        Click(chestQuest, "playButton");
        Assert.Equal((true, GameMode.TeamDeathmatch), (_gui.IsLoading, GameModePicker.GameMode));
        TutorialState().WentToBattleWithShotgun = true;
        Click(chestQuest, "playButton");
        Assert.True(Shown(_gui.Get<MainMenuScreen>(), "highlight"));
    }

    [Fact]
    public void QuestProgressQueuesAQuestNoticeOnceTheCareerGoalsWereSeen()
    {
        Boot();
        Command.DesertWarsQuestsModule.DebugIncrementQuestById("q_kills", 1);
        Engine.Step(0f);
        Assert.Null(_gui.Get<QuestPopup>());

        TutorialState().LookedAtCareerGoals = true;
        Command.DesertWarsQuestsModule.DebugIncrementQuestById("q_kills", 1);
        Engine.Step(0f);
        // The notice shows the count after the second kill: 2 of 10.
        Assert.Equal("2/10", Text(_gui.Get<QuestPopup>(), "count"));
    }

    [Fact]
    public void DayCardsShowTheirRewardsAndTheDayToClaim()
    {
        Boot();
        var days = Days;
        // Day 1 is claimable: it shows a Claim status and its button, and its particles play.
        Assert.Equal(("Day 1", "bank_inapp", "+100", "Claim", true, true), (Text(days[0], "dayName"), Text(days[0], "rewardName"), Text(days[0], "rewardAmount"),
            Text(days[0], "dayStatus"), Shown(days[0], "claimButton"), Sparkles(days[0])));
        // Day 2 still waits: its rewards show, but it has no button, no sparkle and an empty
        // status.
        Assert.Equal((false, true, false, ""), (Shown(days[1], "claimButton"), Shown(days[1], "rewardsContainer"), Sparkles(days[1]), Text(days[1], "dayStatus")));
        // The third day's car cards are this week's special reward.
        Assert.Equal(("Jeep", "x5", "Jeep", 1f, new Vector2(100, 100)), (Text(days[2], "rewardName"), Text(days[2], "rewardAmount"), Text(days[2], "specialRewardName"),
            Part(days[2], "specialRewardContainer").GetComponent<CanvasGroup>().alpha, ((RectTransform)Part(days[2], "tokenImage").transform).sizeDelta));
        // The fifth day is one free chest, drawn with the chest_02 sprite.
        Assert.Equal(("chest_free_name", "x1", "chest_02"), (Text(days[4], "rewardName"), Text(days[4], "rewardAmount"), Part(days[4], "tokenImage").GetComponent<Image>().sprite.name));
        // The next week's sixth day is a mega chest.
        days[5].UpdateItem(5, Resolve<LordaraLib.SharedLogic.Definitions>().DailyRewardsDefs.Last(def => def.ChestTag != ""));
        Assert.Equal("chest_04", Part(days[5], "tokenImage").GetComponent<Image>().sprite.name);
    }

    [Fact]
    public void DayInCooldownCountsDownToItsReward()
    {
        Boot();
        // The frame step after the claim redraws the cards: day 1's status clears, and day 2
        // counts down using the module's own formatted cooldown, so the check does not depend on
        // the exact time.
        Command.DesertWarsDailyRewardModule.ClaimRewards();
        Engine.Step(0f);
        var left = Resolve<DesertWarsDailyRewardModule>().cooldown.FormatTime(Resolve<LocalizationData>());
        Assert.Equal(("", "Next in " + left, false), (Text(Days[0], "dayStatus"), Text(Days[1], "dayStatus"), Shown(Days[1], "claimButton")));
    }

    [Fact]
    public void ClaimingTheDayShowsItsRewardAndMarksTheDayClaimed()
    {
        Boot();
        var day = Days[0];
        Click(day, "claimButton");
        // The popup shows the amount followed by a soft-money sprite tag.
        Assert.Equal("<voffset=-0.08em>100</voffset> <size=50><sprite name=money_soft></size>", Text(_gui.Get<QuestRewardPopupScreen>(), "amount"));
        // Soft money goes from 1000 to 1100, and the day is marked claimed, hiding its rewards,
        // button and sparkle.
        Assert.Equal((1100, true, false, false, false), (Resolve<MoneyModule>().Ingame, Shown(day, "claimed"), Shown(day, "rewardsContainer"), Shown(day, "claimButton"), Sparkles(day)));
        // The statistic carries the days since first login, day index 0, the reward id and the
        // session count.
        Assert.Contains($"DailyrewardClaimed: {Resolve<AchievementModule>().DaysFromFirstLogin}, 0, soft_100, {Resolve<GameStatisticsModule>().GetTotalSessions()}", GameStatistics.Events);
    }

    [Fact]
    public void DaysAreRedrawnWhenTheirPageIsShown()
    {
        Boot();
        Command.DesertWarsDailyRewardModule.ClaimRewards();
        // A day passes while the missions page is shown; the day cards keep their old state until
        // ShowDailyRewards redraws them, and then day 2 becomes claimable.
        _screen.ShowCombatMissions();
        Engine.Step(86400f);
        Assert.False(Shown(Days[1], "claimButton"));
        _screen.ShowDailyRewards();
        Assert.Equal((true, true), (Shown(Days[1], "claimButton"), Sparkles(Days[1])));
    }

    [Fact]
    public void AChestDayShowsItsChestAndTheWeekChangePlaysAfterTheLastDaysRewardPopup()
    {
        Boot();
        var page = _screen.GetComponentInChildren<DailyRewardsPage>();
        var animator = page.GetComponentInChildren<Animator>();
        // Four claims a day apart bring up the fifth day, the chest day.
        for (var day = 0; day < 4; day++)
        {
            Command.DesertWarsDailyRewardModule.ClaimRewards();
            Engine.Step(86400f);
        }
        // The missions page is shown first, so that collecting the chest can be seen to bring the
        // days back.
        _screen.ShowCombatMissions();
        Click(Days[4], "claimButton");
        Assert.Equal((ChestType)2, UnityEngine.Object.FindObjectOfType<Chest>().chestType);
        // Once the chest's rewards are collected, the quest screen is back on the days.
        Resolve<ChestAnimator>().OnRewardsCollected();
        // The first tab's canvas group at full alpha marks the days page as visible again.
        Assert.Equal(1f, _screen.tabs[0].GetComponentInChildren<CanvasGroup>().alpha);

        // The shipped week ends on a reward day: the week change plays once its popup is closed.
        Engine.Step(86400f);
        Click(Days[5], "claimButton");
        Resolve<ChestAnimator>().OnRewardsCollected();
        Engine.Step(86400f);
        Click(Days[6], "claimButton");
        // The week-change flag stays off through a frame after the last claim, and is set one
        // frame after the reward popup is closed.
        Engine.Step(0f);
        Assert.False(animator.GetBool("IsWeekChange"));
        Click(_gui.Get<QuestRewardPopupScreen>(), "closeButton");
        Engine.Step(0f);
        Assert.True(animator.GetBool("IsWeekChange"));
        // Ending the week animation clears the flag and leaves the animator in Idle.
        page.UpdateWeekAnimationEnded();
        Assert.Equal((false, true), (animator.GetBool("IsWeekChange"), animator.GetCurrentAnimatorStateInfo(0).IsName("Idle")));
    }

    PackageOfferPopup ShowOffer(string offerId)
    {
        Command.DesertWarsOffersModule.UpdateOffers();
        var popup = _gui.Show<PackageOfferPopup>(GuiScreenType.Popup);
        popup.SetOffer(Resolve<OffersModule>().GetCurrentOffer(offerId));
        Engine.Step(0f);
        return popup;
    }

    [Fact]
    public void OfferPopupShowsThePackWithItsTimerAndFitsItsRewards()
    {
        Boot();
        var popup = ShowOffer("offer_starter");
        var background = (RectTransform)Part(popup, "background").transform;
        Assert.Equal(("offer_starter_name", "-<size=28>50%</size>", "<color=#74E3E8FF>4.99</color> USD", "48:00:00"),
            (Text(popup, "name"), Text(popup, "discount"), Text(popup, "price"), Text(popup, "timer")));
        // Two reward cards, x5 tokens and 5 hard money; the background has the size the grid's
        // starting width gives.
        Assert.Equal(new[] { "x5", "<sprite name=money_hard> 5" }, popup.GetComponentsInChildren<ChestRewardItem>().Select(card => Text(card, "amount")));
        Assert.Equal(new Vector2(900, -380), background.sizeDelta);

        ((RectTransform)Part(popup, "grid").transform).sizeDelta = new Vector2(800, 0);
        Engine.Step(172800f);
        Assert.Equal((false, new Vector2(950, -445)), (Shown(popup, "timer"), background.sizeDelta));

        // A smaller pack hides the card it does not need.
        Resolve<LordaraLib.SharedLogic.Definitions>().OfferDefDict["offer_one"] = new OfferDef { Id = "offer_one", BankId = "offer_starter", RewardIds = { "soft_100" } };
        popup.SetOffer(new OfferState { OfferId = "offer_one" });
        Assert.Single(popup.GetComponentsInChildren<ChestRewardItem>());
    }

    [Fact]
    public void OfferPopupBuysThePackAndClosesAfterAPurchaseOrOnItsButton()
    {
        Boot();
        var popup = ShowOffer("offer_starter");
        // The buy button's store call fails and is logged; the close button then hides the popup.
        Assert.Contains("Purchaser: the purchase of offer_starter failed", Log(() => Click(popup, "buyButton")));
        Click(popup, "closeButton");
        Assert.False(popup.gameObject.activeSelf);

        ShowOffer("offer_starter");
        // Any completed shop purchase, raised here through the module's event, closes the popup;
        // the object from the first show is checked, so Show reuses it.
        Resolve<PremiumShopModule>().OnPurchase.Invoke();
        Assert.False(popup.gameObject.activeSelf);
    }
}

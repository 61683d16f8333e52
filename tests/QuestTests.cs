/*
 * Boots the scene, then registers a LocalizationData of its own with a few keys, so UI drawn
 * afterwards reads those texts. That includes one with a Russian text for the locale switch. The
 * ad manager is driven by marking placements ready and ending ads with a result. Reward popups,
 * achievement rows and the quest, career and achievement modules are checked through commands,
 * button clicks and module events. The sums asserted follow a start of 1000 soft money.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DesertWars;
using LordaraLib.SharedLogic;
using LordaraLib.SharedLogic.Defs;
using LordaraLib.SharedLogic.Modules;
using LordaraLib.SharedLogicClient;
using LordaraLib.UI;
using TMPro;
using UnityDI;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using Command = LordaraLib.SharedLogicClient.SharedLogicCommand;

// Ads, the quest reward popup, achievements and the quest, career and achievement rules, on the boot scene's services.
public class QuestTests : SceneTest
{
    Gui _gui;
    LocalizationData _localization;

    void Boot()
    {
        BootScene.Load();
        Engine.Step(0f);
        _gui = Resolve<Gui>();
        // Registered after the scene has started, so only components that draw later, such as the
        // remade quest screen or a popup shown now, read these keys.
        _localization = new LocalizationData(new LocalizationDefContainer
        {
            LocalizationDef =
            {
                new LocalizationDef { Key = "QuestCollect", en_US = "Collect" },
                new LocalizationDef { Key = "WatchAds", en_US = "Watch" },
                new LocalizationDef { Key = "Buggy", en_US = "Buggy" },
                new LocalizationDef { Key = "bank_inapp", en_US = "Coins" },
                new LocalizationDef { Key = "ach_kills_description", en_US = "Kill {0}" },
                new LocalizationDef { Key = "Achievements_count", en_US = "Achievements {0}", ru_RU = "Достижения {0}" }
            }
        });
        ContainerHolder.Container.RegisterInstance(_localization);
    }

    static T Resolve<T>() => ContainerHolder.Container.Resolve<T>();
    /// <summary>
    /// Resolved on each use, and valid only after Boot.
    /// </summary>
    static DesertWarsQuestsModule Quests => Resolve<DesertWarsQuestsModule>();
    static string Text(Component root, string part) => root.transform.Find(part).GetComponent<TMP_Text>().text;
    static bool Shown(Component root, string part) => root.transform.Find(part).gameObject.activeSelf;
    static void Click(Component root, string part) => root.transform.Find(part).GetComponent<Button>().onClick.Invoke();

    [Fact]
    public void AdsManagerInitialisesAndShowsTheForcedAdOnANewDayThenEveryNMatches()
    {
        Boot();
        var ads = Resolve<AdsManager>();
        // Not ready before any placement is marked ready, and ready once the rewarded and plain
        // video placements are.
        Assert.False(ads.IsReady());
        Advertisement.ReadyPlacements.Add("rewardedVideo");
        Advertisement.ReadyPlacements.Add("video");
        Assert.True(ads.IsReady());

        var eventSystem = EventSystem.current;
        // The first call on a new day shows the forced ad at once, turns off the event system
        // while it plays, and stores the day of year under last_forced_ad_day.
        ads.ShowForcedAdOrIncrementCounter();
        Assert.True(Advertisement.isShowing);
        Assert.False(eventSystem.enabled);
        Assert.Equal(DateTimeOffset.Now.DayOfYear, PlayerPrefs.GetInt("last_forced_ad_day"));
        Advertisement.End(ShowResult.Finished);
        // Ending the ad turns input back on.
        Assert.True(eventSystem.enabled);

        // ForcedMatchEveryNMatches is 3: two matches are counted, the third shows the ad.
        var counters = new List<(int, bool)>();
        // The counter lives in PlayerPrefs: it reads 1, then 2, then goes back to 0 as the third
        // call shows the ad.
        for (int match = 0; match < 3; match++)
        {
            ads.ShowForcedAdOrIncrementCounter();
            counters.Add((PlayerPrefs.GetInt("ads_matches_counter"), Advertisement.isShowing));
        }
        Assert.Equal(new[] { (1, false), (2, false), (0, true) }, counters);
    }

    [Fact]
    public void RewardedAdRunsTheCallbackOnlyWhenFinishedElseShowsAMessageBox()
    {
        Boot();
        var ads = Resolve<AdsManager>();
        int rewarded = 0;
        // With no ready placement the callback is not run, and a message box with the assert icon
        // reports that no ads are available.
        ads.ShowAd(() => rewarded++);
        var box = _gui.Get<GenericMessageBoxScreen>();
        Assert.True(box.gameObject.activeSelf);
        Assert.Equal(("message_box_assert", "no_ads_available"), (box.transform.Find("icon").GetComponent<Image>().sprite.name, Text(box, "description")));

        // An empty zone is the default placement.
        Advertisement.ReadyPlacements.Add(null);
        ads.ShowAd(() => rewarded++, "");
        // A skipped ad runs no callback and only the finished one does, so rewarded ends at 1 and
        // input is re-enabled.
        Advertisement.End(ShowResult.Skipped);
        ads.ShowAd(() => rewarded++, "");
        Advertisement.End(ShowResult.Finished);
        Assert.Equal(1, rewarded);
        Assert.True(EventSystem.current.enabled);
    }

    [Fact]
    public void RewardPopupShowsASingleRewardAndAList()
    {
        Boot();
        var popup = _gui.Show<QuestRewardPopupScreen>();
        // A single amount of real currency draws the hard-money sprite and shows only the money
        // part, with no double button.
        popup.SetRewards("real", 50);
        Assert.Equal("<voffset=-0.08em>50</voffset> <size=50><sprite name=money_hard></size>", Text(popup, "amount"));
        Assert.Equal(("Collect", true, false, false), (Text(popup, "singleText"), Shown(popup, "MoneyReward"), Shown(popup, "CardReward"), Shown(popup, "doubleButton")));

        var defs = Resolve<Definitions>();
        // A list with soft money and car cards shows both parts: the amount line, and the card's
        // count, title and icon.
        popup.SetRewards(new List<ChestsRewardDef> { defs.ChestsRewardDefDict["soft_100"], defs.ChestsRewardDefDict["buggy_10"] });
        Assert.Equal((true, true), (Shown(popup, "MoneyReward"), Shown(popup, "CardReward")));
        Assert.Equal(("<voffset=-0.08em>100</voffset> <size=50><sprite name=money_soft></size>", "x10", "Buggy"), (Text(popup, "amount"), Text(popup, "itemCount"), Text(popup, "itemTitle")));
        // The card background takes the rarity-0 color with its alpha.
        Assert.Equal(("car_buggy", Resolve<Rarity>().GetRarity(0).ColorWithAlpha), (popup.transform.Find("itemIcon").GetComponent<Image>().sprite.name, popup.transform.Find("itemRarityBg").GetComponent<Image>().color));
    }

    [Fact]
    public void ClosingTheQuestRewardClaimsItOnceAndRunsTheCallbackOnce()
    {
        Boot();
        var money = Resolve<MoneyModule>();
        // Ten kills complete q_kills, whose double offer reads 200, twice its reward of 100.
        Command.DesertWarsQuestsModule.IncrementQuestByType("BattleKills", 10);
        var popup = _gui.Show<QuestRewardPopupScreen>(GuiScreenType.DialogCenter);
        popup.SetBattleQuestRewards("q_kills");
        Assert.Equal("<size=25> Watch:</size>\n<sprite name=money_soft> 200", Text(popup, "doubleText"));
        Assert.True(Shown(popup, "doubleButton"));

        // Two close clicks claim once: soft money goes from 1000 to 1100, and the quest's state is
        // gone.
        Click(popup, "closeButton");
        Click(popup, "closeButton");
        Assert.Equal(1100, money.Ingame);
        Assert.Null(Quests.GetQuestStateCopy("q_kills"));
        Assert.False(popup.gameObject.activeSelf);

        int completed = 0;
        // Shown again, the same popup instance runs its callback once across a tap anywhere and
        // the button, and this plain reward adds no money.
        _gui.Show<QuestRewardPopupScreen>().SetRewards(Resolve<Definitions>().ChestsRewardDefDict["soft_100"], 100, () => completed++);
        Click(popup, "closeOnTapAnywhere");
        Click(popup, "button");
        Assert.Equal((1, 1100), (completed, money.Ingame));
    }

    [Fact]
    public void DoubleButtonClaimsTheQuestRewardDoubledAfterAWatchedAd()
    {
        Boot();
        var money = Resolve<MoneyModule>();
        // The profile screen is shown first, and the watched-video statistic later names it as the
        // source.
        _gui.Show<ProfileScreen>();
        Advertisement.ReadyPlacements.Add("rewardedVideo");
        Command.DesertWarsQuestsModule.IncrementQuestByType("BattleKills", 10);
        var popup = _gui.Show<QuestRewardPopupScreen>(GuiScreenType.DialogCenter);
        popup.SetBattleQuestRewards("q_kills");

        // The popup hides while the ad plays and returns after the finished end with 200 paid
        // (1000 to 1200) and the double button gone.
        Click(popup, "doubleButton");
        Assert.False(popup.gameObject.activeSelf);
        Advertisement.End(ShowResult.Finished);
        Assert.Equal(1200, money.Ingame);
        Assert.True(popup.gameObject.activeSelf);
        Assert.Equal(("<voffset=-0.08em>200</voffset> <size=50><sprite name=money_soft></size>", false), (Text(popup, "amount"), Shown(popup, "doubleButton")));
        Assert.Contains("VideoWatched: ProfileScreen, DoubleReward, q_kills", GameStatistics.Events);

        // Closing the doubled popup claims nothing more.
        Click(popup, "closeButton");
        Assert.Equal(1200, money.Ingame);
    }

    // The boot's quest screen made anew (so that it reads the test's texts) on its achievements tab, two frames on: the page's rows start.
    AchievementsPage Achievements()
    {
        _gui.Close<QuestScreen>();
        Engine.Step(0f);
        _gui.Show<QuestScreen>().ShowAchievements();
        Engine.Step(0f);
        Engine.Step(0f);
        return _gui.Get<QuestScreen>().GetComponentInChildren<AchievementsPage>();
    }

    /// <summary>
    /// Rows are read by their child index under groupParent, which follows the page's sort order.
    /// </summary>
    static AchievementPageItem At(AchievementsPage page, int index) => page.transform.Find("groupParent").GetChild(index).GetComponent<AchievementPageItem>();

    [Fact]
    public void AchievementItemShowsItsLevelAndLiveProgress()
    {
        Boot();
        var page = Achievements();
        var item = At(page, 1);
        // Row 1 is the kills achievement at level 1: 10 kills for 100 soft money, drawn with the
        // test's texts.
        Assert.Equal(("10", "1", "Kill 10", "Coins", "+100"), (Text(item, "overallPointsValue"), Text(item, "levelText"), Text(item, "description"), Text(item, "rewardTitle"), Text(item, "rewardAmount")));
        Assert.Equal(new Color(0.8f, 0.5f, 0.2f), item.transform.Find("mainIcon").GetComponent<Image>().color);
        Assert.Equal(("<color=#FFFFFF>0</color>/10", true, false), (Text(item, "progress"), Shown(item, "inProgressContainer"), Shown(item, "getRevenueButton")));

        // 4 of 10 fills 0.4; 8 more make 12, shown capped as a green 10/10, with the claim button
        // in place of the progress text.
        Command.DesertWarsQuestsModule.IncrementQuestByType("BattleKills", 4);
        Assert.Equal(("<color=#FFFFFF>4</color>/10", 0.4f), (Text(item, "progress"), item.transform.Find("slider").GetComponent<Image>().fillAmount));
        Command.DesertWarsQuestsModule.IncrementQuestByType("BattleKills", 8);
        Assert.Equal(("<color=#00FF00>10</color>/10", true, false), (Text(item, "progress"), Shown(item, "getRevenueButton"), Shown(item, "progress")));
        Assert.True(item.RewardAvailable);

        // A one-off achievement shows done or not done.
        item = At(page, 0);
        // A one-off achievement reads 0 of 1 with an empty bar.
        Assert.Equal(("<color=#FFFFFF>0</color>/1", 0f), (Text(item, "progress"), item.transform.Find("slider").GetComponent<Image>().fillAmount));
    }

    [Fact]
    public void ClaimingAnAchievementShowsItsRewards()
    {
        Boot();
        var item = At(Achievements(), 1);
        Command.DesertWarsQuestsModule.IncrementQuestByType("BattleKills", 10);

        // Claiming pays 100 soft money (1000 to 1100), shows it in the popup and counts one
        // unlocked achievement.
        Click(item, "getRevenueButton");
        var popup = _gui.Get<QuestRewardPopupScreen>();
        Assert.True(popup.gameObject.activeSelf);
        Assert.Equal("<voffset=-0.08em>100</voffset> <size=50><sprite name=money_soft></size>", Text(popup, "amount"));
        Assert.Equal(1100, Resolve<MoneyModule>().Ingame);
        Assert.Equal(1, Resolve<AchievementModule>().AchievementsUnlocked);
    }

    [Fact]
    public void AchievementsPageListsSortsAndRefreshesItsItems()
    {
        Boot();
        var page = Achievements();
        // Two rows, with a title counting claimed levels: 0 of 4.
        Assert.Equal((2, "Achievements (0/4)"), (page.transform.Find("groupParent").childCount, Text(page, "title")));
        Assert.Equal(("FinishTutorialMission", "BattleKills"), (At(page, 0).Definition.Type, At(page, 1).Definition.Type));

        // A claimable achievement comes first when the tab is shown again.
        Command.DesertWarsQuestsModule.IncrementQuestByType("BattleKills", 60);
        // The scrollbar, moved to 0.7, goes back to 0 when the tab is shown again.
        page.transform.Find("scrollbar").GetComponent<Scrollbar>().value = 0.7f;
        _gui.Get<QuestScreen>().ShowAchievements();
        Assert.Equal(("BattleKills", 0f), (At(page, 0).Definition.Type, page.transform.Find("scrollbar").GetComponent<Scrollbar>().value));

        // Claiming moves the kills row to level 2 and the title to 1/4 without showing the tab
        // again.
        Command.AchievementModule.ClaimReward("BattleKills");
        Assert.Equal((2, "Achievements (1/4)"), (At(page, 0).Definition.Level, Text(page, "title")));

        // Switching the locale redraws the title from its Russian text.
        _localization.CurrentLocale = "ru_RU";
        Assert.Equal("Достижения (1/4)", Text(page, "title"));
    }

    [Fact]
    public void QuestsCountTheirEventsAndAClaimedQuestMakesWayForAnotherAfterItsCooldown()
    {
        Boot();
        var completed = new List<string>();
        var cooldowns = new List<int>();
        var errors = new List<string>();
        Quests.OnQuestCompleted.Subscribe(def => completed.Add(def.Id));
        Quests.QuestCooldownStarted.Subscribe(cooldowns.Add);
        Quests.OnQuestError.Subscribe(errors.Add);
        // Claiming an unfinished quest returns no rewards and raises exactly one error.
        Assert.Empty(Command.DesertWarsQuestsModule.ClaimQuestReward("q_chest"));
        Assert.Single(errors);

        // One event leaves q_chest open; after four in all it reads 3 done, counts as completed,
        // and raises its completed event once.
        Command.DesertWarsQuestsModule.IncrementQuestByType("OpenChest", 1);
        Assert.False(Quests.AnyCompletedQuests);
        Command.DesertWarsQuestsModule.IncrementQuestByType("OpenChest", 2);
        Command.DesertWarsQuestsModule.IncrementQuestByType("OpenChest", 1);
        Assert.Equal((3, true), (Quests.GetQuestStateCopy("q_chest").Completed, Quests.AnyCompletedQuests));
        Assert.Equal(new[] { "q_chest" }, completed);

        // The claim pays 20 chest coins and puts q_cubes at the end of the list; its 1800-second
        // cooldown is raised as an event.
        Command.DesertWarsQuestsModule.ClaimQuestReward("q_chest");
        Assert.Equal(20, Resolve<MoneyModule>().ChestCoins);
        Assert.Equal(new[] { "q_kills", "q_victory", "q_cubes" }, Quests.GetRegularQuests().Select(quest => quest.Id));
        Assert.Equal(new[] { 1800 }, cooldowns);
        // An event during the cooldown is not counted.
        Command.DesertWarsQuestsModule.IncrementQuestByType("BattleCollectCubes", 1);
        Assert.Equal((true, 0), (Quests.IsQuestInCooldown(Resolve<SharedTime>().Now, "q_cubes"), Quests.GetQuestStateCopy("q_cubes").Completed));

        Time.fixedDeltaTime = 60f;
        // After 1800 seconds q_cubes is open and counts the next event.
        Engine.Step(1800f);
        Command.DesertWarsQuestsModule.IncrementQuestByType("BattleCollectCubes", 1);
        Assert.Equal((false, 1), (Quests.IsQuestInCooldown(Resolve<SharedTime>().Now, "q_cubes"), Quests.GetQuestStateCopy("q_cubes").Completed));
    }

    [Fact]
    public void ARegularQuestIsRerolledOnceADay()
    {
        Boot();
        var failures = new List<TimeSpan>();
        Quests.OnRerollFailed.Subscribe(failures.Add);
        Assert.True(Quests.HasQuestsToReroll(Resolve<SharedTime>().Now, "Regular"));
        // The reroll puts q_cubes in q_kills' place, open at once, and uses up the day's reroll.
        Command.DesertWarsQuestsModule.RerollQuest("q_kills");
        Assert.Equal(new[] { "q_cubes", "q_victory", "q_chest" }, Quests.GetRegularQuests().Select(quest => quest.Id));
        Assert.False(Quests.IsQuestInCooldown(Resolve<SharedTime>().Now, "q_cubes"));

        Assert.False(Quests.HasQuestsToReroll(Resolve<SharedTime>().Now, "Regular"));
        // A second reroll the same day fails: q_chest stays, and the failure reports just under 24
        // hours left.
        Command.DesertWarsQuestsModule.RerollQuest("q_chest");
        Assert.NotNull(Quests.GetQuestStateCopy("q_chest"));
        Assert.InRange(Assert.Single(failures).TotalHours, 23.9, 24);
    }

    [Fact]
    public void ACareerStepIsClaimedOnceItsQuestsAreAndGivesTheNextStepsQuests()
    {
        Boot();
        var money = Resolve<MoneyModule>();
        Assert.Equal(("step_1", true, false), (Quests.GetCurrentCareerStepId(), Quests.IsCareerStepUnlocked("step_1"), Quests.IsCareerStepUnlocked("step_2")));
        // Both step-1 quests complete, yet the step is not complete until both rewards are
        // claimed.
        Command.DesertWarsQuestsModule.IncrementQuestByType("FinishTutorialMission", 1);
        Command.DesertWarsQuestsModule.IncrementQuestByType("TryBattle", 1);
        Assert.Equal((true, false), (Quests.AnyCompletedCareerQuests, Quests.AnyCompleteSteps));

        Command.DesertWarsQuestsModule.ClaimQuestReward("c_tutorial");
        Command.DesertWarsQuestsModule.ClaimQuestReward("c_try_battle");
        // A claimed career quest keeps its state, marked RevenueUsed, and the step's reward
        // becomes claimable.
        Assert.True(Quests.GetQuestStateCopy("c_tutorial").RevenueUsed);
        Assert.Equal((false, true), (Quests.AnyCompletedCareerQuests, Quests.CanClaimStepReward("step_1")));

        int changes = 0;
        Quests.OnListChanged.Subscribe(() => changes++);
        // The step gives soft_500 and jeep_5, raises one list-changed event and moves the career
        // to step 2, whose c_kills quest now exists; claiming step 1 again gives nothing.
        Assert.Equal(new[] { "soft_500", "jeep_5" }, Command.DesertWarsQuestsModule.ClaimStepReward("step_1").Select(reward => reward.Id));
        Assert.Equal((1600, 25, 5, 1), (money.Ingame, money.Real, money.Tokens("Jeep"), changes));
        Assert.Equal(("step_2", true, true), (Quests.GetCurrentCareerStepId(), Quests.IsCareerStepClaimed("step_1"), Quests.IsCareerStepUnlocked("step_2")));
        Assert.NotNull(Quests.GetQuestStateCopy("c_kills"));
        Assert.Empty(Command.DesertWarsQuestsModule.ClaimStepReward("step_1"));
    }

    [Fact]
    public void AnAchievementClimbsItsLevelsAndStopsCountingOnceAllAreCollected()
    {
        Boot();
        var achievements = Resolve<AchievementModule>();
        // Nothing can be claimed before any progress.
        Assert.Empty(Command.AchievementModule.ClaimReward("BattleKills"));
        Command.DesertWarsQuestsModule.IncrementQuestByType("FinishTutorialMission", 1);
        Assert.True(achievements.AnyRewardAvailable);
        // The single-level tutorial achievement pays hard money (to 25) and is then fully
        // collected, so nothing is left to claim.
        Command.AchievementModule.ClaimReward("FinishTutorialMission");
        Assert.Equal((25, true, false), (Resolve<MoneyModule>().Real, achievements.Achievements["FinishTutorialMission"].AllRewardsCollected, achievements.AnyRewardAvailable));

        var progress = new List<string>();
        achievements.OnProgressUpdated.Subscribe((type, amount) => progress.Add(type));
        // Once all its rewards are collected, more tutorial events raise no progress event; kills
        // still do.
        Command.DesertWarsQuestsModule.IncrementQuestByType("FinishTutorialMission", 1);
        Command.DesertWarsQuestsModule.IncrementQuestByType("BattleKills", 1);
        Assert.Equal(new[] { "BattleKills" }, progress);
        // The current level definition of each of the two achievements is level 1.
        Assert.Equal(new[] { 1, 1 }, achievements.GetAchievementCurrentLevelDefinitionsList().Select(def => def.Level));
    }
}

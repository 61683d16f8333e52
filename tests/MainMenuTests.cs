/*
 * Runs the main menu, chest slots, chest popup and quest screen on the real boot scene, moving
 * time only through explicit Engine.Step calls so that timers and once-a-second refreshes are
 * predictable. Boot loads the scene, steps once so the screens exist, and then caches the Gui and
 * the menu that every later helper reads. The path helpers find named children under a screen and
 * read their text, active flag or button, so a renamed part fails the test at the lookup. State
 * changes go either through the Command alias, as the shared logic runs them, or straight to a
 * resolved module. Tests then check that the menu picks the change up, sometimes at once and
 * sometimes only after a step or a fresh show.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DesertWars;
using LordaraLib.ClientConfig;
using LordaraLib.SharedLogic.Defs;
using LordaraLib.SharedLogic.Modules;
using LordaraLib.UI;
using MessagePack;
using Org.BouncyCastle.Utilities.Encoders;
using S;
using TMPro;
using UnityDI;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using Command = LordaraLib.SharedLogicClient.SharedLogicCommand;

// The main menu the boot opens, its chest slots, the chest popup and the quest screen, on the boot scene's services.
public class MainMenuTests : SceneTest
{
    /// <summary>
    /// Only Boot sets these two fields, so every test must call Boot before it uses them.
    /// </summary>
    Gui _gui;
    MainMenuScreen _menu;

    // A new player's boot opens the menu with the day's quest page over it; most tests close that page.
    void Boot(bool closeQuests = true)
    {
        BootScene.Load();
        // A zero-length step lets the scene's start-up run, so Gui can be resolved and the menu
        // fetched from it.
        Engine.Step(0f);
        _gui = Resolve<Gui>();
        _menu = _gui.Get<MainMenuScreen>();
        // This is set after the boot step, so only the steps a test takes afterwards run with a
        // 60-second fixed step.
        Time.fixedDeltaTime = 60f;
        // Boot(false) leaves the quest page on top, which the boot and quest-tab tests need.
        if (closeQuests) _gui.Hide(_gui.Get<QuestScreen>().gameObject);
    }

    /// <summary>
    /// Looks up the shared container that the boot scene filled, so the services it returns exist
    /// only after a boot.
    /// </summary>
    static T Resolve<T>() => ContainerHolder.Container.Resolve<T>();
    static DateTime Now => Resolve<SharedTime>().Now;
    /// <summary>
    /// Transform.Find takes a slash path such as carousel/Scrollbar; when the part is missing it
    /// returns null, and reading .gameObject then throws and fails the test.
    /// </summary>
    static GameObject Part(Component root, string part) => root.transform.Find(part).gameObject;
    static string Text(Component root, string part) => Part(root, part).GetComponent<TMP_Text>().text;
    /// <summary>
    /// Reads activeSelf rather than activeInHierarchy, so a part counts as shown even while one of
    /// its parents is hidden.
    /// </summary>
    static bool Shown(Component root, string part) => Part(root, part).activeSelf;
    static void Click(Component root, string part) => Part(root, part).GetComponent<Button>().onClick.Invoke();
    // A screen's menu buttons, in the order it made them.
    static Transform MenuButton(Component screen, int i) => screen.transform.Find("controlsPanel").GetChild(i);
    static void Press(Component screen, int i) => MenuButton(screen, i).GetComponent<Button>().onClick.Invoke();
    /// <summary>
    /// The default mark is the notification child; callers name the other marks themselves, such as
    /// freeIndicator or upgradeIndicator.
    /// </summary>
    static bool Marked(Component screen, int i, string mark = "notification") => Shown(MenuButton(screen, i), mark);
    // The slot template stands first, before its four copies.
    Transform Slot(int i) => _menu.transform.Find("Slots").GetChild(i + 1);
    /// <summary>
    /// Gives one alpha per quest tab, taken from the first CanvasGroup under it; in these tests the
    /// open tab reads 1 and the rest read 0.
    /// </summary>
    static float[] TabsAlpha(QuestScreen screen) => screen.tabs.Select(tab => tab.GetComponentInChildren<CanvasGroup>().alpha).ToArray();
    /// <summary>
    /// Returns the index of the first active MenuButton under the shop, in hierarchy order, or -1
    /// when no tab is active.
    /// </summary>
    static int ShopTab(PremiumShopScreen shop) => Array.FindIndex(shop.GetComponentsInChildren<MenuButton>(), button => button.IsActive);

    /// <summary>
    /// Hiding the menu and showing it again runs its on-show work a second time, which is how the
    /// tests make it re-read module state.
    /// </summary>
    void ShowMenuAgain()
    {
        _gui.Hide(_menu.gameObject);
        _gui.Show<MainMenuScreen>(GuiScreenType.Independent);
    }

    /// <summary>
    /// Returns the chest popup the Gui holds whether or not the click opened it, so callers assert
    /// on its state rather than on its being there.
    /// </summary>
    ChestPopupScreen ClickSlot(int i)
    {
        Click(Slot(i), "SlotButton");
        return _gui.Get<ChestPopupScreen>();
    }

    [Fact]
    public void BootOpensTheMainMenu()
    {
        Boot(false);
        Assert.True(_menu.gameObject.activeInHierarchy);
        Assert.Equal(_gui.Get<QuestScreen>(), _gui.TopScreen);
        // GoBack closes the quest page that Boot(false) left on top, which uncovers the menu.
        _gui.GoBack();
        Assert.Equal(_menu, _gui.TopScreen);
    }

    [Fact]
    public void MenuBuildsItsSlotsAndButtonsAndCountsTheBattleTheAppLeft()
    {
        // A won battle the last run left before its end, as the results collector saved it.
        PlayerPrefs.SetString("Battle_Result_Save", Base64.ToBase64String(MessagePackSerializer.Serialize(new BattleResult { BattleStarted = true, Victory = true })));
        Boot();
        var slots = _menu.transform.Find("Slots");
        // The count of five is the hidden template plus the four slots.
        Assert.Equal((5, false), (slots.childCount, slots.GetChild(0).gameObject.activeSelf));
        // Only the first slot has its Tutorial enabled.
        Assert.Equal(new[] { true, false, false, false }, Enumerable.Range(0, 4).Select(i => Slot(i).GetComponent<Tutorial>().enabled));
        Assert.Equal(new[] { "League", "QuestCaption", "Garage", "Shop" }, Enumerable.Range(0, 4).Select(i => Text(MenuButton(_menu, i), "name")));
        // The one saved victory counts as a single king-chest star: the counter reads 1/25 and the
        // slider 1/25 = 0.04. The saved-result pref is also emptied once it has been counted.
        Assert.Equal(("30 <sprite name=money_chest>", "<color=#74E3E8FF>1</color>/25", 0.04f, ""), (Text(_menu, "rollChestPrice"), Text(_menu, "kingChestCounter"),
            Part(_menu, "kingChestSlider").GetComponent<Slider>().value, PlayerPrefs.GetString("Battle_Result_Save")));
    }

    [Fact]
    public void MenuRefreshesItsTimersAndMarksEachSecond()
    {
        Boot();
        Resolve<KingChestModule>().AddStars(25);
        // Adding 25 stars lets the chest open, and opening it starts the cooldown, so one second
        // later the cooldown text reads 23:59:59.
        Command.KingChestModule.TryOpenChest();
        Command.DesertWarsDailyRewardModule.ClaimRewards();
        Engine.Step(1f);
        Assert.Equal((true, "Next king chest in 23:59:59"), (Shown(_menu, "cooldownBlocker"), Text(_menu, "cooldownText")));
        // The expected timer runs to the next midnight by SharedTime, computed the same way the
        // menu is expected to compute it.
        Assert.Equal("New price in " + StringCache.FormatTime(Now.Date.AddDays(1) - Now, null), Text(_menu, "chestTimer"));
        // After the daily rewards are claimed, the quest button loses its mark, while the shop
        // button shows both its free indicator and its notification.
        Assert.Equal((false, true, true), (Marked(_menu, 1), Marked(_menu, 3, "freeIndicator"), Marked(_menu, 3)));

        // Ten battle kills mark the quest button, and SetSeen clears the shop's notification; both
        // show only after the next one-second step.
        Command.DesertWarsQuestsModule.IncrementQuestByType("BattleKills", 10);
        Command.TokenShopModule.SetSeen();
        Engine.Step(1f);
        Assert.Equal((true, false), (Marked(_menu, 1), Marked(_menu, 3)));
    }

    [Fact]
    public void OfferBannersChestMarkerAndSignsFollowTheModules()
    {
        Boot();
        Assert.Equal((true, true), (Shown(_menu, "OfferBanner"), Shown(_menu, "XmassBanner")));
        Command.DesertWarsOffersModule.ClaimFreeOffer("offer_weekly_gift");
        // The banner hides with no engine step in between, so the menu reacts to the claim
        // directly.
        Assert.False(Shown(_menu, "XmassBanner"));

        var money = Resolve<MoneyModule>();
        var marker = Part(_menu, "battlePointsIndicator").GetComponent<CanvasGroup>();
        // The marker is hidden at zero coins and lights as soon as 30 chest coins are added, which
        // matches the roll price the menu shows, and again no step is needed.
        Assert.Equal(0f, marker.alpha);
        money.AddChestCoins(30);
        Assert.Equal(1f, marker.alpha);

        // Adding 15 Buggy tokens and then raising the shop's purchase event brings up the unlock
        // sign and marks the garage button.
        money.AddTokens("Buggy", 15);
        Resolve<PremiumShopModule>().OnPurchase.Invoke();
        Assert.True(Shown(_menu, "hasAnyUnlockSign") && Marked(_menu, 2));
        Command.UpgradesModule.BuyUpgrade("Buggy_1");
        // The upgrade sign appears only on the next show of the menu, and a step of just over a
        // minute clears it along with the garage mark.
        ShowMenuAgain();
        Assert.True(Shown(_menu, "carUpgradeSign") && Marked(_menu, 2, "upgradeIndicator"));
        Engine.Step(61f);
        Assert.False(Shown(_menu, "carUpgradeSign") || Marked(_menu, 2, "upgradeIndicator"));
    }

    // Needs lane c's rewards popup.
    [Fact]
    public void KingChestOpensWithItsStarsAndTheRouletteRollsTheBattleChest()
    {
        Boot();
        // With no stars the king chest button opens the chest's info popup, and with no coins the
        // spin button opens the crate popup instead of rolling.
        Click(_menu, "kingChestButton");
        Assert.Equal(_gui.Get<SuperChestPopupScreen>(), _gui.TopScreen);
        Click(_menu, "spinBattleChestButton");
        Assert.Equal(_gui.Get<BattleCratePopup>(), _gui.TopScreen);

        Resolve<MoneyModule>().AddChestCoins(30);
        var input = EventSystem.current;
        // With 30 coins the spin starts the roulette, which disables input until it ends; the loop
        // waits in 0.1 s frames for at most 10 s.
        Click(_menu, "spinBattleChestButton");
        Assert.False(input.enabled);
        for (var frame = 0; frame < 100 && !input.enabled; frame++) Engine.Step(0.1f);
        Assert.True(input.enabled && _gui.Get<RewardsPopupScreen>().gameObject.activeSelf);

        Resolve<KingChestModule>().AddStars(25);
        // With 25 stars a click opens the chest: the stars drop back to 0 and the cooldown counts
        // from SharedTime's now.
        Click(_menu, "kingChestButton");
        Assert.Equal((0, true), (Resolve<KingChestModule>().Stars, Resolve<KingChestModule>().IsInCooldown(Now)));
    }

    // Needs lane a1's garage and lane b's shop.
    [Fact]
    public void MenuButtonsOpenTheLeaderboardQuestsGarageAndShop()
    {
        Boot();
        Press(_menu, 0);
        // While UseLocalState is on, the league button shows the offline message; turning it off
        // lets the same button open the leaderboard.
        Assert.Equal("Offline mode", Text(_gui.Get<MessageBoxScreen>(), "caption"));
        Resolve<Config>().UseLocalState = false;
        Press(_menu, 0);
        Assert.Equal(_gui.Get<DesertWarsLeaderboard>(), _gui.TopScreen);
        Press(_menu, 1);
        Assert.Equal(_gui.Get<QuestScreen>(), _gui.TopScreen);
        Press(_menu, 2);
        Assert.Equal(_gui.Get<SetupCarScreen>(), _gui.TopScreen);

        // The shop opens on its first tab with something free: a new player's free chest.
        Press(_menu, 3);
        // CameFrom records the main menu as the source of the shop visit.
        Assert.Equal((1, "MainMenu"), (ShopTab(_gui.Get<PremiumShopScreen>()), PremiumShopScreen.CameFrom));
        // Once the daily and ad chests have been given, OpenPremium opens the shop on tab 3
        // instead of tab 1.
        Command.FreeStuffModule.GiveDailyChestToPlayer("chest_golden");
        Command.FreeStuffModule.GiveAdsChestToPlayer("chest_golden");
        _menu.OpenPremium();
        Assert.Equal(3, ShopTab(_gui.Get<PremiumShopScreen>()));
    }

    [Fact]
    public void ShownMenuTurnsOnTheMainCameraOffersRatingAndLightsItsChestAndHighlight()
    {
        Boot();
        var camera = GameObject.FindWithTag("MainCamera").GetComponent<Camera>();
        // The camera is turned off first, so the assertion below shows it was the menu's show that
        // enabled it again.
        camera.enabled = false;
        // Five started games, together with a full star count, make the next show light the chest
        // glow and put the rate screen on top.
        for (var match = 0; match < 5; match++) Command.GameStatisticsModule.AddStartedGames();
        Resolve<KingChestModule>().AddStars(25);
        ShowMenuAgain();
        Assert.True(camera.enabled && Shown(_menu, "KingChestGlow"));
        Assert.Equal(_gui.Get<RateGameScreen>(), _gui.TopScreen);

        // Going to an OpenChest quest lights the menu's highlight part.
        QuestScreen.GoTo(new QuestDef { QuestType = "OpenChest" }, null, _gui);
        Assert.True(Shown(_menu, "highlight"));
    }

    [Fact]
    public void QuestScreenOpensOnTheTabDueAndMarksItsTabs()
    {
        Boot(false);
        var quests = _gui.Get<QuestScreen>();
        // On a new player's boot the first tab is open and only the first tab is marked.
        Assert.Equal(new[] { 1f, 0f, 0f, 0f }, TabsAlpha(quests));
        Assert.Equal(new[] { true, false, false, false }, Enumerable.Range(0, 4).Select(i => Marked(quests, i)));

        // Three victories and the daily claim move the mark from the first tab to the second.
        Command.DesertWarsQuestsModule.IncrementQuestByType("BattleVictory", 3);
        Command.DesertWarsDailyRewardModule.ClaimRewards();
        Assert.Equal(new[] { false, true, false, false }, Enumerable.Range(0, 4).Select(i => Marked(quests, i)));
        _gui.Hide(quests.gameObject);
        // Shown again, the screen opens on the second tab, the one that now carries the mark.
        _gui.Show<QuestScreen>(GuiScreenType.SetupCarScreen);
        Assert.Equal(new[] { 0f, 1f, 0f, 0f }, TabsAlpha(quests));
    }

    [Fact]
    public void QuestTabsSwitchAndPlayLoadsTheLevel()
    {
        Boot(false);
        var quests = _gui.Get<QuestScreen>();
        // The fourth button opens the fourth tab alone and becomes the active MenuButton, and Play
        // starts a level load.
        Press(quests, 3);
        Assert.Equal(new[] { 0f, 0f, 0f, 1f }, TabsAlpha(quests));
        Assert.True(MenuButton(quests, 3).GetComponent<MenuButton>().IsActive);
        quests.Play();
        Assert.True(_gui.IsLoading);
    }

    [Fact]
    public void StartedBattleIsCountedOnceHoweverOftenTheMenuShows()
    {
        Boot();
        var collector = Resolve<BattleResultsCollector>();
        // The collector now holds a started battle that has no result yet.
        collector.OnNewBattleStarted();
        ShowMenuAgain();
        ShowMenuAgain();
        // Although the menu is shown twice, the battle is processed once, for 10 chest coins; that
        // stays below the 30 that lit the marker in the banner test, so the marker's alpha is
        // still 0.
        Assert.Equal((true, 10, 0f), (collector.BattleResult.Processed, Resolve<MoneyModule>().ChestCoins, Part(_menu, "battlePointsIndicator").GetComponent<CanvasGroup>().alpha));
    }

    [Fact]
    public void QuestOnTheActiveCarGoesStraightToTheLobby()
    {
        Boot();
        // A TryCar quest naming Buggy ends with the lobby as the top dialog.
        QuestScreen.GoTo(new QuestDef { QuestType = "TryCar", Param = "Buggy" }, new QuestState(), _gui, Resolve<CarsModule>());
        Assert.Equal(_gui.Get<LobbyScreen>(), _gui.TopDialog);
    }

    // Needs lane a1's garage.
    [Fact]
    public void QuestTextsAndGoToByQuestType()
    {
        // An in-memory localization with three keys lets the text checks run before any boot.
        var loc = new LocalizationData(new LocalizationDefContainer
        {
            LocalizationDef =
            {
                new LocalizationDef { Key = "reach", en_US = "Reach level {0}" },
                new LocalizationDef { Key = "kill", en_US = "Kill {0} with {1}" },
                new LocalizationDef { Key = "car_jeep", en_US = "Jeep" }
            }
        });
        // A ReachLevel description shows Amount + 1, so Amount 4 reads level 5.
        Assert.Equal("Reach level 5", QuestScreen.GetLocalizedQuestDescription(new QuestDef { QuestType = "ReachLevel", Description = "reach", Amount = 4 }, null, loc).ToString());
        // The name's {0} takes Amount 3, and {1} takes the localized AdditionalQuestParameter, so
        // car_jeep becomes Jeep.
        Assert.Equal("Kill 3 with Jeep", QuestScreen.GetLocalizedQuestName(new QuestDef { Name = "kill", Amount = 3 }, new QuestState { AdditionalQuestParameter = "car_jeep" }, loc).ToString());

        Boot();
        // TryCubes lights the lobby's highlight_Gp part, and CompleteQuest opens the quest screen
        // on its second tab.
        QuestScreen.GoTo(new QuestDef { QuestType = "TryCubes" }, null, _gui);
        Assert.True(Shown(_gui.Get<LobbyScreen>(), "highlight_Gp"));
        QuestScreen.GoTo(new QuestDef { QuestType = "CompleteQuest" }, null, _gui);
        Assert.Equal(new[] { 0f, 1f, 0f, 0f }, TabsAlpha(_gui.Get<QuestScreen>()));
        // A quest on another car than the active one picks it in the garage, on the show car the menu's loader places.
        SetupCarScreen.GarageCar = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Car")).GetComponent<BodyChanger>();
        QuestScreen.GoTo(new QuestDef { QuestType = "DependsOnCar", Param = "Jeep" }, new QuestState(), _gui, Resolve<CarsModule>());
        // Picking Jeep swaps the garage car's body, and the renderer's name carries the (Clone)
        // suffix that Unity adds when it instantiates.
        Assert.Equal((_gui.Get<CarSelectScreen>(), "Jeep(Clone)"), (_gui.TopScreen, SetupCarScreen.GarageCar.GetCarBodyRenderer().name));
    }

    [Fact]
    public void ChestSlotTracksItsChestAndShowsItsTimer()
    {
        Boot();
        // An extra zero step lets the slots fill from the chest module after the boot.
        Engine.Step(0f);
        var slot = Slot(0);
        // Slot 0 holds the new player's chest, with the chest_02 icon and one hour to open, while
        // slot 1 is empty and shows its plus.
        Assert.Equal((false, true, "chest_02", "1h 0m 0s"), (Shown(slot, "Plus"), Shown(slot, "ChestBlock"), Part(slot, "Icon").GetComponent<Image>().sprite.name, Text(slot, "OpenTime")));
        Assert.Equal((true, false, false, true), (Shown(slot, "NotOpening"), Shown(slot, "IsOpening"), Shown(slot, "Glow"), Shown(Slot(1), "Plus")));

        // One second after opening starts, the slot shows 0h 59m 59s and the speed-up button; 3600
        // s more passes the hour, so the slot glows as ready.
        Command.ChestSlotsModule.StartOpeningChest(0);
        Engine.Step(1f);
        Assert.Equal(("0h 59m 59s", true, true, false), (Text(slot, "TimeLeft"), Shown(slot, "IsOpening"), Shown(slot, "SpeedUpButton"), Shown(slot, "NotOpening")));
        Engine.Step(3600f);
        Assert.Equal((true, false), (Shown(slot, "Glow"), Shown(slot, "IsOpening")));
    }

    // Needs lane b's shop.
    [Fact]
    public void NewChestAnimatesOnTheMenuAndTheSlotButtonOpensItsPopupOrTheShop()
    {
        Boot(false);
        var animator = Part(Slot(0), "animator").GetComponent<Animator>();
        Engine.Step(0f);
        // The new-chest animation does not play while the quest page covers the menu; it plays
        // once GoBack uncovers the menu.
        Assert.False(animator.GetCurrentAnimatorStateInfo(0).IsName("NewChest"));
        _gui.GoBack();
        Engine.Step(0f);
        Assert.True(animator.GetCurrentAnimatorStateInfo(0).IsName("NewChest"));

        Assert.Equal("chest_free_name", Text(ClickSlot(0), "chestTitle"));
        // An empty slot's button opens the shop on tab 1 with EmptyChestSlot as the source.
        Click(Slot(1), "SlotButton");
        Assert.Equal((1, "EmptyChestSlot"), (ShopTab(_gui.Get<PremiumShopScreen>()), PremiumShopScreen.CameFrom));
    }

    // Needs lane c's rewards popup.
    [Fact]
    public void ChestPopupShowsTheChestInfoThenItsRewards()
    {
        Boot();
        var popup = ClickSlot(0);
        Assert.Equal(("chest_free_name", "chest_02", "chest_free_name_description"), (Text(popup, "chestTitle"), Part(popup, "chestImage").GetComponent<Image>().sprite.name, Text(popup, "rewardsText")));
        // A chest that is waiting and not opening shows only the open button and the description
        // container.
        Assert.Equal(new[] { true, false, false, false, false, true, false }, new[] { "openButton", "openNowButton", "hint", "reduceTimeButton", "okButton", "rewardsDescriptionContainer", "rewardsContainer" }.Select(part => Shown(popup, part)));

        // Even with an empty reward list, the popup hands over to the rewards popup within half a
        // second.
        popup.ShowRewards("chest_crown", new List<ChestsRewardDef>());
        Engine.Step(0.5f);
        Assert.False(popup.gameObject.activeSelf);
        Assert.True(_gui.Get<RewardsPopupScreen>().gameObject.activeSelf);
    }

    [Fact]
    public void ChestPopupStartsOpeningSpeedsUpByAdAndSendsToTheShopWhenOpeningNowIsShort()
    {
        Boot();
        var slots = Resolve<ChestSlotsModule>();
        // The golden chest is written straight into slot 1's info, so a second chest exists
        // without a command.
        slots.GetChestSlotsInfo()[1] = new ChestSlotInfo { HasChest = true, ChestTag = "chest_golden" };
        var popup = ClickSlot(0);
        Click(popup, "openButton");
        // Once opening starts, the open button gives way to open-now and reduce-time.
        Assert.Equal((true, false, true, true), (slots.GetSlotInfo(0).IsOpening, Shown(popup, "openButton"), Shown(popup, "openNowButton"), Shown(popup, "reduceTimeButton")));

        // With the rewarded placement ready, a finished ad cuts the hour to 1800 s and records a
        // statistics event naming the screen, the action and the chest.
        Advertisement.ReadyPlacements.Add("rewardedVideo");
        Click(popup, "reduceTimeButton");
        Advertisement.End(ShowResult.Finished);
        Assert.Equal(1800d, slots.RemainingToOpenTime(0, Now, false).TotalSeconds, 0);
        Assert.Contains("VideoWatched: MainMenuScreen, SpeedUp, chest_free", GameStatistics.Events);

        // The golden chest waits behind the opening one: opening it now costs 30 crystals of the player's 20.
        popup = ClickSlot(1);
        // The hint shows because another chest is already opening.
        Assert.True(Shown(popup, "hint"));
        Click(popup, "openNowButton");
        Assert.Equal(("NotEnoughCrystals", true), (PremiumShopScreen.CameFrom, slots.GetSlotInfo(1).HasChest));
        Assert.Equal(_gui.Get<GenericMessageBoxScreen>(), _gui.TopDialog);
    }

    // Needs lane b's shop.
    [Fact]
    public void ChestPopupOffersPremiumAndSendsToTheShopWhenCrystalsAreShort()
    {
        Boot();
        // A two-day chest: the premium cut of a fifth leaves 38 h 24 min.
        Resolve<LordaraLib.SharedLogic.Definitions>().ChestDefs.First(chest => chest.Tag == "chest_free").OpenTimeSeconds = 172800;
        // Opening starts before the popup is shown, so the popup shows the premium time line.
        Command.ChestSlotsModule.StartOpeningChest(0);
        var popup = ClickSlot(0);
        Engine.Step(0f);
        Assert.StartsWith("buy_premium_name\n<color=#009EC8FF>38<", Text(popup, "premiumTime"));
        // Raising the failure event directly stands in for a failed crystal payment, and it brings
        // up the message box with NotEnoughCrystals as the source.
        Resolve<ChestSlotsModule>().OnFailedToReduceTimeByMoney.Invoke();
        Assert.Equal(("NotEnoughCrystals", true), (PremiumShopScreen.CameFrom, _gui.Get<GenericMessageBoxScreen>().gameObject.activeSelf));

        Assert.True(Shown(popup, "premiumTimeButton"));
        Click(popup, "premiumTimeButton");
        // The premium button opens the shop on tab 4, with the popup recorded as the source.
        Assert.Equal((4, "ChestPopupScreen"), (ShopTab(_gui.Get<PremiumShopScreen>()), PremiumShopScreen.CameFrom));
    }

    // Needs lane c's rewards popup.
    [Fact]
    public void ChestPopupCountsDownClosesWithUnlockNoticesAndOpensTheChestWhenTheTimeIsUp()
    {
        Boot();
        // With career goals marked as seen and 40 Jeep tokens, closing the popup ends on the Jeep
        // unlock screen.
        TutorialState().LookedAtCareerGoals = true;
        Resolve<MoneyModule>().AddTokens("Jeep", 40);
        Command.ChestSlotsModule.StartOpeningChest(0);
        var popup = ClickSlot(0);
        Engine.Step(1800f);
        const string time = "<color=#009EC8FF>30</color><size=90%>m</size> <color=#009EC8FF>0</color><size=90%>s</size>";
        // After half of the hour the slider reads 0.5; the premium time is 48 min after the cut of
        // a fifth, which leaves 18 min, and the premium slider reads 0.3.
        Assert.Equal((0.5f, 0.3f), (Part(popup, "timeLeftSlider").GetComponent<Slider>().value, Part(popup, "timeLeftPremiumSlider").GetComponent<Slider>().value));
        Assert.Equal((time, "open " + time, "open_now 5 <sprite name=\"money_hard\">", "Reduce by <color=#009EC8FF>30</color> min"),
            (Text(popup, "timeLeft"), Text(popup, "openButtonTime"), Text(popup, "openNowButtonCost"), Text(popup, "reduceTimeButtonTime")));
        Assert.Equal("buy_premium_name\n<color=#009EC8FF>18</color><size=90%>m</size> <color=#009EC8FF>0</color><size=90%>s</size>", Text(popup, "premiumTime"));

        Click(popup, "closeButton");
        // A further 1799.9 s leaves a tenth of a second; by then the popup closed earlier is still
        // hidden and the unlock notice is on top.
        Engine.Step(1799.9f);
        Assert.Equal((false, "Jeep_name"), (popup.gameObject.activeSelf, Text(Assert.IsType<ItemUnlockedScreen>(_gui.TopDialog), "itemName")));

        // Opened when its time is up; while the popup fades out, its rewards' edge fades follow the carousel.
        popup = ClickSlot(0);
        Engine.Step(0.15f);
        // The carousel is scrolled to its end 0.15 s into the fade, so only the left edge fade
        // stays enabled.
        Part(popup, "carousel/Scrollbar").GetComponent<Scrollbar>().value = 1f;
        Engine.Step(0f);
        Assert.Equal((true, false, true), (Part(popup, "leftFade").GetComponent<Image>().enabled, Part(popup, "rightFade").GetComponent<Image>().enabled, _gui.Get<RewardsPopupScreen>().gameObject.activeSelf));
    }
}

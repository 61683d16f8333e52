/*
 * Boots the game and checks the stats bar that sits over the menu. The bar shows money, level and
 * experience fills, the league and coolness sliders, the premium caption, the shop icon, the back
 * and settings buttons, and the chat marker. Each test calls Boot first. Boot fills the fields
 * that every helper reads. Game state is changed through modules resolved from the shared
 * container, and the bar's children are read back by name after a step.
 */
using System;
using System.Reflection;
using DarkTonic.MasterAudio;
using DesertWars;
using LordaraLib.ChatClient;
using LordaraLib.SharedLogic.Modules;
using LordaraLib.UI;
using TMPro;
using UnityDI;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Xunit;
using Command = LordaraLib.SharedLogicClient.SharedLogicCommand;

// The top bar over the boot's menu.
public class TopBarTests : SceneTest
{
    /// <summary>
    /// These flags reach private instance members by reflection: the free stuff module's State
    /// property and the chat client's OnReceiveMessage field.
    /// </summary>
    const BindingFlags Private = BindingFlags.Instance | BindingFlags.NonPublic;
    /// <summary>
    /// _gui and _bar stay null until Boot runs, so every helper that reads the bar needs Boot to
    /// run first.
    /// </summary>
    Gui _gui;
    PlayerStatsOverlay _bar;

    // The boot's new player, with the bar the menu shows.
    void Boot()
    {
        BootScene.Load();
        // The engine takes one zero-length step before the Gui and the bar are fetched.
        Engine.Step(0f);
        _gui = Resolve<Gui>();
        _bar = _gui.Get<PlayerStatsOverlay>();
    }

    static T Resolve<T>() => ContainerHolder.Container.Resolve<T>();
    /// <summary>
    /// Finds a child of the bar by name or by slash path, such as "LeagueSlider/points". A missing
    /// child makes Find return null, so reading .gameObject throws.
    /// </summary>
    GameObject Part(string part) => _bar.transform.Find(part).gameObject;
    string Text(string part) => Part(part).GetComponent<TMP_Text>().text;
    bool Shown(string part) => Part(part).activeSelf;
    float Fill(string part) => Part(part).GetComponent<Image>().fillAmount;
    string Sprite(string part) => Part(part).GetComponent<Image>().sprite.name;
    void Click(string part) => Part(part).GetComponent<Button>().onClick.Invoke();
    /// <summary>
    /// Reads a dialog's caption, description and first button label as one tuple, so a whole
    /// message box is checked in one assertion. It goes through the container rather than _bar, so
    /// it reads any screen the Gui holds.
    /// </summary>
    static (string, string, string) Box<T>() where T : Component => (Line<T>("caption"), Line<T>("description"), Line<T>("buttonALabel"));
    static string Line<T>(string part) where T : Component => Resolve<Gui>().Get<T>().transform.Find(part).GetComponent<TMP_Text>().text;

    [Fact]
    public void WiringWithCurrencyLevelAndExperience()
    {
        Boot();
        // The text and image components are kept in locals so they can still be read after the bar
        // object is destroyed below.
        var (money, all, fill) = (Resolve<MoneyModule>(), Part("allMoney").GetComponent<TMP_Text>(), Part("lastExpSld").GetComponent<Image>());
        money.AddChestCoins(5);
        // The 5 chest coins appear beside the soft and hard balances, 1000 and 20, that a fresh
        // boot starts with.
        Assert.Equal("<sprite name=money_chest> 5   <sprite name=money_soft><sprite name=add_small> 1000   <sprite name=money_hard><sprite name=add_small> 20", all.text);
        Resolve<ExperienceModule>().AddBattleExp(false, 30);
        // 30 experience out of the 50 needed at level 1 gives 30 / 50 = 0.6 for both fills.
        Assert.Equal(("1", "/50", "30", 0.6f, 0.6f), (Text("levelText"), Text("expTxt"), Text("earnedExpTxt"), Fill("lastExpSld"), Fill("earnedExpSld")));

        // After the bar is destroyed, adding 100 soft money leaves the kept text at 1000. This
        // shows the destroyed bar no longer updates.
        UnityEngine.Object.Destroy(_bar.gameObject);
        Engine.Step(0f);
        money.AddIngame(100);
        Assert.Contains("> 1000 ", all.text);
        // The destroyed bar hears no finished upgrade either.
        money.AddTokens("Buggy", 15);
        Command.UpgradesModule.BuyUpgrade("Buggy_1");
        Command.UpgradesModule.SpeedUpUpgrade();
        Engine.Step(0f);
        // The finished upgrade would add experience, yet the kept fill stays at the 0.6 it had
        // before the bar was destroyed.
        Assert.Equal(0.6f, fill.fillAmount);
    }

    [Fact]
    public void GainedExperienceAndLevelUpNotification()
    {
        Boot();
        // 15 Buggy tokens pay for the first Buggy upgrade, and speeding it up finishes it. The
        // finished upgrade grants the 20 experience that is counted below.
        Resolve<MoneyModule>().AddTokens("Buggy", 15);
        Command.UpgradesModule.BuyUpgrade("Buggy_1");
        Command.UpgradesModule.SpeedUpUpgrade();
        Engine.Step(0f);
        // The 20 gained count up from 0 after 2 s, over 1 s; the last bar follows at the end.
        Assert.Equal(("0", 0f, 0f), (Text("earnedExpTxt"), Fill("earnedExpSld"), Fill("lastExpSld")));
        // A 2.5 s step passes the 2 s delay, and the next 1 s step ends the count-up. 20 out of 50
        // gives 0.4 for both fills.
        Engine.Step(2.5f);
        Engine.Step(1f);
        Assert.Equal(("20", 0.4f, 0.4f), (Text("earnedExpTxt"), Fill("earnedExpSld"), Fill("lastExpSld")));

        // 40 more experience brings the total to 60, past the 50 needed at level 1. A level-up
        // notice for level 2 is then queued in the notification module.
        Resolve<ExperienceModule>().AddBattleExp(true, 40);
        Engine.Step(0f);
        var notice = Resolve<NotificationModule>().GetNotification();
        Assert.Equal((NotificationType.Levelup, "level_2", 2), (notice.Type, notice.ContentId, notice.ContentAmount));
    }

    [Fact]
    public void LeagueCoolnessNameAndPremium()
    {
        Boot();
        // A new player starts in the bronze league, and the league slider reads 0 of 100 points.
        Assert.Equal(("league_bronze", "0 100"), (Sprite("myLeagueIcon"), Text("LeagueSlider/points")));
        // 150 honor points reach silver. Both rating fills show 150 / 300 = 0.5, while the slider
        // text reads "150 300".
        Resolve<DesertWarsLeaderboardModule>().AddHonorPoints(150);
        Assert.Equal(("league_silver_name", "league_silver_name", "league_silver", "150", "/300", 0.5f, 0.5f, "150 300"), (Text("leagueName"), Text("myLeagueName"),
            Sprite("myLeagueIcon"), Text("earnedRatingTxt"), Text("ratingTxt"), Fill("earnedRatingSld"), Fill("lastRatingSld"), Text("LeagueSlider/points")));
        // The Buggy's 1000 hit points and its first Vulcan's 30 damage, of the best 1800 and 280.
        Resolve<CarsModule>().SetActiveCar("Buggy");
        // The slider sums the car's two stats and the best two stats: 1000 + 30 = 1030 and 1800 +
        // 280 = 2080.
        Assert.Equal("1030 2080", Text("CoolnessSlider/points"));

        Resolve<PlayerIdentity>().SetPlayerName("Bob");
        var purchaser = Resolve<Purchaser>();
        // With a subscription ending in a day, the premium event colours the caption (1, 0.8, 0)
        // and shows the premium sign.
        purchaser.Subscription = new SubscriptionInfo("premium_week", DateTime.UtcNow.AddDays(1));
        Resolve<PremiumModule>().OnBuyPremium.Invoke();
        var caption = Part("caption").GetComponent<TMP_Text>();
        Assert.Equal(("Bob", new Color(1f, 0.8f, 0f), true), (caption.text, caption.color, Shown("premiumSign")));
        // Clearing the subscription fires no event. The caption only turns white again and the
        // sign only hides after the 2 s step.
        purchaser.Subscription = null;
        Engine.Step(2f);
        Assert.Equal((Color.white, false), (caption.color, Shown("premiumSign")));
    }

    [Fact]
    public void FreeStuffIconAndBackOrSettingsButton()
    {
        Boot();
        // A second zero step runs before the shop icon is read, so the icon reflects the free
        // stuff state.
        Engine.Step(0f);
        Assert.Equal("icon_shop_free", Sprite("shopIcon"));
        // With every reward claimed, the shop icon is plain until the soft money's ad opens again after an hour.
        var state = (FreeStuffModule.ModuleState)typeof(FreeStuffModule).GetProperty("State", Private).GetValue(Resolve<FreeStuffModule>());
        foreach (var type in Enum.GetValues<FreeStuffModule.CooldownTypes>()) state.DailyClaims[type] = state.AdsClaims[type] = Resolve<SharedTime>().Now;
        Engine.Step(0f);
        Assert.Equal("icon_shop", Sprite("shopIcon"));
        // The fixed time step is raised to 60 s so the hour-long step below takes few fixed
        // updates.
        Time.fixedDeltaTime = 60f;
        Engine.Step(3600f);
        Assert.Equal("icon_shop_free", Sprite("shopIcon"));
        // The hour may cross midnight: the new day's rewards page is taken as seen.
        Resolve<DesertWarsDailyRewardModule>().ShowDailyRewards();
        // The main menu shown as an independent screen hides the back button and shows settings. A
        // quest screen shown on top swaps the two.
        _gui.Show<MainMenuScreen>(GuiScreenType.Independent);
        Assert.Equal((false, true), (Shown("backButton"), Shown("settingsButton")));
        _gui.Show<QuestScreen>();
        Assert.Equal((true, false), (Shown("backButton"), Shown("settingsButton")));
    }

    [Fact]
    public void NavigationLevelHintAndChatMarker()
    {
        Boot();
        _gui.Show<QuestScreen>();
        // Back from the quest screen closes it and brings the settings button back.
        Click("backButton");
        Assert.Equal((false, true), (_gui.Get<QuestScreen>().gameObject.activeSelf, Shown("settingsButton")));
        // Back with only the menu open asks to exit, and button A of that box quits. The quit is
        // observed through Application.quitting.
        _bar.BackButton();
        Assert.Equal(("Exit", "ExitFromGameConfirm", "Yes"), Box<GenericMessageBoxScreen>());
        var quit = false;
        Application.quitting += () => quit = true;
        _gui.Get<GenericMessageBoxScreen>().transform.Find("buttonA").GetComponent<Button>().onClick.Invoke();
        Assert.True(quit);

        Click("settingsButton");
        Assert.Equal(_gui.Get<SettingsScreen>(), _gui.TopScreen);
        // The plus button opens the premium shop and records "TopPlusButton" as where the player
        // came from.
        Click("addMoneyButton");
        Assert.Equal((_gui.Get<PremiumShopScreen>(), "TopPlusButton"), (_gui.TopScreen, PremiumShopScreen.CameFrom));
        Click("ratingButton");
        Assert.Equal(("Offline mode", "Please disable offline mode in config", "OK"), Box<MessageBoxScreen>());
        // The level button writes the premium state to the log, then opens the level hint box.
        Assert.Contains("PREMIUM: False 00:00:00", Log(() => Click("levelButton")));
        Assert.Equal(("Level", "levelup_hint", "OK"), Box<GenericMessageBoxScreen>());
        Assert.Contains("UiClick", MasterAudio.Played);

        // The open chat reads its lines; a line to a closed chat marks it unread; so does the bar's return.
        Click("chatButton");
        // The chat client's private OnReceiveMessage delegate is taken by reflection, so a chat
        // line can be delivered without any network.
        var line = (Action<string, string>)typeof(ChatClientLidgren).GetField("OnReceiveMessage", Private).GetValue(Resolve<ChatClientLidgren>());
        line("Bob", "hi");
        Assert.Equal((false, _gui.Get<ChatScreen>()), (Shown("marker"), _gui.TopOverlay));
        _gui.Hide<ChatScreen>();
        line("Bob", "hi");
        Assert.True(Shown("marker"));
        // The marker is hidden by hand. Hiding the bar and showing it again turns the marker back
        // on, so the unread state is held apart from the marker object.
        Part("marker").SetActive(false);
        _gui.Hide<PlayerStatsOverlay>(false);
        _gui.Show<PlayerStatsOverlay>(GuiScreenType.Default);
        Assert.True(Shown("marker"));
    }
}

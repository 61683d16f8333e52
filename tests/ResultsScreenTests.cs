/*
 * Drives the post-battle results screen through the boot scene. Show sets the game mode, loads and
 * steps the scene, and runs an optional setup callback. It then registers a fixed victory through
 * the shared-logic command and runs TaskShowBattleResults, so money, stars and experience change
 * as in play. The helpers find the screen's child parts by name to read text and active flags or
 * to click buttons. Each later Engine.Step advances the screen's timed reveals and animations.
 */
using System;
using System.Linq;
using DesertWars;
using LordaraLib.SharedLogic.Modules;
using LordaraLib.TaskQueueLib;
using LordaraLib.UI;
using S;
using TestPlugins.DesertWars.Protobuff;
using TMPro;
using UnityDI;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Xunit;
using Command = LordaraLib.SharedLogicClient.SharedLogicCommand;

// The results screen the menu opens after a battle, on the boot scene, the result registered as the game does.
public class ResultsScreenTests : SceneTest
{
    static T Resolve<T>() => ContainerHolder.Container.Resolve<T>();
    /// <summary>
    /// Transform.Find returns null for an unknown name, so a misspelt part fails the test with a
    /// null reference rather than a clear assertion.
    /// </summary>
    static T Part<T>(Component root, string part) => root.transform.Find(part).GetComponent<T>();
    static string Text(Component root, string part) => Part<TMP_Text>(root, part).text;
    /// <summary>
    /// activeSelf reads only the part's own flag, so a part under an inactive parent still counts
    /// as shown.
    /// </summary>
    static bool Shown(Component root, string part) => root.transform.Find(part).gameObject.activeSelf;
    static void Click(Component root, string part) => Part<Button>(root, part).onClick.Invoke();
    /// <summary>
    /// False registers the result for a player without premium, so rewards are not doubled.
    /// </summary>
    static void Register(BattleResult result) => Command.BattleResultsModule.RegisterResult(result, false);
    /// <summary>
    /// Every star-earning flag is set; ResultsTests shows each such result adds 4 king chest stars.
    /// </summary>
    static BattleResult AllStars => new BattleResult { Victory = true, MostKills = true, MostPickups = true, MVP = true };

    /// <summary>
    /// The callback runs after boot but before the shown result is registered, so anything it
    /// registers counts as an earlier match.
    /// </summary>
    static ResultsScreen Show(GameMode mode = GameMode.TeamDeathmatch, Action before = null)
    {
        GameModePicker.GameMode = mode;
        BootScene.Load();
        // A zero step lets the loaded scene set up its services before any result is registered.
        Engine.Step(0f);
        before?.Invoke();
        // These values surface as the texts "2" deaths, "5" kills and "3" barrels.
        Register(new BattleResult { Victory = true, MVP = true, Deaths = 2, Destroyed = 5, Collected = 3 });
        new TaskShowBattleResults().Run();
        return Resolve<Gui>().Get<ResultsScreen>();
    }

    // The third finished match: the forced ad plays.
    [Fact]
    public void InitialStateAndForcedAd()
    {
        // Two empty results plus the shown one make three finished matches.
        var screen = Show(GameMode.GrabPoints, () =>
        {
            Register(new BattleResult());
            Register(new BattleResult());
            // Marking the "video" placement ready lets the forced ad start at once.
            Advertisement.ReadyPlacements.Add("video");
        });
        // In GrabPoints mode the cube-mode and pickups parts are active.
        Assert.Equal((screen, true, true, true), (Resolve<Gui>().TopDialog, Advertisement.isShowing, Shown(screen, "isCubeMode"), Shown(screen, "pickups")));
        // The engine has not stepped since Show, so no star or reward row has been revealed yet.
        Assert.DoesNotContain(new[] { "victoryStar", "fragsStar", "pickupsStar", "mvpStar", "crate", "premiumDefaultCrateGo", "premiumCrateGo", "premiumIngameGo",
            "premiumRealGo", "ingameRewardGo", "premiumChestMoneyGo", "premiumAdsCrateGo", "chestMoneyGo", "mvp" }, part => Shown(screen, part));
    }

    // The two stars, then the chest coins' and soft money's rows, 0.4 s apart.
    [Fact]
    public void MatchSummaryAndRevealCascade()
    {
        var screen = Show();
        var texts = new[] { "carName", "weaponName", "upgrade", "upgradeText", "deaths", "kills", "barrels", "ingame", "ingamePremium", "realPremium", "chestMoney",
            "chestMoneyPremium", "adsBtnText", "victoryCount" }.Select(part => Text(screen, part));
        // The money texts match the revenue getters: 100 plain and 200 premium ingame, 1 real with
        // premium, and 10 or 20 chest coins.
        Assert.Equal(new[] { "Buggy_name", "Vulcan_name", "1", "1", "2", "5", "3", "100", "200", "1", "10", "20", "Collect", "Victory 1/3" }, texts);
        Assert.Equal((true, false, true), (Shown(screen, "victory"), Shown(screen, "defeat"), Shown(screen, "mvp")));
        // Select is lazy, so each Engine.Step runs only when Assert.Equal enumerates the counts,
        // in order.
        var shown = new[] { 0f, 0.4f, 0.4f, 0.4f }.Select(dt =>
        {
            Engine.Step(dt);
            return new[] { "victoryStar", "fragsStar", "mvpStar", "chestMoneyGo", "ingameRewardGo" }.Count(part => Shown(screen, part));
        });
        // The zero step already reveals one part, and each 0.4 s step reveals one more; the fifth
        // listed part stays hidden throughout.
        Assert.Equal(new[] { 1, 2, 3, 4 }, shown);
    }

    [Fact]
    public void KingChestProgressAndButton()
    {
        // Two all-star results give 8 stars, and the shown victory with MVP adds 2, for 10.
        var screen = Show(before: () => { Register(AllStars); Register(AllStars); });
        var counters = new[] { 0f, 0.4f }.Select(dt => { Engine.Step(dt); return Text(screen, "kingChestCounter"); });
        // The counter climbs one star per step, from 9 to the total of 10.
        Assert.Equal(new[] { "<color=#74E3E8FF>9</color>/25", "<color=#74E3E8FF>10</color>/25" }, counters);
        // 10 of 25 stars puts the slider at 0.4.
        Assert.Equal((0.4f, false, "Next king chest in 0:00"), (Part<Slider>(screen, "kingChestSlider").value, Shown(screen, "cooldownBlocker"), Text(screen, "cooldownText")));
        // Below 25 stars, the button opens the super chest popup instead of a chest.
        Click(screen, "kingChestButton");
        Assert.True(Resolve<Gui>().Get<SuperChestPopupScreen>().gameObject.activeSelf);

        // Four more all-star results reach the 25 stars the chest needs.
        for (var i = 0; i < 4; i++) Register(AllStars);
        Click(screen, "kingChestButton");
        // A zero step lets the screen refresh the blocker and the cooldown text after opening.
        Engine.Step(0f);
        Assert.Equal((0, true, "Next king chest in 24:00:00"), (Resolve<KingChestModule>().Stars, Shown(screen, "cooldownBlocker"), Text(screen, "cooldownText")));
    }

    // A first victory: one premium star; level 1's bar fills from 0 to 30 of 50.
    [Fact]
    public void PremiumStarsBonusBuyExperienceAndClose()
    {
        var screen = Show();
        // The first step settles the screen, so the earned experience is read before its bar
        // animates.
        Engine.Step(0f);
        var startExp = Text(screen, "earnedExpTxt");
        // The 3 s step runs the fill animation; the next zero step lets the screen show the
        // settled values.
        Engine.Step(3f);
        Engine.Step(0f);
        var stars = Enumerable.Range(0, 3).Select(i => Part<Image>(screen, "PremiumStar" + i).color);
        Assert.Equal(new[] { Resolve<Rarity>().GetRarity(3).Color, Color.gray, Color.gray }, stars);
        // A victory earns 30 experience, and 30 of 50 gives a fill of 0.6; the last-level bar
        // starts at 0.
        Assert.Equal(("/50", "0", "30", 0f, 0.6f), (Text(screen, "expTxt"), startExp, Text(screen, "earnedExpTxt"), Part<Image>(screen, "lastExpSld").fillAmount, Part<Image>(screen, "earnedExpSld").fillAmount));

        // A subscription ending a day from now makes the player premium before the buy event
        // fires.
        Resolve<Purchaser>().Subscription = new SubscriptionInfo("premium_7", DateTime.UtcNow.AddDays(1));
        Resolve<PremiumModule>().OnBuyPremium.Invoke();
        Engine.Step(0f);
        // The premium bonus adds the remaining 100 ingame, taking 1100 to 1200.
        Assert.Equal((1f, 0.3f, false, true, 1200), (Part<CanvasGroup>(screen, "premiumGroup").alpha, Part<CanvasGroup>(screen, "noPremiumGroup").alpha,
            Shown(screen, "getPremiumButton"), Shown(screen, "receiveWithPremiumButton"), Resolve<MoneyModule>().Ingame));
        screen.BuyPremium();
        Assert.True(Resolve<Gui>().Get<PremiumScreen>().gameObject.activeSelf);

        Click(screen, "receiveWithPremiumButton");
        Engine.Step(0f);
        // Unity's overloaded == makes a destroyed screen compare equal to null, so this checks
        // that the screen closed and the results were cleared.
        Assert.True(screen == null && Resolve<BattleResultsModule>().Results == null);
    }

    // A Team Deathmatch that the game server starts and ends, the player's team leading or behind: the victory or defeat screen,
    // then the menu with the results dialog; the league's revenue, the experience and the king chest's stars are given.
    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void AMatchTheServerEndsShowsItsScreenThenTheResultsOverTheMenu(bool won)
    {
        EnterBattle();
        var (money, experience, kingChest) = (Resolve<MoneyModule>(), Resolve<ExperienceModule>(), Resolve<KingChestModule>());
        var before = (money.Ingame, money.ChestCoins, experience.Exp, kingChest.Stars);
        var player = SpawnCar("Buggy", Team.Alpha);
        Engine.Step(0f);
        // The server reports the opponents and starts a one-second countdown.
        ServerSend(new DesertWarsServerMessage { WaitForOpponents = 10, StartCountdown = 1 });
        // Three one-second steps run the countdown to its end.
        for (var i = 0; i < 3; i++) Engine.Step(1f);
        Assert.True(GameModePicker.instance.GameModeObject.MatchStarted);

        // Alpha's score is 3 or 1 against Beta's 2, so the player's team wins or loses.
        var scoreboard = new ScoreboardState { AlphaScore = won ? 3 : 1, BetaScore = 2, Players = { new ScoreboardPlayerState { UnitId = player.UnitId, Team = Team.Alpha, Kills = 3 } } };
        ServerSend(new DesertWarsServerMessage { ScoreboardState = scoreboard, MatchEnd = true });
        var gui = Resolve<Gui>();
        Assert.Equal((won, !won, won), (gui.Get<VictoryScreen>() != null, gui.Get<DefeatScreen>() != null, DarkTonic.MasterAudio.MasterAudio.Played.Contains("Victory")));
        // Five 0.2 s steps, one second in all, let the victory or defeat screen give way to the
        // menu scene.
        for (var i = 0; i < 5; i++) Engine.Step(0.2f);
        var screen = gui.Get<ResultsScreen>();
        Assert.Equal(("Main", true, screen, won, !won), (UnityEngine.SceneManagement.SceneManager.GetActiveScene().name, gui.Get<MainMenuScreen>().gameObject.activeSelf, gui.TopDialog,
            Shown(screen, "victory"), Shown(screen, "defeat")));
        // A win adds 100 ingame, 30 experience and 3 stars; a loss adds 10 experience and 2 stars;
        // both add 10 chest coins.
        Assert.Equal((before.Ingame + (won ? 100 : 0), before.ChestCoins + 10, before.Exp + (won ? 30 : 10), before.Stars + (won ? 3 : 2), true),
            (money.Ingame, money.ChestCoins, experience.Exp, kingChest.Stars, TutorialState().FirstBattleFinished));
    }
}

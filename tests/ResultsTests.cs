/*
 * Exercises the shared-logic rules behind battle results on freshly booted services. These cover
 * money, the premium bonus and chest, the king chest, league honor points, notifications, battle
 * quests and promos. Each test changes state only through Command and reads it back from the
 * resolved modules. Money is read as (ingame, real, chest coins), and the expected sums trace from
 * 1000, 20 and 0 after boot.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LordaraLib.SharedLogic.Modules;
using MessagePack;
using S;
using UnityDI;
using UnityEngine;
using Xunit;
using Command = LordaraLib.SharedLogicClient.SharedLogicCommand;

// The battle results, king chest, league, notification, rate-game and promo rules, on the boot scene's services.
public class ResultsTests : SceneTest
{
    /// <summary>
    /// One zero step after loading lets the scene register its services before they are resolved.
    /// </summary>
    static void Boot()
    {
        BootScene.Load();
        Engine.Step(0f);
    }

    static T Resolve<T>() => ContainerHolder.Container.Resolve<T>();
    /// <summary>
    /// Reads the same clock the modules use, so cooldown checks agree with the test.
    /// </summary>
    static DateTime Now => Resolve<SharedTime>().Now;
    static (int, int, int) Money(MoneyModule money) => (money.Ingame, money.Real, money.ChestCoins);

    [Fact]
    public void BattleResultGivesTheLeaguesRevenueDoubledForPremium()
    {
        Boot();
        var results = Resolve<BattleResultsModule>();
        var money = Resolve<MoneyModule>();
        var victory = new BattleResult { Victory = true };
        Assert.False(TutorialState().FirstBattleFinished);
        // A non-premium victory also marks the tutorial's first battle as finished.
        Command.BattleResultsModule.RegisterResult(victory, false);
        Assert.Equal((victory, 100, 200, 1, 10, 20, true), (results.Results, results.GetBattleRevenueIngame(), results.GetBattleRevenueIngame(true),
            results.GetBattleRevenueReal(), results.GetBattleChestMoneyReward(), results.GetBattleChestMoneyReward(true), TutorialState().FirstBattleFinished));
        // Without premium only 100 ingame and 10 chest coins are paid, though the getters report
        // the premium figures of 200, 1 and 20.
        Assert.Equal((1100, 20, 10), Money(money));

        Command.BattleResultsModule.RegisterResult(new BattleResult { Victory = true }, true);
        // A premium victory pays 200 ingame, 1 real and 20 chest coins.
        Assert.Equal((1300, 21, 30), Money(money));
        Command.BattleResultsModule.RegisterResult(new BattleResult(), true);
        // A premium defeat pays no ingame or real but still 20 chest coins, taking 30 to 50.
        Assert.Equal((0, 0, (1300, 21, 50)), (results.GetBattleRevenueIngame(true), results.GetBattleRevenueReal(), Money(money)));
        Command.BattleResultsModule.CleanResult();
        Assert.Null(results.Results);
    }

    [Fact]
    public void UnfinishedBattleSavedAsMessagePackIsRegisteredButNotKept()
    {
        Boot();
        // The round trip through MessagePack gives the result back in the form a saved battle
        // would have.
        var saved = MessagePackSerializer.Serialize(new BattleResult { BattleStarted = true, Victory = true, MVP = true, Deaths = 3 });
        Command.BattleResultsModule.RegisterUnfinishedBattleResult(MessagePackSerializer.Deserialize<BattleResult>(saved));
        // It pays like a finished non-premium victory: 1000 to 1100 ingame and 10 chest coins.
        Assert.Equal((1100, 20, 10), Money(Resolve<MoneyModule>()));
        // Victory and MVP give 2 king stars; a victory also gives 25 honor points and one premium
        // chest star.
        Assert.Equal((2, 25, 1), (Resolve<KingChestModule>().Stars, Resolve<DesertWarsLeaderboardModule>().HonorPoints, Resolve<BattleResultsModule>().PremiumChestStars));
        // The result is not kept, so no results screen follows.
        Assert.Null(Resolve<BattleResultsModule>().Results);
    }

    // A registered battle, finished or not, counts itself, its kills, a victory and its cubes towards the battle quests and
    // achievements; a count of none (or a quest done, as the career's first battle) shows no progress.
    [Fact]
    public void RegisteredBattlesCountTheBattleQuests()
    {
        Boot();
        var quests = Resolve<LordaraLib.SharedLogicClient.DesertWarsQuestsModule>();
        var progressed = new List<string>();
        // Progress events are recorded in the order they are raised.
        quests.OnQuestCompletedIncrement.Subscribe((id, count) => progressed.Add(id));
        Command.BattleResultsModule.RegisterUnfinishedBattleResult(new BattleResult { Destroyed = 2 });
        Command.BattleResultsModule.RegisterResult(new BattleResult { Victory = true, Destroyed = 1 }, false);
        Assert.Equal(new[] { "c_try_battle", "q_kills", "q_kills", "q_victory" }, progressed);
        // Kills add up across both battles, 2 + 1 = 3, in the quest and in the achievement.
        Assert.Equal((3, 1, 3), (quests.GetQuestStateCopy("q_kills").Completed, quests.GetQuestStateCopy("q_victory").Completed,
            Resolve<AchievementModule>().Achievements["BattleKills"].CurrentProgress));
    }

    [Fact]
    public void PremiumBonusGivesThePremiumPartOfTheShownResultOnce()
    {
        Boot();
        var money = Resolve<MoneyModule>();
        Command.BattleResultsModule.RegisterResult(new BattleResult { Victory = true }, false);
        // Without premium the bonus adds nothing.
        Command.BattleResultsModule.GivePremiumAccountBonus(false);
        Assert.Equal((1100, 20, 10), Money(money));
        Command.BattleResultsModule.GivePremiumAccountBonus(true);
        Command.BattleResultsModule.GivePremiumAccountBonus(true);
        // The first premium call adds the premium part, 100 ingame, 1 real and 10 chest coins; the
        // second adds nothing.
        Assert.Equal((1200, 21, 20), Money(money));
    }

    [Fact]
    public void EveryThirdVictoryGivesAPremiumPlayerTheChest()
    {
        Boot();
        var results = Resolve<BattleResultsModule>();
        var money = Resolve<MoneyModule>();
        var stars = new List<int>();
        foreach (var victory in new[] { true, false, true })
        {
            Command.BattleResultsModule.RegisterResult(new BattleResult { Victory = victory }, true);
            // Victories raise the count and the defeat leaves it unchanged, giving 1, 1, 2.
            stars.Add(results.PremiumChestStars);
        }
        var ingame = money.Ingame;
        Command.BattleResultsModule.RegisterResult(new BattleResult { Victory = true }, true);
        // The chest gives either 500 ingame on top of the 200 revenue, or 5 Jeep tokens.
        Assert.Contains((money.Ingame - ingame, money.Tokens("Jeep")), new[] { (700, 0), (200, 5) });
        Command.BattleResultsModule.RegisterResult(new BattleResult(), true);
        // After the chest-giving victory and one more defeat, the count is back at 0.
        Assert.Equal(new[] { 1, 1, 2, 3, 0 }, stars.Append(3).Append(results.PremiumChestStars));
    }

    [Fact]
    public void KingChestOpensAt25StarsThenCoolsDownWithoutCollecting()
    {
        Boot();
        var kingChest = Resolve<KingChestModule>();
        var cooldowns = new List<long>();
        kingChest.OnKingChestCooldownStarted.Subscribe(cooldowns.Add);
        var allStars = new BattleResult { Victory = true, MostKills = true, MostPickups = true, MVP = true };
        // Six all-star results give 6 × 4 = 24 stars, one short of opening.
        for (var i = 0; i < 6; i++) Command.BattleResultsModule.RegisterResult(allStars, false);
        Assert.Equal((24, false), (kingChest.Stars, kingChest.CanOpen()));
        Assert.Null(Command.KingChestModule.TryOpenChest());

        // The seventh result leaves exactly 25 rather than 28, so the count stops at the chest's
        // limit.
        Command.BattleResultsModule.RegisterResult(allStars, false);
        Assert.True(kingChest.Stars == 25 && kingChest.CanOpen());
        var reward = Command.KingChestModule.TryOpenChest().Single().Id;
        Assert.Contains(reward, new[] { "hard_5", "railgun_5" });
        // Opening resets the stars and starts a one-day cooldown.
        Assert.Equal((0, true, TimeSpan.FromDays(1)), (kingChest.Stars, kingChest.IsInCooldown(Now), kingChest.cooldown));
        // The event carries the cooldown's end time in ticks.
        Assert.Equal(new[] { (Now + TimeSpan.FromDays(1)).Ticks }, cooldowns);
        // During the cooldown a battle adds no stars.
        Command.BattleResultsModule.RegisterResult(allStars, false);
        Assert.Equal(0, kingChest.Stars);

        // A 60 s fixed step keeps the simulated day to 1440 physics steps.
        Time.fixedDeltaTime = 60f;
        Engine.Step(86400f);
        Command.BattleResultsModule.RegisterResult(allStars, false);
        // Once the day has passed, the cooldown is over and an all-star result adds 4 stars again.
        Assert.Equal((4, false, TimeSpan.Zero), (kingChest.Stars, kingChest.IsInCooldown(Now), kingChest.RemainedTimeToAllowStarCollection(Now)));
    }

    [Fact]
    public void HonorPointsOfVictoriesRaiseTheLeagueAndQueueItsNotification()
    {
        Boot();
        var leaderboard = Resolve<DesertWarsLeaderboardModule>();
        var notifications = Resolve<NotificationModule>();
        var changes = 0;
        leaderboard.OnHonorPointsChanged.Subscribe(() => changes++);
        for (var i = 0; i < 3; i++) Command.BattleResultsModule.RegisterResult(new BattleResult { Victory = true }, false);
        Command.BattleResultsModule.RegisterResult(new BattleResult(), false);
        // Three victories at 25 points give 75; the defeat adds none and raises no change event.
        Assert.Equal((75, "league_bronze", 3, 0), (leaderboard.HonorPoints, leaderboard.League.Id, changes, notifications.GetNotificationCount()));

        // The fourth victory reaches 100, the silver league's minimum.
        Command.BattleResultsModule.RegisterResult(new BattleResult { Victory = true }, false);
        var league = leaderboard.League;
        Assert.Equal(("league_silver", 100f, 300f, "league_gold"), (league.Id, leaderboard.GetMinHonorPointsForLeague(league), leaderboard.GetMaxHonorPointForLeague(league), leaderboard.GetNextLeague(league).Id));
        // GetNotification only peeks, so calling it twice reads the same queued notification.
        Assert.Equal((NotificationType.NextLeague, "league_bronze"), (notifications.GetNotification().Type, notifications.GetNotification().ContentId));
        Command.BattleResultsModule.RegisterResult(new BattleResult { Victory = true }, false);
        // In silver a victory earns 150 ingame instead of bronze's 100.
        Assert.Equal(150, Resolve<BattleResultsModule>().GetBattleRevenueIngame());
        // Gold's next league is gold itself, so GetNextLeague stops at the last league.
        Assert.Equal("league_gold", leaderboard.GetNextLeague(leaderboard.GetNextLeague(league)).Id);
    }

    [Fact]
    public void NotificationsAreShownInTheOrderAdded()
    {
        Boot();
        var notifications = Resolve<NotificationModule>();
        Command.NotificationModule.AddNotification(new NotificationContainer { Type = NotificationType.ItemUnlocked, ContentId = "Jeep" });
        Command.NotificationModule.AddNotification(new NotificationContainer { Type = NotificationType.Levelup, ContentAmount = 2 });
        Assert.Equal((2, "Jeep"), (notifications.GetNotificationCount(), notifications.GetNotification().ContentId));
        // Removing drops the oldest notification, first in, first out.
        Command.NotificationModule.RemoveNotification();
        Assert.Equal((1, NotificationType.Levelup), (notifications.GetNotificationCount(), notifications.GetNotification().Type));
    }

    [Fact]
    public void PromoGivesTheRewardOrChestItsFunctionNames()
    {
        Boot();
        var money = Resolve<MoneyModule>();
        Command.PromoModule.UsePromo("GIFT", "reward", "hard_5");
        Command.PromoModule.UsePromo("GIFT", "unknown", "hard_5");
        // The reward function's hard_5 adds 5 real, 20 to 25; the second GIFT call, with an
        // unknown function, adds nothing.
        Assert.Equal(25, money.Real);
        Command.PromoModule.UsePromo("CROWN", "chest", "chest_crown");
        // The crown chest gives either 5 real or 5 RailGun tokens.
        Assert.Contains((money.Real, money.Tokens("RailGun")), new[] { (30, 0), (25, 5) });
    }
}

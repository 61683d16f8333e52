/*
 * Drives the chest, shop, daily reward and reminder modules through shared-logic commands and
 * reads their getters against SharedTime.Now. Engine.Step moves game time on by hours or days so
 * that timers run out. The tests cover opening times in the chest slots, the price of opening now,
 * ad time cuts, the battle chest roll and its daily price reset, buying a chest, daily and weekly
 * rewards, the token shop, and the push reminders each action schedules with a delay in seconds. A
 * fresh player starts with 1000 soft and 20 hard money, and several of the numbers below count
 * from those amounts.
 */
using System;
using System.Linq;
using LordaraLib.SharedLogic;
using LordaraLib.SharedLogic.Modules;
using UnityDI;
using UnityEngine;
using Xunit;
using Command = LordaraLib.SharedLogicClient.SharedLogicCommand;

// The chest slots, chest shop, battle chest roulette, daily rewards and token shop rules, on the boot scene's services.
public class ChestTests : SceneTest
{
    ChestSlotsModule _slots;
    MoneyModule _money;

    void Boot()
    {
        BootScene.Load();
        Engine.Step(0f);
        _slots = Resolve<ChestSlotsModule>();
        _money = Resolve<MoneyModule>();
        // A large fixed step, because these tests move time by hours or days in a single step.
        Time.fixedDeltaTime = 60f;
    }

    static T Resolve<T>() => ContainerHolder.Container.Resolve<T>();
    static DateTime Now => Resolve<SharedTime>().Now;

    // The new player's slot 0 holds the free chest (3600 s); slot 1 is given the golden one (10800 s, 30 to open now).
    void GiveGoldenChest() => _slots.GetChestSlotsInfo()[1] = new ChestSlotInfo { HasChest = true, ChestTag = "chest_golden" };

    [Fact]
    public void ChestOpensOneAtATimeAfterItsTimeWhichPremiumShortens()
    {
        Boot();
        GiveGoldenChest();
        var changes = 0;
        _slots.OnSlotsChanged.Subscribe(() => changes++);
        // Premium cuts the 3600 s opening time to 2880 s, which is 80%.
        Assert.Equal((3600d, 2880d, false), (_slots.RemainingToOpenTime(0, Now, false).TotalSeconds, _slots.RemainingToOpenTime(0, Now, true).TotalSeconds, _slots.IsAnyOpeningChests(Now)));

        Command.ChestSlotsModule.StartOpeningChest(0);
        Command.ChestSlotsModule.StartOpeningChest(1);
        // Only one chest opens at a time: the second start is refused, and OnSlotsChanged fires
        // once.
        Assert.Equal((true, false, 1), (_slots.GetSlotInfo(0).IsOpening, _slots.GetSlotInfo(1).IsOpening, changes));
        Assert.Equal(Now.AddSeconds(3600).Ticks, _slots.GetSlotInfo(0).OpenEndTimeStamp);
        Assert.Null(Command.ChestSlotsModule.TryOpenChest(0, false));

        Engine.Step(2880f);
        Assert.Null(Command.ChestSlotsModule.TryOpenChest(0, false));
        // At 2880 s only premium can open the chest, which yields one reward and empties the slot.
        Assert.Single(Command.ChestSlotsModule.TryOpenChest(0, true));
        Assert.Equal((false, 2), (_slots.GetSlotInfo(0).HasChest, changes));
    }

    [Fact]
    public void InstantOpenCostsThePartOfTheTimeLeftOrFails()
    {
        Boot();
        GiveGoldenChest();
        var failed = 0;
        _slots.OnFailedToReduceTimeByMoney.Subscribe(() => failed++);
        // The price for opening the golden chest now is 30, or 24 with premium (80% again).
        Assert.Equal((30, 24), (_slots.GetPriceForReducingByMoney(1, Now, false), _slots.GetPriceForReducingByMoney(1, Now, true)));

        Assert.Null(Command.ChestSlotsModule.TryInstantOpenAndGiveRewardsFromChest(1, false));
        // With 20 hard money the open fails, the failure event fires once, and nothing is spent or
        // removed.
        Assert.Equal((1, 20, true), (failed, _money.Real, _slots.GetSlotInfo(1).HasChest));
        _money.AddReal(4);
        Assert.NotNull(Command.ChestSlotsModule.TryInstantOpenAndGiveRewardsFromChest(1, true));
        // Four more bring the player to exactly the premium price of 24, leaving 0.
        Assert.Equal((1, false, 0), (failed, _slots.GetSlotInfo(1).HasChest, _money.Real));
    }

    [Fact]
    public void AdTakesHalfAnHourOffTheOpeningChestOnceAnHour()
    {
        Boot();
        Command.ChestSlotsModule.StartOpeningChest(0);
        Command.ChestSlotsModule.ReduceTimeByAd(0);
        Command.ChestSlotsModule.ReduceTimeByAd(0);
        // A second ad in the same hour is refused, so only one half-hour comes off: 3600 - 1800 =
        // 1800 s.
        Assert.Equal((1800d, false), (_slots.RemainingToOpenTime(0, Now, false).TotalSeconds, _slots.AdReduceAvailable(Now)));
        Engine.Step(3600f);
        Assert.True(_slots.AdReduceAvailable(Now));
        Assert.False(_slots.IsAnyOpeningChests(Now));
    }

    [Fact]
    public void BattleChestRollsDearerUntilThePriceResetsWhenTheDayEnds()
    {
        Boot();
        Command.ChestSlotsModule.ResetPrice();
        // Before the day ends, the reset does nothing; the time left runs to midnight, and there
        // are no coins to roll with.
        Assert.Equal((false, Now.Date.AddDays(1) - Now, false), (_slots.CanResetPrice(Now), _slots.RemainTime(Now), _slots.CanRollForChest()));
        Assert.Null(Command.ChestSlotsModule.RollForChest());

        var opened = 0;
        _slots.OnChestOpened.Subscribe(() => opened++);
        _money.GiveReward(Resolve<Definitions>().ChestsRewardDefDict["chest_coins_20"], 5);
        Assert.Equal((30, "battle_crate"), (_slots.GetCurrentChestPrice(), _slots.GetCurrentChestTag()));
        Assert.Single(Command.ChestSlotsModule.RollForChest());
        Assert.NotNull(Command.ChestSlotsModule.RollForChest());
        // Two rolls leave the price at 120 and the chest to win at golden, with no roll possible
        // and two opened events.
        Assert.Equal((10, 120, "chest_golden", false, 2), (_money.ChestCoins, _slots.GetCurrentChestPrice(), _slots.GetCurrentChestTag(), _slots.CanRollForChest(), opened));

        // The menu resets the price on its next second once it can, or this does.
        Engine.Step(86400f);
        Command.ChestSlotsModule.ResetPrice();
        // After a day the reset brings the price back to 30.
        Assert.Equal(30, _slots.GetCurrentChestPrice());
    }

    [Fact]
    public void ShopChestIsBoughtForItsOpenNowPrice()
    {
        Boot();
        Assert.Null(Command.DesertWarsChestModule.BuyChestByTag("chest_golden"));
        _money.AddReal(10);
        // 20 hard money is not enough; adding 10 makes 30, the same as the golden chest's price
        // for opening now, and leaves 0.
        Assert.Single(Command.DesertWarsChestModule.BuyChestByTag("chest_golden"));
        Assert.Equal(0, _money.Real);
    }

    [Fact]
    public void DailyRewardIsADayOfTheWeekClaimedOnceADay()
    {
        Boot();
        var daily = Resolve<DesertWarsDailyRewardModule>();
        var events = "";
        daily.OnNextDay.Subscribe(() => events += "d");
        daily.OnNextWeek.Subscribe(() => events += "W");
        daily.OnClaimChest.Subscribe((chest, rewards) => events += chest.Tag + rewards.Count);
        // The boot's menu opened the quest screen on the day's page, so it does not open by itself again today.
        Assert.False(daily.IsShowDailyRewardsPage(Now));

        Assert.Equal("soft_100", Command.DesertWarsDailyRewardModule.ClaimRewards().Id);
        Assert.Null(Command.DesertWarsDailyRewardModule.ClaimRewards());
        // The first day gives soft_100 (1000 to 1100); a second claim the same day gets null, and
        // the cooldown runs to midnight.
        Assert.Equal((1100, 1, true, Now.Date.AddDays(1) - Now), (_money.Ingame, daily.CurrentDay, daily.IsInCooldown(Now), daily.cooldown));
        for (var day = 1; day < 7; day++)
        {
            Engine.Step(86400f);
            Command.DesertWarsDailyRewardModule.ClaimRewards();
        }
        // Six new days add six "d"s, two days also claim a chest with one reward, and the seventh
        // day wraps CurrentDay to 0 with "W".
        Assert.Equal(("ddddchest_free1dchest_golden1dW", 0, 1), (events, daily.CurrentDay, daily.CurrentWeek));
    }

    [Fact]
    public void TokenShopPicksThreeCardsADayEachBoughtOnce()
    {
        Boot();
        var shop = Resolve<TokenShopModule>();
        var refreshed = 0;
        shop.OnTokenShopRefreshed.Subscribe(() => refreshed++);
        Command.TokenShopModule.RefreshShop();
        Command.TokenShopModule.RefreshShop();
        var cards = Enumerable.Range(0, 3).Select(slot => shop.GetItemInSlot(slot).ItemDefId).ToList();
        // The second refresh on the same day does nothing; the three slots hold different cards,
        // and the new stock is unseen.
        Assert.Equal((3, 1, false, false), (cards.Distinct().Count(), refreshed, shop.CanRefresh(Now), shop.IsSeenAfterRefresh()));
        Assert.Equal(Now.Date.AddDays(1) - Now, shop.RemainingTime(Now));
        Command.TokenShopModule.SetSeen();
        Assert.True(shop.IsSeenAfterRefresh());

        var def = Resolve<Definitions>().TokenShopItemDefDict[cards[0]];
        var tokens = _money.Tokens(def.ItemId);
        Command.TokenShopModule.BuyCardInSlot(0);
        Command.TokenShopModule.BuyCardInSlot(0);
        // The amount spent is worked out from the 1000 soft or 20 hard the player starts with.
        var spent = def.Currency == MoneyType.Soft ? 1000 - _money.Ingame : 20 - _money.Real;
        // A second buy of the same slot is refused, and the purchase raises the refresh event once
        // more, which gives 2.
        Assert.Equal((def.Price, tokens + def.Amount, true, 2), (spent, _money.Tokens(def.ItemId), shop.GetItemInSlot(0).IsBought, refreshed));

        Engine.Step(86400f);
        Command.TokenShopModule.RefreshShop();
        // The next day's refresh clears both the bought flags and the seen flag.
        Assert.Equal((false, false), (shop.GetItemInSlot(0).IsBought, shop.IsSeenAfterRefresh()));
    }

    /// <summary>
    /// Formats each scheduled reminder as its key and its delay in seconds.
    /// </summary>
    static string Reminders => string.Join(", ", Resolve<NotificationsTracker>().Scheduled.Select(reminder => reminder.Key + " " + reminder.Value));

    [Fact]
    public void RemindersFollowUpgradesChestsQuestsAndTheKingChest()
    {
        Boot();
        Assert.Equal("pn_plr_not_active 86400", Reminders);
        _money.AddTokens("Buggy", 15);
        Command.UpgradesModule.BuyUpgrade("Buggy_1");
        Command.ChestSlotsModule.StartOpeningChest(0);
        Command.ChestSlotsModule.ReduceTimeByAd(0);
        Command.ChestSlotsModule.ResetPrice();
        _money.AddChestCoins(30);
        Command.ChestSlotsModule.RollForChest();
        var quests = Resolve<LordaraLib.SharedLogicClient.DesertWarsQuestsModule>();
        quests.QuestCooldownStarted.Invoke(120);
        quests.QuestCooldownStarted.Invoke(30);
        Resolve<KingChestModule>().AddStars(25);
        Command.KingChestModule.TryOpenChest();
        // Most delays are 5 s past their event: the container at 3600 - 1800 + 5, and the quest at
        // the 120 s cooldown + 5, the later 30 s cooldown not replacing it. The price reset is set
        // for exactly midnight.
        Assert.Equal("pn_plr_not_active 86400, pn_car_upgrade_finished 65, pn_container_opened 1805, pn_chest_price_reset " + (int)(Now.Date.AddDays(1) - Now).TotalSeconds +
            ", pn_new_quest_available 125, pn_king_chest_star_collection_available 86400", Reminders);

        // The upgrade is done and the chest opened: their reminders go.
        Engine.Step(3600f);
        Command.ChestSlotsModule.TryOpenChest(0, false);
        Assert.DoesNotContain("pn_car_upgrade_finished", Reminders);
        Assert.DoesNotContain("pn_container_opened", Reminders);
    }

    [Fact]
    public void AdRewardsRemindWhenTheirCooldownIsOver()
    {
        Boot();
        Command.FreeStuffModule.GiveAdsChestToPlayer("chest_golden");
        Command.FreeStuffModule.GiveAdsHardToPlayer("hard_free");
        Command.FreeStuffModule.GiveAdsSoftToPlayer("soft_free");
        Resolve<FreeStuffModule>().OnAdsStuffClaimed.Invoke((FreeStuffModule.CooldownTypes)3);
        // The ad reward reminders come 5 s after their 14400, 7200 and 3600 s cooldowns.
        Assert.Equal("pn_plr_not_active 86400, pn_ads_chest_available 14405, pn_ads_hc_available 7205, pn_ads_sc_available 3605", Reminders);
    }

    [Fact]
    public void SuperChestPopupShowsTheStarsAndClosesByEitherButton()
    {
        Boot();
        Command.BattleResultsModule.RegisterResult(new S.BattleResult { Victory = true, MVP = true }, false);
        var gui = Resolve<LordaraLib.UI.Gui>();
        var popup = gui.Show<DesertWars.SuperChestPopupScreen>();
        // After one MVP victory the popup shows the super chest's stars as 2 of 25.
        Assert.Equal("<color=#74E3E8FF>2</color>/25", popup.transform.Find("progressText").GetComponent<TMPro.TMP_Text>().text);
        popup.transform.Find("closeButton").GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
        Assert.False(popup.gameObject.activeSelf);
        gui.Show<DesertWars.SuperChestPopupScreen>();
        // The tap-anywhere button closes the popup just as the close button does.
        popup.transform.Find("closeOnTapAnywhere").GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
        Assert.False(popup.gameObject.activeSelf);
    }
}

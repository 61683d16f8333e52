/*
 * Checks the definitions and the shared-logic modules of a new player's profile right after the
 * boot scene loads. State changes go through SharedLogicCommand, while modules are read directly
 * and report through their events; Engine.Step advances shared time for timed upgrades. The
 * starting profile traced through the assertions holds 1000 soft money, 20 real money and 5 Buggy
 * tokens, with the Buggy as the active car and the Vulcan as its weapon.
 */
using System;
using System.Collections.Generic;
using DesertWars;
using LordaraLib.SharedLogic;
using LordaraLib.SharedLogic.Modules;
using LordaraLib.SharedLogicClient;
using UnityDI;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

// The definitions and the shared-logic modules of the new player's profile, as the boot registers them.
public class SharedLogicTests : SceneTest
{
    /// <summary>
    /// xUnit creates a new instance for each test, so every test starts from a freshly loaded scene
    /// and profile.
    /// </summary>
    public SharedLogicTests()
    {
        BootScene.Load();
    }

    static T Resolve<T>() => ContainerHolder.Container.Resolve<T>();

    [Fact]
    public void DefinitionsContainerHoldsTheDefinitionsWithTheirLookupsAndTheLocalization()
    {
        var container = Resolve<DefinitionsContainer>();
        // The registered Definitions is the container's own object, and each lookup dictionary
        // points at the same objects as the lists, for example CarDefs[1] is the Jeep.
        Assert.Same(container.Defs, Resolve<Definitions>());
        Assert.Same(container.Defs.CarDefs[1], container.Defs.CarDefDict["Jeep"]);
        Assert.Same(container.Defs.WeaponUpgradeDefs[2], container.Defs.WeaponUpgradeDefDict["RailGun_0"]);
        // A localization entry is reachable both raw from the container and by key through
        // LocalizationData.Get.
        Assert.Equal("{0:0.0} mi", container.LocalizationDefContainer.LocalizationDef[0].en_US);
        Assert.Equal("{0:0.0} mi", Resolve<LocalizationData>().Get("distance_in_miles"));
    }

    [Fact]
    public void CarsUnlockWithTheirFirstLevelsTokensAndOnlyUnlockedCarsAreDriven()
    {
        var cars = Resolve<CarsModule>();
        var money = Resolve<MoneyModule>();
        var log = new List<string>();
        cars.OnUnlockStarted.Subscribe(id => log.Add("started " + id));
        cars.OnUnlockCompleted.Subscribe(id => log.Add("completed " + id));
        cars.OnCarChanged.Subscribe(id => log.Add("car " + id));

        // Unlocking the Jeep needs 40 tokens. With 39 the unlock and the switch are ignored, the
        // active car stays the Buggy and no tokens are spent.
        money.AddTokens("Jeep", 39);
        Assert.False(cars.IsReadyToUnlock("Jeep"));
        SharedLogicCommand.CarsModule.UnlockCar("Jeep");
        SharedLogicCommand.CarsModule.SetActiveCar("Jeep");
        Assert.Equal(("Buggy", 39), (cars.ActiveCarId, money.Tokens("Jeep")));

        // The 40th token makes the Jeep ready. The unlock fires started and then completed, the
        // switch fires the car change, and all 40 tokens are spent.
        money.AddTokens("Jeep", 1);
        Assert.Equal(new[] { "Jeep" }, cars.HasCarReadyForUnlock());
        SharedLogicCommand.CarsModule.UnlockCar("Jeep");
        SharedLogicCommand.CarsModule.SetActiveCar("Jeep");
        Assert.Equal(new[] { "started Jeep", "completed Jeep", "car Jeep" }, log);
        // A newly unlocked car comes with its first upgrade installed, the next one offered and
        // its main weapon set.
        Assert.Equal((0, "Jeep_0", "Jeep_1", "Vulcan"), (money.Tokens("Jeep"), cars.CurrentCarUpgrade.Id, cars.GetNextOrLastUpgrade("Jeep").Id, cars.GetMainWeaponIdbyCarId("Jeep")));
        Assert.Empty(cars.HasCarReadyForUnlock());
    }

    [Fact]
    public void WeaponsUnlockAndGoOnTheActiveCar()
    {
        var cars = Resolve<CarsModule>();
        var weapons = Resolve<WeaponsModule>();
        string changed = null;
        cars.OnWeaponChanged.Subscribe(id => changed = id);
        // Equipping a locked weapon changes nothing and raises no event.
        SharedLogicCommand.CarsModule.SetActiveWeapon("RailGun");
        Assert.Equal(("Vulcan", null), (cars.CurrentMainWeapon.Id, changed));

        // 30 tokens unlock the RailGun. Equipping it replaces the Vulcan on the active car and
        // raises the change with its id.
        Resolve<MoneyModule>().AddTokens("RailGun", 30);
        SharedLogicCommand.WeaponsModule.UnlockWeapon("RailGun");
        SharedLogicCommand.CarsModule.SetActiveWeapon("RailGun");
        Assert.Equal(("RailGun", "RailGun", true, false), (changed, cars.CurrentMainWeapon.Id, cars.IsWeaponEquippedOnCurrentCar("RailGun"), cars.IsWeaponEquippedOnCurrentCar("Vulcan")));
        var clone = cars.ActiveCarClone;
        Assert.Equal(("Buggy", "Buggy_0", "RailGun", "RailGun_0"), (clone.CarId, clone.UpgradeId, clone.MainWeaponId, clone.MainWeaponUpgradeId));
        // The clone is a copy: changing its weapon leaves the module's car on the RailGun.
        clone.MainWeaponId = "Vulcan";
        Assert.Equal("RailGun", cars.CurrentWeaponUpgrade.ItemId);
        Assert.Equal(weapons.GetDefById("RailGun"), cars.CurrentMainWeapon);
    }

    [Fact]
    public void AnUpgradeSpendsTokensAndSoftMoneyAndIsInstalledWhenItsTimeIsOver()
    {
        var upgrades = Resolve<UpgradesModule>();
        var money = Resolve<MoneyModule>();
        var cars = Resolve<CarsModule>();
        var log = new List<string>();
        upgrades.OnUpgradeStarted.Subscribe(info => log.Add("started " + info.Def.Id));
        upgrades.OnUpgradeConflict.Subscribe(info => log.Add("conflict " + info.Def.Id));
        upgrades.OnUpgradeFinished.Subscribe(info => log.Add("finished " + info.Def.Id));
        // 5 + 15 = 20 Buggy tokens is enough to make the car ready for an upgrade.
        money.AddTokens("Buggy", 15);
        money.AddTokens("Vulcan", 20);
        Assert.True(cars.HasCarReadyForUpgrade());

        // Buying Buggy_2 before Buggy_1 starts nothing.
        SharedLogicCommand.UpgradesModule.BuyUpgrade("Buggy_2");
        Assert.Null(upgrades.CurrentUpgrade);
        SharedLogicCommand.UpgradesModule.BuyUpgrade("Buggy_1");
        // Buggy_1 takes 20 tokens and 500 soft money (1000 → 500). Vulcan_1, bought while Buggy_1
        // runs, only raises a conflict and its tokens stay at 20.
        SharedLogicCommand.UpgradesModule.BuyUpgrade("Vulcan_1");
        Assert.Equal(("Buggy_1", 0, 500, 20), (upgrades.CurrentUpgrade.Value.Def.Id, money.Tokens("Buggy"), money.Ingame, money.Tokens("Vulcan")));
        // The installed upgrade stays Buggy_0 until the time has passed.
        Assert.Equal("Buggy_0", cars.GetUpgrade("Buggy").Id);

        // At 59.5 s the speed-up costs 1. One second later the upgrade has finished, is installed
        // and no longer counts as current.
        Engine.Step(59.5f);
        Assert.Equal(1, upgrades.GetPriceForReducingByMoney(Resolve<SharedTime>().Now));
        Engine.Step(1f);
        Assert.Equal(new[] { "started Buggy_1", "conflict Vulcan_1", "finished Buggy_1" }, log);
        Assert.Equal(("Buggy_1", "Buggy_2", false), (cars.GetUpgrade("Buggy").Id, cars.GetNextOrLastUpgrade("Buggy").Id, cars.IsLastUpgradeInstalled("Buggy")));
        Assert.Null(upgrades.CurrentUpgrade);
        // With no upgrade running, the remaining time is zero.
        Assert.Equal(TimeSpan.Zero, upgrades.RemainUpgradeTime(Resolve<SharedTime>().Now));
    }

    [Fact]
    public void AnUpgradeShortOfSoftMoneyIsNotStartedAndOneSpedUpIsInstalledAtOnce()
    {
        var upgrades = Resolve<UpgradesModule>();
        var money = Resolve<MoneyModule>();
        var weapons = Resolve<WeaponsModule>();
        (string, MoneyType, int) outOfMoney = default;
        money.OnOutOfMoney.Subscribe((id, type, shortage) => outOfMoney = (id, type, shortage));
        money.AddTokens("Buggy", 15);
        // 1000 - 700 leaves 300 soft money, 200 short of the 500 that Buggy_1 needs.
        money.AddIngame(-700);
        SharedLogicCommand.UpgradesModule.BuyUpgrade("Buggy_1");
        // The refused purchase reports the item, the soft money type and the shortage of 200. It
        // spends neither the 20 tokens nor the 300 soft money.
        Assert.Equal((("Buggy", MoneyType.Soft, 200), 20, 300), (outOfMoney, money.Tokens("Buggy"), money.Ingame));
        Assert.Null(upgrades.CurrentUpgrade);

        money.AddTokens("Vulcan", 20);
        money.AddIngame(200);
        SharedLogicCommand.UpgradesModule.BuyUpgrade("Vulcan_1");
        // Half a second into Vulcan_1, a speed-up costs 1 real money (20 → 19) and installs the
        // upgrade at once.
        Engine.Step(0.5f);
        SharedLogicCommand.UpgradesModule.SpeedUpUpgrade();
        Assert.Equal(("Vulcan_1", 19, true), (weapons.GetUpgrade("Vulcan").Id, money.Real, weapons.IsLastUpgradeInstalled("Vulcan")));
        // Vulcan_1 is the last upgrade, so the next-or-last upgrade is Vulcan_1 itself.
        Assert.Equal("Vulcan_1", weapons.GetNextOrLastUpgrade("Vulcan").Id);
        Assert.Null(upgrades.CurrentUpgrade);
    }

    [Fact]
    public void MoneyIsSpentOnlyWhenThereIsEnoughAndSoftPacksAreBoughtWithPremium()
    {
        var money = Resolve<MoneyModule>();
        var log = new List<string>();
        money.OnOutOfMoney.Subscribe((id, type, shortage) => log.Add(type + " " + shortage));
        Action realChanged = () => log.Add("real");
        money.OnRealChanged.Subscribe(realChanged);
        // Spending 1 succeeds and raises OnRealChanged. Asking 20 of the remaining 19 fails and
        // reports a Premium shortage of 1.
        Assert.True(SharedLogicCommand.MoneyModule.TryToSpend(0, 1));
        Assert.False(SharedLogicCommand.MoneyModule.TryToSpend(0, 20));
        money.OnRealChanged.Unsubscribe(realChanged);
        // The pack costs 10 real money (19 → 9) and adds 1200 soft money (1000 → 2200). The
        // handler was removed first, so no second "real" entry is logged.
        SharedLogicCommand.MoneyModule.BuySoftPack("soft_pack_1000");
        Assert.Equal(new[] { "real", "Premium 1" }, log);
        Assert.Equal((9, 2200), (money.Real, money.Ingame));
    }

    [Fact]
    public void TheStoreSellsNothingAndOnlyATestSetsASubscription()
    {
        var purchaser = Resolve<Purchaser>();
        Assert.True(purchaser.IsInitialized());
        Assert.Equal("1.98 USD", purchaser.GetPriceString("buggy_tokens_10", 2m));
        // The purchase adds nothing: real money stays at 20.
        purchaser.BuyProductID("hard_100");
        Assert.Equal(20, Resolve<MoneyModule>().Real);
        Assert.False(purchaser.IsAnySubscriptionActive());
        Assert.Null(purchaser.GetActiveSubscriptionInfo());
        // A subscription counts as active only while its expiry is still ahead of the current UTC
        // time.
        purchaser.Subscription = new SubscriptionInfo("premium_week", DateTime.UtcNow.AddDays(1));
        Assert.Equal("premium_week", purchaser.GetActiveSubscriptionInfo().getProductId());
        purchaser.Subscription = new SubscriptionInfo("premium_week", DateTime.UtcNow.AddDays(-1));
        Assert.False(purchaser.IsAnySubscriptionActive());
    }

    [Fact]
    public void TheProfileCountsSessionsAndStartedMatches()
    {
        var statistics = Resolve<GameStatisticsModule>();
        SharedLogicCommand.GameStatisticsModule.AddStartedGames();
        // One started game gives 1 session, 1 started match and 0 total matches.
        Assert.Equal((1, 1, 0), (statistics.GetTotalSessions(), statistics.GetStartedMatches(), statistics.GetTotalMatches()));
    }
}

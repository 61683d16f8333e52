/*
 * Drives the garage's weapon picker, the upgrade popup and the unlock notices through the booted
 * scene, and checks them by the text and visibility of named child objects. Every test calls Boot
 * first. Boot loads the boot scene, steps the engine once, takes the Gui and money module from the
 * container and adds a RailGun offer to the definitions. ShowWeapons needs Boot to have run,
 * because it puts the two show cars into SetupCarScreen's static fields before the picker opens.
 * Shown lists which parts are active, Notices drains the notification queue, and Dialog reads the
 * message box and then dismisses it.
 */
using System.Linq;
using AlteDex;
using DesertWars;
using LordaraLib.SharedLogic;
using LordaraLib.SharedLogic.Modules;
using LordaraLib.UI;
using TMPro;
using UnityDI;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Command = LordaraLib.SharedLogicClient.SharedLogicCommand;

// The weapon picker and the upgrade screen, shown by the boot's Gui over the menu's show cars, and the unlock notices.
public class UpgradeTests : SceneTest
{
    /// <summary>
    /// Set by Boot and null until it runs, so every test calls Boot before anything that uses them.
    /// </summary>
    Gui _gui;
    MoneyModule _money;

    void Boot()
    {
        BootScene.Load();
        Engine.Step(0f);
        _gui = Resolve<Gui>();
        _money = Resolve<MoneyModule>();
        // The RailGun's offer of the weapons kind, as the definitions would hold it.
        var defs = Resolve<LordaraLib.SharedLogic.Definitions>();
        defs.OfferDefDict["offer_railgun"] = new OfferDef { Id = "offer_railgun", ItemId = "RailGun", OfferType = OfferType.WeaponsRestricted, BannerName = "offer_railgun_banner",
            BankId = "offer_starter", Discount = 30, DurationHours = 24, RewardIds = { "railgun_5" } };
        // The offer goes into the list as well as the dictionary, so a lookup by id finds it and
        // so does a walk over all offers; the picker test expects its banner name once offers are
        // updated.
        defs.OfferDefs.Add(defs.OfferDefDict["offer_railgun"]);
    }

    /// <summary>
    /// Every module comes from the one container that the boot scene fills, so Resolve only works
    /// after BootScene.Load.
    /// </summary>
    static T Resolve<T>() => ContainerHolder.Container.Resolve<T>();
    /// <summary>
    /// The part is a child path such as "upgradeButton/label"; a missing part makes Find return
    /// null, and the call then fails with a null reference instead of returning empty text.
    /// </summary>
    static string Text(Component root, string part) => root.transform.Find(part).GetComponent<TMP_Text>().text;
    /// <summary>
    /// Keeps the order of the given parts and drops the inactive ones, so one expected string like
    /// "upgradeReanyAnim specialGO" fixes which parts show and which stay hidden; activeSelf
    /// ignores whether the parents are active.
    /// </summary>
    static string Shown(Component root, params string[] parts) => string.Join(" ", parts.Where(part => root.transform.Find(part).gameObject.activeSelf));
    /// <summary>
    /// Tests compare this instance's name, which Unity gives the "(Clone)" suffix when it
    /// instantiates a prefab.
    /// </summary>
    static GameObject Model(BodyChanger car) => car.GetComponentInChildren<F3DWeaponView>().CurrentWeaponInstance;
    /// <summary>
    /// Cards come in hierarchy order, which the first test pins as Vulcan, RailGun, ShotGun, so
    /// index 0 and index 1 stand for those two weapons.
    /// </summary>
    static ItemView[] Cards(Component screen) => screen.transform.Find("container").GetComponentsInChildren<ItemView>();

    // The garage's gun button, over the show cars as the menu's loader places them: body, weapon mount, gun with its models.
    WeaponSelectScreen ShowWeapons()
    {
        // Each name is also the name of a static field on SetupCarScreen, which the reflection
        // call at the end of the loop fills.
        foreach (var name in new[] { "GarageCar", "CurrentCar" })
        {
            var car = new GameObject(name).AddComponent<BodyChanger>();
            car._weaponRight = BootScene.Child("weaponRight", car.transform).transform;
            // The mount sits one unit up so the selection test can find the garage camera at
            // Vector3.up.
            car._weaponRight.position = Vector3.up;
            var gun = BootScene.Child("Turret", car.transform).AddComponent<F3DFXController>();
            gun.enabled = false;
            gun._view = gun.gameObject.AddComponent<F3DWeaponView>();
            gun._view.Presets = new[] { F3DFXType.Vulcan, F3DFXType.RailGun }.Select(type => new F3DWeaponPreset { Type = type, Prefab = Engine.CreatePrefab(type + "") }).ToList();
            // Nests a "pitch" object under a "yaw" object inside each preset prefab.
            gun._view.Presets.ForEach(preset => BootScene.Child("pitch", BootScene.Child("yaw", preset.Prefab.transform).transform));
            // The fields are static, so the target is null; they stay set for the later reads of
            // SetupCarScreen.GarageCar and CurrentCar.
            typeof(SetupCarScreen).GetField(name).SetValue(null, car);
        }
        var screen = _gui.Show<WeaponSelectScreen>(GuiScreenType.Child, false);
        // One zero-length step lets the screen's start-up code run before the test reads it.
        Engine.Step(0f);
        return screen;
    }

    // As the car picker opens it.
    UpgradeScreen ShowUpgrade(string id)
    {
        var screen = _gui.Show<UpgradeScreen>(GuiScreenType.Popup, false);
        // An id that is not in CarUpgradeDefDict throws KeyNotFoundException before the screen is
        // filled.
        screen.ShowUpgrade(new UpgradeInfo(Resolve<Definitions>().CarUpgradeDefDict[id]), Resolve<Definitions>().CarUpgradeDefs);
        return screen;
    }

    // The message box's text; its button closes it.
    string Dialog()
    {
        var box = _gui.Get<GenericMessageBoxScreen>();
        // An inactive box gives an empty string, but its button is still pressed.
        var text = box.gameObject.activeSelf ? Text(box, "description") : "";
        box.transform.Find("buttonA").GetComponent<Button>().onClick.Invoke();
        Engine.Step(0f);
        return text;
    }

    static string Notices()
    {
        var module = Resolve<NotificationModule>();
        var notices = "";
        // Reads the head notice and then removes it until the count is zero, so the result lists
        // notices in queue order and leaves the queue empty, e.g. "ItemUnlocked RailGun;
        // OfferScreen RailGun; ".
        for (; module.GetNotificationCount() > 0; module.RemoveNotification()) notices += module.GetNotification().Type + " " + module.GetNotification().ContentId + "; ";
        return notices;
    }

    // Frames of at most a second, so the boot's once-a-second check of the upgrades keeps pace.
    static void Play(float seconds)
    {
        // With 59.7 this runs 59 steps of one second and then a final step of about 0.7; with 0.5
        // it runs a single step of 0.5.
        for (; seconds > 1f; seconds--) Engine.Step(1f);
        Engine.Step(seconds);
    }

    [Fact]
    public void WeaponPickerBuildsACardPerWeaponAndTheWeaponsOffer()
    {
        Boot();
        var screen = ShowWeapons();
        var banner = screen.GetComponentInChildren<PackageOfferBanner>(true);
        // A ShotGun card is expected even though the show cars have no ShotGun preset; the offer
        // banner stays hidden until offers are updated.
        Assert.Equal(("Vulcan RailGun ShotGun", false), (string.Join(" ", Cards(screen).Select(card => card.ItemId)), banner.gameObject.activeSelf));
        Command.DesertWarsOffersModule.UpdateOffers();
        Assert.Equal((true, "offer_railgun_banner"), (banner.gameObject.activeSelf, Text(banner, "name")));
    }

    [Fact]
    public void SelectingAWeaponPreviewsItAndShowsItsStats()
    {
        Boot();
        var screen = ShowWeapons();
        // Before any click the first card, Vulcan, is named and equipped, and the garage camera is
        // at the raised mount.
        Assert.Equal(("Vulcan_name", Vector3.up, "equippedPanel"), (Text(screen, "name"), GarageCameraController.instance.transform.position, Shown(screen, "equippedPanel", "specialGO")));
        // Forty RailGun tokens against a cost of thirty, hence "40/30" and the "unlock" label that
        // the test checks after the click.
        _money.AddTokens("RailGun", 40);
        Cards(screen)[1].OnClick();
        Assert.Equal((true, "RailGun(Clone)", "RailGun(Clone)", LayerMask.NameToLayer("MenuBackgroundCar")),
            (Cards(screen)[1].Selected, Model(SetupCarScreen.GarageCar).name, Model(SetupCarScreen.CurrentCar).name, Model(SetupCarScreen.CurrentCar).layer));
        Assert.Equal(("1", "40/30", "unlock", "upgradeReanyAnim specialGO", "<size=18>Impulse</size>\n<size=24><b>0</b></size>"), (Text(screen, "level"), Text(screen, "upgradeCost"),
            Text(screen, "upgradeButton/label"), Shown(screen, "upgradeReanyAnim", "equipPanel", "specialGO"), Text(screen, "special")));
    }

    [Fact]
    public void WeaponPickerUnlocksOpensAndStartsTheUpgradeAndEquips()
    {
        Boot();
        var screen = ShowWeapons();
        var cars = Resolve<CarsModule>();
        _money.AddTokens("RailGun", 100);
        screen.OnSelect("RailGun", true);
        // On a locked weapon with enough tokens, Upgrade unlocks and equips it and marks the
        // unlock notice as shown; the second call, on the now unlocked weapon, opens the
        // UpgradeScreen.
        screen.Upgrade();
        Assert.Equal(("RailGun", true, "equippedPanel"), (cars.CurrentMainWeapon.Id, PlayerPrefsExtended.GetBool("ITEM_UNLOCK_SHOWN_RailGun"), Shown(screen, "equipPanel", "equippedPanel")));
        screen.Upgrade();
        var upgrade = _gui.Get<UpgradeScreen>();
        Assert.Equal(("RailGun_name", "param3 perkBlocker"), (Text(upgrade, "itemName"), Shown(upgrade, "param3", "perkBlocker", "buyTokensButton")));
        screen.StartUpgrade();
        Assert.Equal(("RailGun_1", "upgradeTime", "upgrade_speed_up"), (Resolve<UpgradesModule>().CurrentUpgrade.Value.Def.Id, Shown(screen, "upgradeTime", "upgradeSlider"), Text(screen, "upgradeButton/label")));
        // Picking Vulcan while the RailGun upgrade runs and then equipping it switches the main
        // weapon back.
        Cards(screen)[0].OnClick();
        screen.Equip();
        Assert.Equal(("Vulcan", true), (cars.CurrentMainWeapon.Id, Cards(screen)[0].Equipped));
    }

    [Fact]
    public void WeaponPickerCountsDownHintsTutorialNotifiesOfferAndRestoresOnClose()
    {
        Boot();
        // The step is WeaponSelection only while the picker opens; with it, only the third card's
        // Tutorial component is expected to be enabled.
        Tutorial.CurrentStep = TutorialStep.WeaponSelection;
        var screen = ShowWeapons();
        Tutorial.CurrentStep = TutorialStep.Question;
        Assert.Equal(new[] { false, false, true }, Cards(screen).Select(card => card.GetComponent<Tutorial>().enabled));
        Engine.Step(0.5f);
        _money.AddTokens("Vulcan", 20);
        Command.UpgradesModule.BuyUpgrade("Vulcan_1");
        // After the purchase, half a second of play leaves "0:59" of the one-minute upgrade that
        // the popup test shows for the Buggy.
        Play(0.5f);
        Assert.Equal("0:59", Text(screen, "upgradeTime"));
        // 59.7 more seconds passes the minute, so the button reads as completed.
        Play(59.7f);
        Assert.Equal("upgrade_completed", Text(screen, "upgradeButton/label"));

        Command.DesertWarsOffersModule.UpdateOffers();
        _money.AddTokens("RailGun", 30);
        Cards(screen)[1].OnClick();
        screen.Upgrade();
        Engine.Step(0f);
        // Unlocking RailGun while its offer is active queues an unlock notice and then an offer
        // notice, in that order.
        Assert.Equal("ItemUnlocked RailGun; OfferScreen RailGun; ", Notices());
        Cards(screen)[0].OnClick();
        // Going back after selecting Vulcan leaves the garage car showing the RailGun model.
        _gui.GoBack();
        Assert.Equal("RailGun(Clone)", Model(SetupCarScreen.GarageCar).name);
    }

    [Fact]
    public void UpgradeScreenShowsTheUpgradeAndRedrawsOnTokens()
    {
        Boot();
        var screen = ShowUpgrade("Buggy_1");
        // With no tokens added the counter reads 5 of 20, so only the button for buying tokens
        // shows.
        Assert.Equal(("Buggy_name", "1:00", "<color=#48D2F9FF><b>5</b></color>/20", "toUpgrade <sprite name=money_soft> 500", "1"),
            (Text(screen, "itemName"), Text(screen, "upgradeDuration"), Text(screen, "upgradeCostTokens"), Text(screen, "upgradeCaption"), Text(screen, "upgradeLevel")));
        Assert.Equal(("<size=18>Durability</size>\n<size=24><b>1000</b></size> <color=#48D2F9FF>+100</color>", "+100% ram damage for 4 s"), (Text(screen, "param0/text"), Text(screen, "perkDescription")));
        var parts = new[] { "readyToUnlock", "upgradeButton", "buyTokensButton" };
        Assert.Equal("buyTokensButton", Shown(screen, parts));
        _money.AddTokens("Buggy", 20);
        // Twenty more tokens make 25 of 20, and the popup redraws without being reopened.
        Assert.Equal(("<color=#48D2F9FF><b>25</b></color>/20", "readyToUnlock upgradeButton"), (Text(screen, "upgradeCostTokens"), Shown(screen, parts)));
    }

    [Fact]
    public void UpgradeScreenTimesTheRunningUpgrade()
    {
        Boot();
        Engine.Step(0.5f);
        _money.AddTokens("Buggy", 15);
        Command.UpgradesModule.BuyUpgrade("Buggy_1");
        var screen = ShowUpgrade("Buggy_1");
        Play(14.8f);
        // 14.8 seconds into a 60-second upgrade: the timer reads 0:45 and the slider is a quarter
        // full.
        Assert.Equal(("0:45", "upgrade_caption", 0.25f), (Text(screen, "upgradeDuration"), Text(screen, "upgradeCaption"), screen.transform.Find("upgradeSlider").GetComponent<Image>().fillAmount));
        var parts = new[] { "speedUpButton", "upgradeTimerBlock", "upgradeButton", "completeButton" };
        Assert.Equal("speedUpButton upgradeTimerBlock", Shown(screen, parts));
        Play(45.5f);
        // 45.5 more seconds runs past the end, so the timer stops at 0:00 and only the complete
        // button shows.
        Assert.Equal(("0:00", "completeButton"), (Text(screen, "upgradeDuration"), Shown(screen, parts)));
    }

    [Fact]
    public void UpgradeScreenStartsSpeedsUpRoutesShortMoneyOpensTokenShopAndCloses()
    {
        Boot();
        _money.AddTokens("Buggy", 15);
        var screen = ShowUpgrade("Buggy_1");
        screen.ShowTokenShop();
        Engine.Step(0.1f);
        Assert.Equal("0.99 USD", _gui.Get<TokenPacksScreen>().GetComponentInChildren<TokenPackItem>().priceText.text);
        screen.StartUpgrade();
        // Speeding up finishes the upgrade at once, applies Buggy_1 to the car, closes the popup
        // and records a SpeedupUpgrade statistics event.
        screen.SpeedUpUpgrade();
        Engine.Step(0f);
        Assert.Equal(("Buggy_1", null, "SpeedupUpgrade: Car, Buggy_1, 1, 1, 1"), (Resolve<CarsModule>().GetUpgrade("Buggy").Id, _gui.Get<UpgradeScreen>(), GameStatistics.Events.Last()));
        _money.AddTokens("Buggy", 50);
        screen = ShowUpgrade("Buggy_2");
        screen.StartUpgrade();
        // Buggy_2 has enough tokens but the coins fall short, so starting it shows a message box
        // and records NotEnoughCredits as the premium shop's origin.
        Assert.Equal(("Not enough coins", "NotEnoughCredits"), (Dialog(), PremiumShopScreen.CameFrom));
        Command.MoneyModule.TryToSpend(0, 100);
        screen.Close();
        Engine.Step(0f);
        // After TryToSpend(0, 100), closing the popup leaves the origin at NotEnoughCrystals and
        // no UpgradeScreen.
        Assert.Equal(("NotEnoughCrystals", null), (PremiumShopScreen.CameFrom, _gui.Get<UpgradeScreen>()));
    }

    [Fact]
    public void WeaponUpgradeShortOfTokensHintsAndAnothersUpgradeWarns()
    {
        Boot();
        var screen = ShowWeapons();
        screen.OnSelect("RailGun");
        screen.Upgrade();
        // A locked RailGun without tokens gets the hint box instead of the popup.
        Assert.Equal("weapon_tokens_hint", Dialog());
        _money.AddTokens("RailGun", 30);
        Command.WeaponsModule.UnlockWeapon("RailGun");
        screen.Upgrade();
        _gui.Get<UpgradeScreen>().StartUpgrade();
        Engine.Step(0f);
        // The hint box is expected again once the popup's StartUpgrade runs, and the popup is
        // gone.
        Assert.Equal(("weapon_tokens_hint", null), (Dialog(), _gui.Get<UpgradeScreen>()));
        _money.AddTokens("Vulcan", 20);
        _money.AddTokens("RailGun", 60);
        Command.UpgradesModule.BuyUpgrade("Vulcan_1");
        screen.Upgrade();
        // While Vulcan's upgrade runs, asking to upgrade RailGun warns of a conflict and opens no
        // popup.
        Assert.Equal(("upgrade_conflict", null), (Dialog(), _gui.Get<UpgradeScreen>()));
    }

    [Fact]
    public void CheckItemsForUnlockAnnouncesEachItemReadyToUnlockOnce()
    {
        Boot();
        var manager = Resolve<DesertWarsNotificationsManager>();
        foreach (var (item, tokens) in new[] { ("Jeep", 40), ("RailGun", 30), ("ShotGun", 10) }) _money.AddTokens(item, tokens);
        PlayerPrefsExtended.SetBool("ITEM_UNLOCK_SHOWN_ShotGun", true);
        UpgradeUtils.CheckItemsForUnlock(Resolve<CarsModule>(), manager);
        UpgradeUtils.CheckItemsForUnlock(Resolve<WeaponsModule>(), manager);
        UpgradeUtils.CheckItemsForUnlock(Resolve<WeaponsModule>(), manager);
        Engine.Step(0f);
        // ShotGun is already marked as shown and the repeated weapons check adds nothing, so only
        // Jeep and RailGun are announced, each once.
        Assert.Equal("ItemUnlocked Jeep; ItemUnlocked RailGun; ", Notices());
    }
}

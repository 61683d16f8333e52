/*
 * Tests the garage pages on top of the booted game. Boot loads the boot scene, runs one frame and
 * caches Gui, and the helpers then resolve modules from the container. State changes come through
 * the shared-logic commands and MoneyModule tokens, and each check reads named children of the
 * screens: their text, whether they are shown, and button clicks. Garage shows the setup page, and
 * Cars opens the car picker from it. AddOffer writes an offer into both the list and the
 * dictionary of Definitions, so later offer updates can find it.
 */
using System.Linq;
using DarkTonic.MasterAudio;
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

// The garage's page of the equipped car and gun, and the car picker, on the boot scene's services and screens.
public class GarageTests : SceneTest
{
    /// <summary>
    /// Set by Boot and null before it.
    /// </summary>
    Gui _gui;

    void Boot()
    {
        BootScene.Load();
        Engine.Step(0f);
        _gui = Resolve<Gui>();
    }

    static T Resolve<T>() => ContainerHolder.Container.Resolve<T>();
    static void Tokens(string item, int amount) => Resolve<MoneyModule>().AddTokens(item, amount);
    static T Part<T>(Component root, string part) => root.transform.Find(part).GetComponent<T>();
    static string Text(Component root, string part) => Part<TMP_Text>(root, part).text;
    static bool Shown(Component root, string part) => root.transform.Find(part).gameObject.activeSelf;
    static void Press(Component root, string part) => Part<Button>(root, part).onClick.Invoke();
    static void Control(Component screen, int index) => Part<Transform>(screen, "controlsPanel").GetComponentsInChildren<Button>()[index].onClick.Invoke();
    /// <summary>
    /// The name and layer of the car body's renderer object, which tell which model is shown and
    /// which layer it is on.
    /// </summary>
    static (string, int) Model(BodyChanger car) => (car.GetCarBodyRenderer().name, car.GetCarBodyRenderer().gameObject.layer);
    /// <summary>
    /// True only when the garage camera sits exactly at the car's preset point.
    /// </summary>
    static bool ViewsPreset(string car) => GarageCameraController.instance.transform.position == GameObject.Find(car + "Preset").transform.position;

    SetupCarScreen Garage() => _gui.Show<SetupCarScreen>(GuiScreenType.SetupCarScreen);
    CarSelectScreen Cars() => Garage().DoChangeCar();

    // An offer of the type in the definitions, not given yet.
    static void AddOffer(OfferType type)
    {
        var def = new OfferDef { Id = "offer_" + type, OfferType = type, Icon = "offer_gift", BannerName = type + "_banner", DurationHours = 24 };
        Resolve<Definitions>().OfferDefs.Add(def);
        Resolve<Definitions>().OfferDefDict[def.Id] = def;
    }

    /// <summary>
    /// A level controller that does nothing but count LoadLevel calls.
    /// </summary>
    class Level : LocalE2CLevelController { public int Loads; public void LoadLevel() => Loads++; }

    [Fact]
    public void GaragePageSetsUpItsControlsAndGivesTheNewOffersForItsBanner()
    {
        Boot();
        AddOffer(OfferType.CarUpgrade);
        var screen = Garage();
        Assert.Equal(new[] { ("Speacial ability", true), ("ChangeCar", false), ("Gun", false) },
            screen.transform.Find("controlsPanel").GetComponentsInChildren<MenuButton>().Select(b => (Text(b, "name"), b.IsDisabled)));
        Assert.NotNull(Part<Tutorial>(screen, "Gun"));
        // A car-upgrade offer does not count as new for the garage page, so its banner stays
        // hidden.
        Assert.Equal((false, false), (Resolve<OffersModule>().HasNewOffers(), Shown(screen, "OfferBanner")));
        // A garage offer that comes later (the menu gives it) shows on the banner when the page refreshes, on a change of language.
        AddOffer(OfferType.GarageBanner);
        Command.DesertWarsOffersModule.UpdateOffers();
        // Changing the locale makes the page refresh and pick up the new offer.
        Resolve<LocalizationData>().CurrentLocale = "en_US";
        Assert.Equal((true, "GarageBanner_banner"), (Shown(screen, "OfferBanner"), Text(screen, "OfferBanner/name")));
        // The list of played sounds is cleared so that only the tooltip's click is counted.
        MasterAudio.Played.Clear();
        Press(screen, "Tooltip0");
        Assert.Equal(new[] { "UiClick" }, MasterAudio.Played);
    }

    [Fact]
    public void GaragePageShowsTheUpgradeAndUnlockSignsAndTheEquippedCarsAndGunsStats()
    {
        Boot();
        Tokens("RailGun", 90);
        Tokens("Jeep", 40);
        Command.WeaponsModule.UnlockWeapon("RailGun");
        Command.CarsModule.SetActiveWeapon("RailGun");
        // After the RailGun is unlocked, equipped and upgraded once, its remaining tokens keep the
        // gun upgrade sign on, and the 40 Jeep tokens light the car unlock sign.
        Command.UpgradesModule.BuyUpgrade("RailGun_1");
        var screen = Garage();
        Assert.Equal(new[] { false, true, true, false, false },
            new[] { "carUpgradeSign", "weaponUpgradeSign", "carUnlockSign", "weaponUnlockSign", "OfferBanner" }.Select(part => Shown(screen, part)));
        Assert.Equal(new[] { (false, true), (true, false) }, new[] { "Car/", "Gun/" }.Select(b => (Shown(screen, b + "upgradeIndicator"), Shown(screen, b + "notification"))));
        // Stats of the default Buggy and the equipped RailGun; the rich-text size tags are part of
        // the expected text.
        Assert.Equal(new[] { "Buggy_name", "1000", "1", "RailGun_name", "250", "150 m", "<size=18>Durability</size>\n<size=24><b>1000</b></size>",
            "<size=18>firerate</size>\n<size=24><b>0.5</b></size>seconds_short", "<size=18>Impulse</size>\n<size=24><b>0</b></size>" },
            new[] { "carName", "carHealth", "carLvl", "weaponName", "weaponDamage", "weaponRange", "armour", "fireRate", "special" }.Select(part => Text(screen, part)));
        Assert.Equal(("ui_ability_buggy", "icon_param_impulse"), (Part<Image>(screen, "carAbilityIcon").sprite.name, Part<Image>(screen, "specialIcon").sprite.name));
        // Tooltip3 opens the tooltip popup with the hint for the special stat.
        Press(screen, "Tooltip3");
        Assert.Equal("ImpulseHint", Text(_gui.Get<TooltipPopup>(), "text"));
    }

    [Fact]
    public void GaragePageOpensThePickersChipsAndTheBattleAndMovesTheViewToTheGarage()
    {
        Boot();
        var level = new Level();
        // The controller is registered after boot so that the page's Play reaches it.
        ContainerHolder.Container.RegisterInstance<LocalE2CLevelController>(level);
        var screen = Garage();
        // After 0.6 s the garage camera is rendering and no camera is tagged as main.
        Engine.Step(0.6f);
        Assert.True(GarageCameraController.instance.GetComponent<Camera>().enabled && Camera.main == null);
        screen.Play();
        screen.Chips();
        Assert.Equal((1, true), (level.Loads, _gui.Get<ChipPicker>().gameObject.activeSelf));
        Control(screen, 1);
        // DoChangeCar hands back the picker, which is now the top screen.
        Assert.Same(_gui.TopScreen, screen.DoChangeCar());
        Control(screen, 2);
        Assert.Same(_gui.Get<WeaponSelectScreen>(), _gui.TopScreen);
    }

    [Fact]
    public void CarPickerShowsACardPerCarSelectsTheActiveOneAndPutsItBackOnLeaving()
    {
        Boot();
        var screen = Cars();
        var cards = screen.GetComponentsInChildren<ItemView>();
        Assert.Equal(new[] { ("Buggy", true), ("Jeep", false) }, cards.Select(c => (c.ItemId, c.Selected)));
        Assert.Equal((true, 22f), (ViewsPreset("Buggy"), Part<TMP_Text>(screen, "description").fontSizeMax));
        // Clicking a card shows its model in the garage without equipping it, so going back
        // restores the equipped Buggy.
        cards[1].OnClick();
        Assert.Equal("Jeep(Clone)", Model(SetupCarScreen.GarageCar).Item1);
        _gui.GoBack();
        Assert.Equal("Buggy(Clone)", Model(SetupCarScreen.GarageCar).Item1);
    }

    [Fact]
    public void SelectingACarShowsItInTheGarageWithItsDetails()
    {
        Boot();
        var screen = Cars();
        var changes = 0;
        screen.OnSelectionChanged.AddListener(() => changes++);
        screen.OnSelect("Jeep", true);
        var jeep = screen.GetComponentsInChildren<ItemView>()[1];
        // Passing true fires OnSelectionChanged once, highlights the card and moves the camera to
        // the Jeep preset.
        Assert.Equal(("Jeep", true, true, 1, true), (screen.SelectedCarId, jeep.Selected, Shown(jeep, "highlight"), changes, ViewsPreset("Jeep")));
        Assert.Equal(("Jeep(Clone)", LayerMask.NameToLayer("Car")), Model(SetupCarScreen.GarageCar));
        Assert.Equal(new[] { "Jeep_name", "+30% armour for 6 s", "1", "<size=18>Durability</size>\n<size=24><b>1600</b></size>", "NotEnoughCards" },
            new[] { "name", "description", "level", "armour", "upgradeButtonText" }.Select(part => Text(screen, part)));
        // With no tokens the button is off and reads NotEnoughCards, and only BuyNow is shown.
        Assert.Equal((false, false, false, true), (Part<Button>(screen, "upgradeButton").interactable, Shown(screen, "Equipped"), Shown(screen, "Equip"), Shown(screen, "BuyNow")));
        Tokens("Jeep", 40);
        // Forty tokens turn the button into an unlock button and show its marker, with no
        // reselection needed.
        Assert.Equal(("unlock", true, true), (Text(screen, "upgradeButtonText"), Part<Button>(screen, "upgradeButton").interactable, Shown(screen, "upgradeMarker/marker")));
    }

    [Fact]
    public void CarPickerUnlocksAndEquipsACarAndStartsItsUpgrade()
    {
        Boot();
        Tokens("Jeep", 120);
        var screen = Cars();
        screen.OnSelect("Jeep");
        screen.Upgrade();
        // Unlocking equips the Jeep, shows it on the menu-background layer and records the unlock
        // notice in PlayerPrefs.
        Assert.Equal(("Jeep", ("Jeep(Clone)", LayerMask.NameToLayer("MenuBackgroundCar")), 1), (Resolve<CarsModule>().ActiveCarId, Model(SetupCarScreen.CurrentCar), PlayerPrefs.GetInt("ITEM_UNLOCK_SHOWN_Jeep")));
        Assert.Equal(("toUpgrade", true, false), (Text(screen, "upgradeButtonText"), Shown(screen, "Equipped"), Shown(screen, "Equip")));
        screen.StartUpgrade();
        // Starting the upgrade makes Jeep_1 the current upgrade and plays the second particle
        // system.
        Assert.Equal(("Jeep_1", true), (Resolve<UpgradesModule>().CurrentUpgrade?.Def.Id, screen.GetComponentsInChildren<ParticleSystem>()[1].isPlaying));
        screen.Upgrade();
        // Pressing upgrade again while the upgrade runs opens the upgrade dialog.
        Assert.Same(_gui.Get<UpgradeScreen>(), _gui.TopDialog);
    }

    [Fact]
    public void CarPickerShowsItsOfferQueuesTheUnlockNoticeCountsDownAndReselectsAfterTheCardShop()
    {
        Boot();
        Time.fixedDeltaTime = 60f;
        AddOffer(OfferType.CarUpgrade);
        var screen = Cars();
        Assert.Equal((true, "CarUpgrade_banner"), (Shown(screen, "OfferBanner"), Text(screen, "OfferBanner/name")));
        // The card shop that the upgrade popup opens leaves the car as it is when it closes.
        screen.Upgrade();
        _gui.Get<UpgradeScreen>().ShowTokenShop();
        Press(_gui.Get<TokenPacksScreen>(), "closeButton");
        _gui.Get<UpgradeScreen>().Close();
        // Closing the card shop opened from the upgrade popup leaves the selection on Buggy.
        Assert.Equal("Buggy", screen.SelectedCarId);
        screen.OnSelect("Jeep");
        screen.Upgrade();
        screen.OnSelect("Buggy");
        Press(_gui.Get<TokenPacksScreen>(), "closeButton");
        // Closing the shop that the Jeep's upgrade opened brings the Jeep back, even though Buggy
        // was picked in the meantime.
        Assert.Equal("Jeep", screen.SelectedCarId);

        var notices = Resolve<NotificationModule>();
        Tokens("Jeep", 40);
        screen.Upgrade();
        Engine.Step(0.5f);
        notices.RemoveNotification();
        // After one notice is removed, exactly one is left: upgrade-available for the Jeep.
        Assert.Equal((1, NotificationType.UPGRADE_AVAILABLE, "Jeep"), (notices.GetNotificationCount(), notices.GetNotification().Type, notices.GetNotification().ContentId));

        Tokens("Buggy", 15);
        screen.OnSelect("Buggy");
        Command.UpgradesModule.BuyUpgrade("Buggy_1");
        Engine.Step(0f);
        // A one-minute upgrade shows its countdown as 1:00.
        Assert.Equal("1:00", Text(screen, "upgradeButtonText"));
        // The timer check runs each second: its last run before the end, then a frame after it.
        for (int second = 1; second <= 60; second++) Engine.Step(second < 60 ? 1f : 0.7f);
        // The extra half second lets the label show that the upgrade has completed.
        Engine.Step(0.5f);
        Assert.Equal("upgrade_completed", Text(screen, "upgradeButtonText"));
    }

    [Fact]
    public void DestroyedGarageScreensNoLongerFollowTheOffers()
    {
        Boot();
        var garage = Garage();
        var cars = garage.DoChangeCar();
        Engine.Step(0f);
        // Each screen is opened through the page, with a frame after it, before its banner is
        // taken.
        var screens = new Component[] { garage, cars, garage.DoChangeMainGun() };
        Engine.Step(0f);
        var banners = screens.Select(screen => screen.transform.Find("OfferBanner").gameObject).ToArray();
        foreach (var screen in screens) Object.Destroy(screen.gameObject);
        Engine.Step(0f);
        foreach (var type in new[] { OfferType.GarageBanner, OfferType.CarUpgrade, OfferType.WeaponsRestricted }) AddOffer(type);
        Command.DesertWarsOffersModule.UpdateOffers();
        Command.DesertWarsOffersModule.ClaimFreeOffer("offer_weekly_gift");
        // Once the screens are destroyed, the new offers and the claimed gift leave every captured
        // banner hidden.
        Assert.Equal(new[] { false, false, false }, banners.Select(banner => banner.activeSelf));
    }
}

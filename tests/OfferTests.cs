/*
 * Checks the menu's notice queue, the dialogs it opens, the offer screen and banner, and the quest
 * popup on the boot scene, reaching modules and screens through the dependency container. Boot
 * must run first in every test, since it stores the Gui and NotificationModule the helpers use.
 * Boot(true) also marks the tutorial done, which a waiting notice needs before it can open. Offer
 * adds test offers to the definitions, and the screens see them only after UpdateOffers, which
 * ShowOffers and Banner call themselves. Buttons are pressed and texts read by child name, so
 * renaming a prefab's children breaks these tests.
 */
using System.Linq;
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

// The menu's notices and their dialogs, the offer screen and its items, the offer banner and the quest popup, on the boot scene.
public class OfferTests : SceneTest
{
    /// <summary>
    /// Set by Boot; null until it runs.
    /// </summary>
    Gui _gui;
    NotificationModule _notices;

    void Boot(bool pastTutorial = false)
    {
        BootScene.Load();
        Engine.Step(0f);
        _gui = Resolve<Gui>();
        _notices = Resolve<NotificationModule>();
        // The menu opened the day's quests over itself; the player closes them.
        _gui.Hide<QuestScreen>(false);
        // Runs after the quest screen is hidden, so the flag is set on the profile the boot
        // created.
        if (pastTutorial) PastTutorial();
    }

    // A player past the tutorial's career goals, as the profile holds one.
    static void PastTutorial() => TutorialState().LookedAtCareerGoals = true;

    static T Resolve<T>() => ContainerHolder.Container.Resolve<T>();
    /// <summary>
    /// Finds the named direct child and reads its TMP_Text; a missing child or component throws
    /// rather than returning an empty string.
    /// </summary>
    static string Text(Component root, string part) => root.transform.Find(part).GetComponent<TMP_Text>().text;
    /// <summary>
    /// With no part it clicks the root's own Button, as for an offer item or a banner.
    /// </summary>
    static void Press(Component root, string part = null) => (part == null ? root.transform : root.transform.Find(part)).GetComponent<Button>().onClick.Invoke();

    // A one-hour offer of 100 soft money, named by a format of its item's name, sold as the starter pack.
    static void Offer(string id, OfferType type, string item = "", bool free = false)
    {
        var defs = Resolve<Definitions>();
        // Name is a format: a car offer on "Jeep" shows as "Jeep_name pack". It must go into both
        // OfferDefDict and OfferDefs, and RewardIds grants soft_100.
        defs.OfferDefDict[id] = new OfferDef { Id = id, Name = "{0} pack", ItemId = item, OfferType = type, ButtonIcon = id, BankId = "offer_starter", Discount = 30,
            IsFree = free, DurationHours = 1, RewardIds = { "soft_100" } };
        defs.OfferDefs.Add(defs.OfferDefDict[id]);
    }

    PackageOfferBanner Banner(string offerId)
    {
        // Refreshes the current offers first so offers the test added can be found by
        // GetCurrentOffer.
        Command.DesertWarsOffersModule.UpdateOffers();
        var banner = MenuPrefabs.OfferBanner(_gui.Canvas.transform);
        banner.SetOffer(Resolve<OffersModule>().GetCurrentOffer(offerId));
        banner.gameObject.SetActive(true);
        return banner;
    }

    OfferScreen ShowOffers()
    {
        Command.DesertWarsOffersModule.UpdateOffers();
        var screen = _gui.Show<OfferScreen>();
        // One step so the screen builds its items before the test reads them.
        Engine.Step(0f);
        return screen;
    }

    /// <summary>
    /// Searches inactive children too, because filtered-out items stay in the hierarchy; items
    /// without a Definition are skipped by the null check.
    /// </summary>
    static OfferItem Item(OfferScreen screen, string id) => screen.GetComponentsInChildren<OfferItem>(true).First(item => item.Definition?.Id == id);

    // The dialog a notice opens, a frame after it is queued.
    Component Notice(NotificationType type, string id, int amount = 0, bool skip = false)
    {
        // The notice is queued, and only the next step opens its dialog, which TopDialog then
        // returns or null if none opened.
        Resolve<DesertWarsNotificationsManager>().AddNotification(new S.NotificationContainer { Type = type, ContentId = id, ContentAmount = amount, SkipScreenValidation = skip });
        Engine.Step(0f);
        return _gui.TopDialog;
    }

    /// <summary>
    /// A weapon unlock shows ItemUnlockedScreen after one step. Eight jeep_5 rewards let the Jeep
    /// be unlocked, and its ItemUnlocked notice is queued only on the next frame, with both
    /// tutorial and validation flags false.
    /// </summary>
    [Fact]
    public void UnlockingAnItemQueuesItsNoticeAFrameLater()
    {
        Boot();
        Resolve<WeaponsModule>().OnUnlockStarted.Invoke("ShotGun");
        Engine.Step(0f);
        Assert.IsType<ItemUnlockedScreen>(_gui.TopDialog);

        Resolve<MoneyModule>().GiveReward(Resolve<Definitions>().ChestsRewardDefDict["jeep_5"], 8);
        Command.CarsModule.UnlockCar("Jeep");
        Assert.Equal(0, _notices.GetNotificationCount());
        Engine.Step(0f);
        var n = _notices.GetNotification();
        Assert.Equal(("Jeep", NotificationType.ItemUnlocked, false, false), (n.ContentId, n.Type, n.ShowInTutorial, n.SkipScreenValidation));
    }

    /// <summary>
    /// The Levelup notice stays queued through the tutorial, an open PremiumScreen and a time scale
    /// of 0.5. It opens only once all three are cleared, and leaving the queue with level "5"
    /// shown.
    /// </summary>
    [Fact]
    public void NoticeWaitsForTheTutorialTheMenuScreensAndTheTimeScale()
    {
        Boot();
        Resolve<DesertWarsNotificationsManager>().AddNotification(NotificationType.Levelup, "level_5", 5);
        Engine.Step(1f);
        // The player looks at the career goals.
        _gui.Show<QuestScreen>().ShowCareerGoals();
        _gui.Hide<QuestScreen>(false);
        _gui.Show<PremiumScreen>(GuiScreenType.Main);
        Engine.Step(1f);
        _gui.Hide<PremiumScreen>(false);
        Time.timeScale = 0.5f;
        Engine.Step(1f);
        Assert.Equal((1, null), (_notices.GetNotificationCount(), _gui.TopDialog));
        Time.timeScale = 1f;
        Engine.Step(1f);
        Assert.Equal((0, "5"), (_notices.GetNotificationCount(), Text(_gui.TopDialog, "level")));
    }

    /// <summary>
    /// Each type opens its own dialog, and each closeButton leaves no dialog on top.
    /// </summary>
    [Fact]
    public void NoticesOpenTheDialogOfTheirTypeWhichItsButtonCloses()
    {
        Boot(true);
        var levelup = Notice(NotificationType.Levelup, "level_5", 5);
        Assert.Equal("5", Text(levelup, "level"));
        Press(levelup, "closeButton");
        Assert.Equal("RailGun_name", Text(Notice(NotificationType.ItemUnlocked, "RailGun"), "itemName"));
        Press(_gui.TopDialog, "closeButton");
        // The league after the one named, with the named league's money.
        var league = Notice(NotificationType.NextLeague, "league_bronze");
        // A bronze notice shows the silver league's name next to the money of the bronze league:
        // 100 soft and 1 premium.
        Assert.Equal(("league_silver_name", "100", "1"), (Text(league, "leagueName"), Text(league, "softMoney"), Text(league, "premiumMoney")));
        Press(league, "closeButton");
        Assert.Null(_gui.TopDialog);
    }

    /// <summary>
    /// The offer added after the screen opened still gets an item from UpdateOffers alone. Car
    /// offers use the regularItem prefab and Christmas offers the christmasItem prefab. The
    /// screen's tabs are the items' tabs in the same order.
    /// </summary>
    [Fact]
    public void OfferScreenBuildsAnItemPerOfferAndAddsNewOnes()
    {
        Boot();
        Offer("offer_car", OfferType.Car, "Jeep");
        var screen = ShowOffers();
        Offer("offer_xmas", OfferType.Christmas);
        Command.DesertWarsOffersModule.UpdateOffers();
        var items = new[] { "offer_starter", "offer_weekly_gift", "offer_car", "offer_xmas" }.Select(id => Item(screen, id)).ToArray();
        Assert.Equal(("regularItem(Clone)", "christmasItem(Clone)", "offer_starter_name", "Jeep_name pack"), (items[2].name, items[3].name, items[0].Title.text, items[2].Title.text));
        Assert.Equal(items.Select(item => item.Tab), screen.tabs);
    }

    /// <summary>
    /// Buying the selected weekly gift deactivates its item and moves the selection to the starter,
    /// whose name the screen then shows.
    /// </summary>
    [Fact]
    public void BoughtOfferLeavesTheListAndTheNextIsSelected()
    {
        Boot();
        var screen = ShowOffers();
        Press(Item(screen, "offer_weekly_gift"));
        screen.BuyOffer();
        Assert.Equal((false, true, "offer_starter_name", 1500), (Item(screen, "offer_weekly_gift").IsActive, Item(screen, "offer_starter").IsActive,
            Text(screen, "name"), Resolve<MoneyModule>().Ingame));
    }

    [Fact]
    public void BoughtChristmasOfferClosesTheScreenAndOpensTheGiftChest()
    {
        Boot();
        // The Christmas purchase opens a gift chest, so a chest of the Gift rarity is added first.
        Resolve<Definitions>().ChestDefs.Add(new ChestDef { Id = "chest_gift_event", Tag = "chest_gift_event", ChestRarity = (int)ChestType.Gift });
        Offer("offer_xmas", OfferType.Christmas, free: true);
        var screen = ShowOffers();
        // The starter's two reward cards are made while the screen is open: the screen selects it after the gift closes it.
        Press(Item(screen, "offer_starter"));
        Press(Item(screen, "offer_xmas"));
        screen.BuyOffer();
        Engine.Step(0f);
        Assert.Null(_gui.Get<OfferScreen>());
        Assert.IsType<RewardsPopupScreen>(_gui.TopDialog);
    }

    [Fact]
    public void OfferForAnItemShowsOnlyItsKindAndSelectsItsPack()
    {
        Boot(true);
        Offer("offer_car", OfferType.Car, "Buggy");
        Command.DesertWarsOffersModule.UpdateOffers();
        // An OfferScreen notice whose content names a car opens the screen narrowed to that car's
        // offer. The starter is hidden, and the car item comes first with its isActive mark on.
        var screen = (OfferScreen)Notice(NotificationType.OfferScreen, "Buggy");
        var car = Item(screen, "offer_car");
        Assert.Equal((false, true, 0, true), (Item(screen, "offer_starter").IsActive, car.IsActive, car.transform.GetSiblingIndex(), car.transform.Find("isActive").gameObject.activeSelf));
        // The 30 discount and the price come from the offer's fields and its bank id
        // offer_starter.
        Assert.Equal(("Buggy_name pack", "-<size=28>30%</size>", "<color=#74E3E8FF>4.99</color> USD"), (Text(screen, "name"), Text(screen, "discount"), Text(screen, "price")));
        // An item with no offer only logs an error.
        Assert.Contains("Error: Cant find offer for item: RailGun", Log(() => screen.ShowOfferForItem("RailGun")));
    }

    [Fact]
    public void OfferListScrollsPastFourOffersAndBuysOrClosesOnItsButtons()
    {
        Boot();
        var screen = ShowOffers();
        var scroll = screen.transform.Find("scrollView").GetComponent<ScrollRect>();
        // With a single Weekly offer the list does not scroll and the bar rests at 1.
        screen.ShowOffersFilteredBy(OfferType.Weekly);
        Assert.Equal((false, 1f), (scroll.enabled, screen.transform.Find("scrollBar").GetComponent<Scrollbar>().value));
        foreach (var id in new[] { "e1", "e2", "e3" }) Offer(id, OfferType.Elite);
        Command.DesertWarsOffersModule.UpdateOffers();
        screen.ShowOffersFilteredBy(OfferType.Elite);
        Assert.True(scroll.enabled);

        Press(Item(screen, "e1"));
        // Offers added by Offer share the bank id offer_starter, so the failure message names that
        // id rather than e1.
        Assert.Contains("the purchase of offer_starter failed", Log(screen.BuyOffer));
        screen.CloseOnTapAnywhere();
        Assert.False(screen.gameObject.activeSelf);
    }

    /// <summary>
    /// One second into a 48-hour offer the timer reads 47:59:59. Stepping 48 hours in one-hour
    /// fixed steps expires it: its item turns off, the module reports it unavailable and the screen
    /// hides.
    /// </summary>
    [Fact]
    public void OffersCountDownAndTheWindowHidesWhenTheirTimeIsUp()
    {
        Boot();
        var screen = ShowOffers();
        Engine.Step(1f);
        var starter = Item(screen, "offer_starter");
        Assert.Equal("47:59:59", Text(starter, "timer"));
        Time.fixedDeltaTime = 3600f;
        Engine.Step(48 * 3600f);
        Assert.Equal((false, false, false), (starter.IsActive, Resolve<OffersModule>().IsOfferAvailable("offer_starter"), screen.gameObject.activeSelf));
    }

    [Fact]
    public void OfferItemShowsItsOfferAndItsRewardCards()
    {
        Boot();
        var screen = ShowOffers();
        var starter = Item(screen, "offer_starter");
        // The item's image uses the ButtonIcon name plus "_button".
        Assert.Equal(("offer_starter_button", "offer_starter_name"), (starter.transform.Find("image").GetComponent<Image>().sprite.name, Text(starter, "name")));
        Press(starter);
        var rewards = screen.transform.Find("rewards");
        // A reward card shows either a multiplier such as "x5" or a money sprite with an amount.
        Assert.Equal(new[] { "x5", "<sprite name=money_hard> 5" }, rewards.GetComponentsInChildren<ChestRewardItem>().Select(card => Text(card, "amount")));
        Press(Item(screen, "offer_weekly_gift"));
        Assert.Equal(new[] { "<sprite name=money_soft> 500" }, rewards.GetComponentsInChildren<ChestRewardItem>().Select(card => Text(card, "amount")));
        // The weekly gift's price text reads Claim in place of a price.
        Assert.Equal("Claim", Text(screen, "price"));
    }

    /// <summary>
    /// The one-hour car offer shows "59:59" without an hours field after a second. The car item
    /// lives under scrollView. A CarWeapon filter matching no offer hides the item and the whole
    /// screen.
    /// </summary>
    [Fact]
    public void OfferItemIsACopyInTheListShownHiddenAndTimedByTheScreen()
    {
        Boot();
        Offer("offer_car", OfferType.Car, "Jeep");
        var screen = ShowOffers();
        Engine.Step(1f);
        var car = Item(screen, "offer_car");
        Assert.Equal((screen.transform.Find("scrollView"), "59:59"), (car.transform.parent, Text(car, "timer")));
        screen.ShowOffersFilteredBy(OfferType.CarWeapon);
        Assert.Equal((false, false, false), (car.IsActive, car.gameObject.activeSelf, screen.gameObject.activeSelf));
    }

    /// <summary>
    /// The weekly gift banner shows the gift artwork, not the starter's. Its button opens the offer
    /// screen with every offer active and records a ShopItemClick statistic naming the offer.
    /// </summary>
    [Fact]
    public void BannerShowsItsOfferAndOpensTheOfferScreen()
    {
        Boot();
        var banner = Banner("offer_weekly_gift");
        Assert.Equal(new[] { false, true }, new[] { "offer_starter", "offer_gift" }.Select(image => banner.transform.Find(image).gameObject.activeSelf));
        Assert.Equal(("offer_gift", "offer_gift_banner"), (banner.transform.Find("shadow").GetComponent<Image>().sprite.name, Text(banner, "name")));

        Press(banner, "button");
        var screen = _gui.Get<OfferScreen>();
        Assert.True(screen.gameObject.activeSelf && Item(screen, "offer_starter").IsActive && Item(screen, "offer_weekly_gift").IsActive);
        Assert.Equal("ShopItemClick: offer_weekly_gift, OfferScreen, 1", GameStatistics.Events.Last());
    }

    [Fact]
    public void BannerCountsDownItsOfferPulsesItsGlowAndHidesTheTimerWhenItEnds()
    {
        Boot();
        var banner = Banner("offer_starter");
        Engine.Step(1f);
        Assert.Equal("Ends in 47:59:59", Text(banner, "timer"));
        // The glow's alpha changes with time; one second in it is 0.225.
        Assert.Equal(0.225f, banner.transform.Find("glow").GetComponent<Image>().color.a, 5);
        Time.fixedDeltaTime = 3600f;
        Engine.Step(48 * 3600f + 1f);
        // One second past the 48 hours both the banner background and its timer are turned off.
        Assert.False(banner.transform.Find("bg").GetComponent<Image>().enabled || banner.transform.Find("timer").GetComponent<TMP_Text>().enabled);
    }

    /// <summary>
    /// At 3 of 10 the message has no "Completed!" prefix and the count stays white. Showing it
    /// again at 10 of 10 adds the prefix and turns the frame green.
    /// </summary>
    [Fact]
    public void QuestPopupShowsTheProgressFadesInAndClosesTwoSecondsLater()
    {
        Boot(true);
        Command.DesertWarsQuestsModule.DebugIncrementQuestById("q_kills", 3);
        var popup = (QuestPopup)Notice(NotificationType.QuestCompleted, "q_kills", skip: true);
        var count = popup.transform.Find("count").GetComponent<TMP_Text>();
        Assert.Equal((" \"<color=#00F46DFF>q_kills_name</color>\"", "3/10", Color.white), (Text(popup, "message"), count.text, count.color));
        Command.DesertWarsQuestsModule.DebugIncrementQuestById("q_kills", 7);
        popup.Show(Resolve<Definitions>().QuestDefDict["q_kills"]);
        Assert.Equal(("Completed! \"<color=#00F46DFF>q_kills_name</color>\"", "10/10", Color.green), (Text(popup, "message"), count.text, popup.transform.Find("frame").GetComponent<Image>().color));
        // Fully faded in by 0.5 s, still present at 1.9 s, and after 2 s it begins to close and is
        // gone half a second later.
        Engine.Step(0.5f);
        Assert.Equal(1f, popup.GetComponent<CanvasGroup>().alpha);
        Engine.Step(1.4f);
        Assert.NotNull(_gui.Get<QuestPopup>());
        Engine.Step(0.1f);
        Engine.Step(0.5f);
        Assert.Null(_gui.Get<QuestPopup>());
    }

    // The notices' rules.

    [Fact]
    public void NoticeOfAnUnknownTypeIsLoggedAndDropped()
    {
        Boot(true);
        // The Notice helper still steps and reads TopDialog, but the unhandled type only logs and
        // leaves the queue empty.
        Assert.Contains("Error: NotificationManager can't process type: UPGRADE_AVAILABLE", Log(() => Notice(NotificationType.UPGRADE_AVAILABLE, "Buggy")));
        Assert.Equal(0, _notices.GetNotificationCount());
    }

    [Fact]
    public void CompletedUpgradeNoticeOpensTheUpgradeScreen()
    {
        Boot(true);
        // An UpgradeCompleted notice for Buggy_1 opens the UpgradeScreen.
        Assert.IsType<UpgradeScreen>(Notice(NotificationType.UpgradeCompleted, "Buggy_1"));
    }

    [Fact]
    public void QuestPopupWithoutTheQuestsStateClosesAtOnce()
    {
        Boot(true);
        // With no quest state for q_cubes the popup logs an error and closes at once, so none is
        // left.
        Assert.Contains("Error: quest state is null q_cubes", Log(() => Notice(NotificationType.QuestCompleted, "q_cubes", skip: true)));
        Assert.Null(_gui.Get<QuestPopup>());
    }
}

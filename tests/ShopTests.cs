/*
 * Opens the premium shop as the main menu does, then checks its tabs, its cards and the
 * free-reward, ad and purchase flows, using the boot scene's services and Gui. Time moves through
 * Pass, in steps as long as hours, so daily resets and ad cooldowns can be reached, and ToMidnight
 * measures the time left in the shared day. Cards are found under each tab's canvas group. Message
 * boxes are read through the Gui, and analytics, ads and store results are read from
 * GameStatistics.Events, Advertisement and Purchaser.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DesertWars;
using LordaraLib.SharedLogic.Modules;
using LordaraLib.UI;
using Newtonsoft.Json;
using TMPro;
using UnityDI;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Xunit;
using Command = LordaraLib.SharedLogicClient.SharedLogicCommand;

// The premium shop as the menu opens it, its cards, and the dialogs that lead to it, on the boot scene's services and Gui.
public class ShopTests : SceneTest
{
    /// <summary>
    /// The exact price text of a card whose next reward needs an ad, compared character for
    /// character.
    /// </summary>
    const string WatchAd = "<color=#74E3E8FF>WhatchAd</color> <sprite=\"freeStaff\" name=\"TV-Icon\">";
    Gui _gui;
    /// <summary>
    /// Set by OpenShop, or taken from the Gui when a dialog opened the shop.
    /// </summary>
    PremiumShopScreen _shop;

    static T Resolve<T>() => ContainerHolder.Container.Resolve<T>();
    static MoneyModule Money => Resolve<MoneyModule>();
    static DateTime Now => Resolve<SharedTime>().Now;
    static string Text(Component root, string part) => root.transform.Find(part).GetComponent<TMP_Text>().text;
    static bool Shown(Component root, string part) => root.transform.Find(part).gameObject.activeSelf;
    /// <summary>
    /// Invokes the click listeners of root's Button, or of the named child's, without any input.
    /// </summary>
    static void Press(Component root, string button = null) => (button == null ? root : root.transform.Find(button)).GetComponent<Button>().onClick.Invoke();
    /// <summary>
    /// The rich-text countdown of a card, without zero padding, for example Countdown(3, 59, 59)
    /// for 3 h 59 m 59 s.
    /// </summary>
    static string Countdown(int h, int m, int s) =>
        $"<color=#009EC8FF>{h}</color><size=90%>h <color=#009EC8FF>{m}</color><size=90%>m</size> <color=#009EC8FF>{s}</color><size=90%>s</size>";

    /// <summary>
    /// The current message box, which may be null when none is shown.
    /// </summary>
    GenericMessageBoxScreen Box => _gui.Get<GenericMessageBoxScreen>();
    T[] Cards<T>(string page) => _shop.transform.Find(page + "ContainerTab/canvasGroup").GetComponentsInChildren<T>();
    MenuButton[] TabButtons => _shop.transform.Find("controlsPanel").GetComponentsInChildren<MenuButton>();
    /// <summary>
    /// A tab counts as shown only at alpha 1. As the tests use them, index 0 is the daily deals, 1
    /// the chests, 2 soft money and 3 crystals.
    /// </summary>
    IEnumerable<bool> TabsShown => _shop.tabs.Select(tab => tab.transform.Find("canvasGroup").GetComponent<CanvasGroup>().alpha == 1f);

    void Boot()
    {
        BootScene.Load();
        Engine.Step(0f);
        _gui = Resolve<Gui>();
    }

    // The shop as the main menu opens it; its catalogue is built on the next frame.
    void OpenShop()
    {
        _shop = _gui.Show<PremiumShopScreen>(GuiScreenType.SetupCarScreen);
        Engine.Step(0f);
    }

    /// <summary>
    /// Advances time by any span. The fixed step is set to 60 s before each step, even for spans of
    /// hours.
    /// </summary>
    static void Pass(double seconds)
    {
        Time.fixedDeltaTime = 60f;
        Engine.Step((float)seconds);
    }

    /// <summary>
    /// Seconds from shared time to the next day, so Pass(ToMidnight + 1) crosses into the next day
    /// and Pass(ToMidnight - 90.5) stops 90.5 s short of it.
    /// </summary>
    static double ToMidnight => (Now.Date.AddDays(1) - Now).TotalSeconds;


    [Fact]
    public void CatalogueIsBuiltOnceTheStoreIsReady()
    {
        Boot();
        var purchaser = Resolve<Purchaser>();
        // With no products, the store is not ready: the shop shows its blocker and builds no
        // deals.
        Set(purchaser, "_products", null);
        OpenShop();
        Assert.True(Shown(_shop, "blocker"));
        Assert.Empty(Cards<TokenShopItem>("tokenShop"));

        purchaser.Initialize(JsonConvert.DeserializeObject<List<Purchaser.Product>>(Resources.Load<TextAsset>("Products").text));
        // After Initialize, two frames pass before the catalogue is checked.
        Engine.Step(0f);
        Engine.Step(0f);
        Assert.False(Shown(_shop, "blocker"));
        // The catalogue has three deal slots, premium cards for 7 and 30 with the second marked
        // best offer, one soft pack, six crystal cards with popular on the third and best offer on
        // the fifth, and four chests of which only the first is free.
        Assert.Equal(new[] { 0, 1, 2 }, Cards<TokenShopItem>("tokenShop").Select(deal => deal.slotId));
        Assert.Equal(new[] { "7", "30" }, Cards<PremiumShopItem>("premium").Select(card => Text(card, "Name").Split(' ')[0]));
        Assert.Equal(new[] { false, true }, Cards<PremiumShopItem>("premium").Select(card => Shown(card, "bestOffer")));
        Assert.Equal(new[] { "<sprite name=money_soft>1000" }, Cards<SoftMoneyShopItem>("softMoney").Select(card => Text(card, "Name").Split('\n')[0]));
        Assert.Equal(new[] { (false, false), (false, false), (false, true), (false, false), (true, false), (false, false) },
            Cards<MoneyShopItem>("hardMoney").Select(card => (Shown(card, "bestOffer"), Shown(card, "popular"))));
        Assert.Equal(new[] { ("chest_free_name", true), ("chest_golden_name", false), ("chest_mega_name", false), ("chest_supreme_name", false) },
            Cards<LootboxShopItem>("lootbox").Select(card => (Text(card, "Name"), card.IsFree)));
    }

    [Fact]
    public void FreeStuffMarksDealTimerAndTitleColour()
    {
        Boot();
        // Opening the shop 90.5 s before midnight leaves the free rewards of the day untaken.
        Pass(ToMidnight - 90.5);
        OpenShop();
        _shop.ShowChestsScreen();
        var buttons = TabButtons;
        var freeChest = Cards<LootboxShopItem>("lootbox")[0];
        var freeMoney = Cards<MoneyShopItem>("hardMoney")[5];
        Assert.Equal(new[] { true, true, true }, new[] { "freeCrate", "freeSoftMoney", "freeMoney" }.Select(mark => Shown(_shop, mark)));
        Assert.Equal(new[] { true, true, false, true }, new[] { (0, "notification"), (1, "freeIndicator"), (2, "freeIndicator"), (3, "freeIndicator") }.Select(m => Shown(buttons[m.Item1], m.Item2)));
        // The free chest's frame and particles run only while the chests tab is open. Switching to
        // crystals moves the frame to the free-money card.
        Assert.Equal((true, true, false), (Shown(freeChest, "freeStuffFrame"), freeChest.GetComponentInChildren<ParticleSystem>().isPlaying, Shown(freeMoney, "freeStuffFrame")));
        _shop.ShowCrystalsScreen();
        Assert.Equal((false, true), (Shown(freeChest, "freeStuffFrame"), Shown(freeMoney, "freeStuffFrame")));

        // Taking both the daily and the ad reward of hard_free clears every free-money mark.
        Command.FreeStuffModule.GiveDailyHardToPlayer("hard_free");
        Command.FreeStuffModule.GiveAdsHardToPlayer("hard_free");
        Assert.False(Shown(_shop, "freeMoney") || Shown(buttons[3], "freeIndicator") || Shown(freeMoney, "freeStuffFrame"));

        // Under an hour the deal timer reads m:ss, so 90.5 s shows as 1:30.
        Assert.Equal("next_deal_timer1:30", Text(_shop, "tokenShopTimer"));
        Assert.Equal(new Color(252f / 255f, 202f / 255f, 74f / 255f), _shop.transform.Find("shopTitle").GetComponent<TMP_Text>().color);
        // After the subscription and the crossing of midnight, the title turns from the gold
        // colour to white and the timer restarts at 23:59:59 for the new day.
        Resolve<Purchaser>().Subscription = new SubscriptionInfo("premium_7", DateTime.UtcNow.AddDays(1));
        Pass(91);
        Engine.Step(0f);
        Assert.Equal("next_deal_timer23:59:59", Text(_shop, "tokenShopTimer"));
        Assert.Equal(Color.white, _shop.transform.Find("shopTitle").GetComponent<TMP_Text>().color);
    }

    [Fact]
    public void TabsKeepWhereThePlayerCameFromAndMissingCrystalsLeadToTheirTab()
    {
        Boot();
        OpenShop();
        // CameFrom is recorded with each card click, as the logged ShopItemClick shows.
        PremiumShopScreen.CameFrom = "MainMenu";
        _shop.ShowChestsScreen();
        Assert.Equal(new[] { false, true, false, false, false }, TabsShown);
        Assert.Equal(ButtonState.Active, TabButtons[1].State);

        Cards<LootboxShopItem>("lootbox")[3].OnClickBuy();
        Assert.StartsWith("ShopItemClick: chest_supreme, MainMenu", GameStatistics.Events.Last());
        // With 20 crystals, confirming the supreme chest opens a "Not enough crystals" box, which
        // is still active after a frame.
        Press(Box, "buttonA");
        Engine.Step(0f);
        Assert.True(Box != null && Box.gameObject.activeSelf);
        Assert.Equal(("Not enough crystals", 20), (Text(Box, "description"), Money.Real));
        // Its second button opens the crystals tab and sets CameFrom to NotEnoughCrystals.
        Press(Box, "buttonB");
        Assert.Equal(new[] { false, false, false, true, false }, TabsShown);
        Assert.Equal("NotEnoughCrystals", PremiumShopScreen.CameFrom);

        // Opening the daily deals clears their notification and logs the visit.
        Press(TabButtons[0]);
        Assert.Equal((true, false), (TabsShown.First(), Shown(TabButtons[0], "notification")));
        Assert.StartsWith("DailyDealsVisited: False", GameStatistics.Events.Last());
    }

    // Needs lane d1's OfferScreen prefab.
    [Fact]
    public void AnOfferLeftOnTopClosesWhenTheShopOpens()
    {
        Boot();
        _gui.Show<OfferScreen>(GuiScreenType.Dialog, false);
        // Opening the shop closes the offer left on top, so no dialog remains.
        OpenShop();
        Assert.Null(_gui.Get<OfferScreen>());
        Assert.Null(_gui.TopDialog);
    }

    [Fact]
    public void ChestCardShowsItsChestAndPrice()
    {
        Boot();
        OpenShop();
        var cards = Cards<LootboxShopItem>("lootbox");
        // The golden chest card shows its name, description, icon, price of 30 crystals and no
        // blocker; the free chest's price reads "free".
        Assert.Equal(("chest_golden_name", "chest_golden_name_description", "chest_01", "<color=#74E3E8FF>30</color> <sprite name=\"money_hard\">", false),
            (Text(cards[1], "Name"), Text(cards[1], "Description"), cards[1].transform.Find("Icon").GetComponent<Image>().sprite.name, Text(cards[1], "Price"), Shown(cards[1], "blocker")));
        Assert.Equal(("<color=#74E3E8FF>free</color>", false), (Text(cards[0], "Price"), Shown(cards[0], "blocker")));
    }

    // Needs lane c's RewardsPopupScreen prefab.
    [Fact]
    public void ChestCardShowsItsOddsAndIsBoughtAfterConfirmation()
    {
        Boot();
        OpenShop();
        var golden = Cards<LootboxShopItem>("lootbox")[1];
        // The info box shows the chest's odds as percentages.
        golden.OnClickInfo();
        Assert.Equal("chest_golden_name", Text(Box, "caption"));
        Assert.Contains("%", Text(Box, "description"));

        // 20 + 30 = 50 crystals; confirming spends 30 and leaves 20.
        Money.AddReal(30);
        golden.OnClickBuy();
        Assert.Equal("Buy chest_golden_name for <color=#74E3E8FF>30</color> <sprite name=\"money_hard\">?", Text(Box, "description"));
        Press(Box, "buttonA");
        Assert.Equal(20, Money.Real);
        // A bought chest opens the rewards popup and hides the shop.
        Assert.True(_gui.Get<RewardsPopupScreen>().gameObject.activeSelf);
        Assert.False(_shop.gameObject.activeSelf);
    }

    // Needs lane c's RewardsPopupScreen prefab.
    [Fact]
    public void FreeChestIsDailyThenByAdWithItsCountdown()
    {
        Boot();
        // One second after midnight the daily free chest is available.
        Pass(ToMidnight + 1);
        OpenShop();
        var free = Cards<LootboxShopItem>("lootbox")[0];
        // Taking it turns the price into the ad offer, with no blocker.
        free.OnClickFree();
        Assert.Equal((WatchAd, false), (Text(free, "Price"), Shown(free, "blocker")));

        Advertisement.ReadyPlacements.Add("rewardedVideo");
        // An ad closed before its end leaves the chest open to another.
        free.OnClickFree();
        Advertisement.End(ShowResult.Skipped);
        Assert.False(Shown(free, "blocker"));
        free.OnClickFree();
        // A finished ad starts a four-hour cooldown, which reads 3:59:59 a second later, blocks
        // the card and logs the video.
        Advertisement.End(ShowResult.Finished);
        Pass(1);
        Assert.Equal((Countdown(3, 59, 59), true), (Text(free, "Price"), Shown(free, "blocker")));
        Assert.Contains("VideoWatched: PremiumShopScreen, FreeChest, chest_free", GameStatistics.Events);
        // After 4 h and 1 s the ad offer is back, and after the next midnight the free chest
        // returns.
        Pass(4 * 3600);
        Pass(1);
        Assert.Equal((WatchAd, false), (Text(free, "Price"), Shown(free, "blocker")));
        Pass(ToMidnight + 1);
        Assert.Equal("<color=#74E3E8FF>free</color>", Text(free, "Price"));
        // A card left with the shop stops its timers.
        free.OnClickFree();
        var price = free.transform.Find("Price").GetComponent<TMP_Text>();
        // Destroying the card stops its timer, so the text stays on the ad offer even past
        // midnight.
        UnityEngine.Object.Destroy(free.gameObject);
        Engine.Step(0f);
        Pass(ToMidnight + 1);
        Assert.Equal(WatchAd, price.text);
    }

    [Fact]
    public void MoneyCardShowsItsPackAndStorePrice()
    {
        Boot();
        OpenShop();
        var card = Cards<MoneyShopItem>("hardMoney")[4];
        // The fifth crystal card carries a +10 bonus line and its store price in USD; the first
        // card has no bonus line.
        Assert.Equal(("<sprite name=money_hard>100\n<indent=50%><voffset=-0.5mem><size=40><color=#FCCA4AFF><b>+10", "money_hard", "<color=#74E3E8FF>9.99</color> USD", false),
            (Text(card, "Name"), card.transform.Find("Icon").GetComponent<Image>().sprite.name, Text(card, "Price"), Shown(card, "blocker")));
        Assert.Equal("<sprite name=money_hard>10", Text(Cards<MoneyShopItem>("hardMoney")[0], "Name"));
    }

    [Fact]
    public void MoneyCardBuysFromTheStore()
    {
        Boot();
        OpenShop();
        PremiumShopScreen.CameFrom = "TopPlusButton";
        // Redrawn, the card still buys once a tap.
        var card = Cards<MoneyShopItem>("hardMoney")[4];
        // After Def is set again, one press still makes one click: only one event is added.
        card.Def = Resolve<LordaraLib.SharedLogic.Definitions>().BankCardsDefs[4];
        var events = GameStatistics.Events.Count;
        // The failed store purchase appears in the captured log, and real money stays at 20.
        Assert.Contains("the purchase of hard_100 failed", Log(() => Press(card)));
        Assert.Equal(events + 1, GameStatistics.Events.Count);
        Assert.StartsWith("ShopItemClick: hard_100, TopPlusButton", GameStatistics.Events.Last());
        Assert.Equal(20, Money.Real);
    }

    [Fact]
    public void FreeMoneyIsDailyThenByAdWithItsCountdown()
    {
        Boot();
        Pass(ToMidnight + 1);
        OpenShop();
        var free = Cards<MoneyShopItem>("hardMoney")[5];
        // After midnight the free-money card offers the day's reward.
        Assert.Equal(("<color=#74E3E8FF>free</color>", false), (Text(free, "Price"), Shown(free, "blocker")));
        // Redrawn, the card still gives one reward a tap.
        free.Def = Resolve<LordaraLib.SharedLogic.Definitions>().BankCardsDefs[5];
        Advertisement.ReadyPlacements.Add("rewardedVideo");
        // The press gives 5 crystals (20 → 25) and a reward popup, and turns the card to the ad
        // offer without showing an ad.
        Press(free);
        Assert.Equal((25, "<voffset=-0.08em>5</voffset> <size=50><sprite name=money_hard></size>", WatchAd, false),
            (Money.Real, Text(_gui.Get<QuestRewardPopupScreen>(), "amount"), Text(free, "Price"), Advertisement.isShowing));

        Press(free);
        // A finished ad gives 5 more (→ 30) and starts a two-hour cooldown, which reads 1:59:59 a
        // second later.
        Advertisement.End(ShowResult.Finished);
        Pass(1);
        Assert.Equal((30, Countdown(1, 59, 59)), (Money.Real, Text(free, "Price")));
        Assert.Contains("VideoWatched: PremiumShopScreen, FreeMoney, hard_free", GameStatistics.Events);
        // After 2 h and 1 s the ad offer is back.
        Pass(2 * 3600);
        Pass(1);
        Assert.Equal((WatchAd, false), (Text(free, "Price"), Shown(free, "blocker")));
        // The day ends during the ad's countdown: the daily reward is back and open.
        Pass(ToMidnight - 60);
        // An ad started 60 s before midnight and finished after it leaves the card on the daily
        // reward, open again.
        Press(free);
        Advertisement.End(ShowResult.Finished);
        Pass(61);
        Pass(1);
        Assert.Equal(("<color=#74E3E8FF>free</color>", false), (Text(free, "Price"), Shown(free, "blocker")));
        // A card left with the shop stops its timers.
        Press(free);
        var price = free.transform.Find("Price").GetComponent<TMP_Text>();
        var countdown = price.text;
        // Destroying the card freezes its countdown text for the next three hours.
        UnityEngine.Object.Destroy(free.gameObject);
        Engine.Step(0f);
        Pass(3 * 3600);
        Assert.Equal(countdown, price.text);
    }

    [Fact]
    public void SoftPackShowsItsPriceInGameMoney()
    {
        Boot();
        OpenShop();
        var soft = Cards<SoftMoneyShopItem>("softMoney").Single();
        // The soft pack gives 1000 plus a 200 bonus for 10 crystals.
        Assert.Equal(("<sprite name=money_soft>1000\n<indent=50%><voffset=-0.5mem><size=40><color=#FCCA4AFF><b>+200", "10 <sprite name=money_hard>", false),
            (Text(soft, "Name"), Text(soft, "Price"), Shown(soft, "blocker")));
    }

    [Fact]
    public void SoftPackIsBoughtAfterTheInGameConfirmation()
    {
        Boot();
        OpenShop();
        Press(Cards<SoftMoneyShopItem>("softMoney").Single());
        // The confirmation shows the total of 1200. Soft money stays at 1000 until the first
        // button adds it: 2200, with crystals 20 → 10.
        Assert.Equal("Buy <sprite name=money_soft>1000<color=#FCCA4AFF><b>+200</color><color=#ffffff><b>(1200)</b></color> for 10 <sprite name=money_hard>?", Text(Box, "description"));
        Assert.Equal(1000, Money.Ingame);
        Press(Box, "buttonA");
        Assert.Equal((2200, 10), (Money.Ingame, Money.Real));
    }

    // The day's deals: the Buggy's, the Jeep's and the Vulcan's.
    TokenShopItem[] Deals()
    {
        Boot();
        Command.TokenShopModule.RefreshShop();
        var ids = new[] { "deal_buggy", "deal_jeep", "deal_vulcan" };
        for (int i = 0; i < 3; i++) Resolve<TokenShopModule>().GetItemInSlot(i).ItemDefId = ids[i];
        OpenShop();
        return Cards<TokenShopItem>("tokenShop");
    }

    [Fact]
    public void DailyDealSlotShowsItsCard()
    {
        // The Buggy deal sells x10 for 200 soft money at level 2, with 5 of 20 tokens (slider 5/20
        // = 0.25), not upgradable, and its title is in the rarity colour.
        var deals = Deals();
        var rarity = Resolve<Rarity>().GetRarity(0).Color;
        Assert.Equal(("x10", "200 <sprite name=money_soft>", "2", "5/20", 0.25f, false, "<color=#CCCCCCFF>Buggy_name"),
            (Text(deals[0], "amount"), Text(deals[0], "price"), Text(deals[0], "level"), Text(deals[0], "tokenCount"), deals[0].transform.Find("slider").GetComponent<Slider>().value,
                Shown(deals[0], "upgradable"), Text(deals[0], "title")));
        // The glow takes rarity 0's colour at alpha 0.6.
        Assert.Equal(new Color(rarity.r, rarity.g, rarity.b, 0.6f), deals[0].transform.Find("glow").GetComponent<Image>().color);
        Assert.Equal(("x10", "150 <sprite name=money_soft>", "2", "0/20"), (Text(deals[2], "amount"), Text(deals[2], "price"), Text(deals[2], "level"), Text(deals[2], "tokenCount")));
        // An unbought deal shows its price, no bought mark and an active button.
        Assert.Equal((true, false, true), (Shown(deals[0], "price"), Shown(deals[0], "bought"), deals[0].transform.Find("button").GetComponent<Button>().interactable));
    }

    [Fact]
    public void DailyDealIsBoughtOnceAfterConfirmation()
    {
        var deal = Deals()[0];
        deal.Buy();
        Assert.Equal("Buy <color=#CCCCCCFF>Buggy_name </color><color=#ffffff><b>(x10)</b></color> for 200 <sprite name=money_soft>?", Text(Box, "description"));
        // Confirming spends 200 soft money (1000 → 800) and adds 10 tokens (5 → 15), then logs the
        // purchase.
        Press(Box, "buttonA");
        Assert.Equal((800, 15), (Money.Ingame, Money.Tokens("Buggy")));
        Assert.StartsWith("DailyDealPurchased: deal_buggy, False", GameStatistics.Events.Last());
        // A bought deal shows the bought mark, disables its button and updates the count to 15/20.
        Assert.Equal((false, true, false, "15/20"), (Shown(deal, "price"), Shown(deal, "bought"), deal.transform.Find("button").GetComponent<Button>().interactable, Text(deal, "tokenCount")));

        var events = GameStatistics.Events.Count;
        // A second Buy spends nothing and logs nothing.
        deal.Buy();
        Assert.Equal((events, 800), (GameStatistics.Events.Count, Money.Ingame));
    }

    [Fact]
    public void DialogsLeadToTheShopsTabsOrTellWhatIsInTheWay()
    {
        Boot();
        var dialogs = Resolve<DialogUtils>();
        dialogs.GoToSoftShop();
        // The box's second button opens the shop on the soft-money tab, whose tabs are read after
        // one frame.
        Press(Box, "buttonB");
        _shop = _gui.Get<PremiumShopScreen>();
        Engine.Step(0f);
        Assert.Equal(new[] { false, false, true, false, false }, TabsShown);
        dialogs.GoToPremiumShop();
        Assert.Equal(("Not enough crystals", "Cancel", "GoToBank"), (Text(Box, "description"), Text(Box, "buttonALabel"), Text(Box, "buttonBLabel")));
        // In the not-enough-crystals box, Cancel keeps the current tab and GoToBank switches to
        // the crystals tab.
        Press(Box, "buttonA");
        Assert.Equal(new[] { false, false, true, false, false }, TabsShown);
        dialogs.GoToPremiumShop();
        Press(Box, "buttonB");
        Assert.Equal(new[] { false, false, false, true, false }, TabsShown);

        // The conflict and hint dialogs only show their localization keys.
        dialogs.ShowChestConflict();
        Assert.Equal(("attention", "chest_opening_conflict"), (Text(Box, "caption"), Text(Box, "description")));
        dialogs.ShowUpgradeConflict();
        Assert.Equal("upgrade_conflict", Text(Box, "description"));
        dialogs.WhereToGetWeaponTokensHint();
        Assert.Equal(("NotEnoughCards", "weapon_tokens_hint"), (Text(Box, "caption"), Text(Box, "description")));
    }
}

/*
 * Boots the scene, takes the GUI and purchaser from the DI container, and drives the premium
 * screen, its pack cards and the free-stuff, offers and premium modules. It drives them through
 * commands, clicks and module events. Subscriptions are faked by setting the purchaser's
 * Subscription relative to the shared clock. Time moves only through Engine.Step, so cooldowns and
 * expiries are judged against SharedTime.Now. Purchases are observed through what they write to
 * Console. Event wiring is observed by reading the private delegate fields through reflection.
 */
using System;
using System.IO;
using System.Linq;
using DarkTonic.MasterAudio;
using DesertWars;
using LordaraLib.SharedLogic;
using LordaraLib.SharedLogic.Modules;
using LordaraLib.UI;
using TMPro;
using UnityDI;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Xunit;
using Command = LordaraLib.SharedLogicClient.SharedLogicCommand;

// The premium screen and its pack cards, the shop cards' base, and the free stuff, offers and premium rules, on the
// boot scene's services.
public class PremiumTests : SceneTest
{
    /// <summary>
    /// Set by Boot, and null until Boot runs; every test calls Boot first.
    /// </summary>
    Gui _gui;
    Purchaser _purchaser;

    /// <summary>
    /// Loads the scene and steps one zero-length frame before resolving, so the scene's start-up
    /// has run when the tests read the GUI and purchaser.
    /// </summary>
    void Boot()
    {
        BootScene.Load();
        Engine.Step(0f);
        _gui = Resolve<Gui>();
        _purchaser = Resolve<Purchaser>();
    }

    /// <summary>
    /// Every lookup goes to the container held by ContainerHolder, the one the booted scene's
    /// services were resolved from.
    /// </summary>
    static T Resolve<T>() => ContainerHolder.Container.Resolve<T>();
    /// <summary>
    /// Parts are found by name or path under root; Transform.Find returns null for a wrong name, so
    /// a typo fails with a null reference rather than an assertion. Shown reads activeSelf, so a
    /// part counts as shown even under an inactive parent.
    /// </summary>
    static string Text(Component root, string part) => root.transform.Find(part).GetComponent<TMP_Text>().text;
    static bool Shown(Component root, string part) => root.transform.Find(part).gameObject.activeSelf;
    /// <summary>
    /// The game's shared clock, which Engine.Step advances; tests compare against it rather than
    /// the system clock.
    /// </summary>
    static DateTime Now => Resolve<SharedTime>().Now;

    /// <summary>
    /// Replaces the purchaser's subscription with one for productId that ends left after the shared
    /// now; for example, three days gives an end three days ahead.
    /// </summary>
    void Subscribe(string productId, TimeSpan left) => _purchaser.Subscription = new SubscriptionInfo(productId, Now + left);

    /// <summary>
    /// Shows the premium screen as the main screen and steps a frame so its cards exist. It returns
    /// the cards under container in hierarchy order, where the tests read index 0 as the 7-day pack
    /// and index 1 as the 30-day pack.
    /// </summary>
    PremiumShopItem[] ShowPacks()
    {
        var screen = _gui.Show<PremiumScreen>(GuiScreenType.Main);
        Engine.Step(0f);
        return screen.transform.Find("container").GetComponentsInChildren<PremiumShopItem>();
    }

    // What the purchase writes to the log.
    static string Purchase(Action buy)
    {
        // Keeps the current writer so it can be put back after buy; whatever buy writes to Console
        // in between lands in the StringWriter, and an empty result means nothing was logged.
        var stdout = Console.Out;
        var log = new StringWriter();
        Console.SetOut(log);
        buy();
        Console.SetOut(stdout);
        return log.ToString();
    }

    /// <summary>
    /// Reads the non-public instance field named evt as a delegate, and reports whether any handler
    /// in its invocation list has target as its Target object.
    /// </summary>
    static bool Subscribed(object source, string evt, object target) =>
        ((Delegate)source.GetType().GetField(evt, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(source))
        .GetInvocationList().Any(handler => handler.Target == target);

    [Fact]
    public void ShopItemBaseIsWiredOnAwakeAndUnwiredOnDestroy()
    {
        Boot();
        // The card starts inactive, so adding PremiumShopItemBase does not run its Awake until the
        // button and _bestOffer are in place and the card is activated.
        var card = new GameObject("Card");
        card.SetActive(false);
        var button = BootScene.Child("Info", card.transform).AddComponent<Button>();
        // The button's own object stays inactive; invoking onClick directly still runs its
        // listeners.
        button.gameObject.SetActive(false);
        var item = card.AddComponent<PremiumShopItemBase>();
        Set(item, "_bestOffer", BootScene.Child("BestOffer", card.transform));
        card.SetActive(true);

        // Awake is expected to hide the best-offer badge and to hook the info button to the click
        // sound.
        Assert.False(Shown(item, "BestOffer"));
        button.onClick.Invoke();
        Assert.Equal(new[] { "UiClick" }, MasterAudio.Played);
        Assert.True(Subscribed(_purchaser, "OnProductsLoaded", item) && Subscribed(item.Localization, "OnChangeLocale", item));
        // Destroy takes effect at the end of the frame, so a step is needed before OnDestroy has
        // removed both handlers.
        UnityEngine.Object.Destroy(card);
        Engine.Step(0f);
        Assert.False(Subscribed(_purchaser, "OnProductsLoaded", item) || Subscribed(item.Localization, "OnChangeLocale", item));
    }

    [Fact]
    public void ShopItemShowsItsBadgesAndFreeParticles()
    {
        Boot();
        var card = ShowPacks()[0];
        Assert.True(Subscribed(_purchaser, "OnProductsLoaded", card));
        // The badges and ShowParticles are expected to show the best-offer badge and free-stuff
        // frame, and to activate and play both particle systems; HideParticles turns the frame and
        // particles off again.
        card.SetAsPopular();
        card.SetAsBestOffer();
        card.ShowParticles();
        var particles = card.GetComponentsInChildren<ParticleSystem>();
        Assert.True(Shown(card, "bestOffer") && Shown(card, "freeStuffFrame"));
        Assert.Equal(new[] { (true, true), (true, true) }, particles.Select(p => (p.gameObject.activeSelf, p.isPlaying)));
        card.HideParticles();
        Assert.False(Shown(card, "freeStuffFrame"));
        Assert.Equal(new[] { (false, false), (false, false) }, particles.Select(p => (p.gameObject.activeSelf, p.isPlaying)));
    }

    [Fact]
    public void PremiumPackCardShowsDurationPriceAndTheActiveSubscriptionsBorder()
    {
        Boot();
        // An active 30-day subscription with three days left, so the second card is the active
        // pack.
        Subscribe("premium_30", TimeSpan.FromDays(3));
        var cards = ShowPacks();
        Assert.Equal(("7 days <br><size=28><color=#FCCA4AFF>PREMIUM</color></size>", "+3 days free", "<color=#74E3E8FF>2.99</color> USD"),
            (Text(cards[0], "Name"), Text(cards[0], "freeLabel"), Text(cards[0], "Price")));
        Assert.Equal("icon_premium_7", cards[0].transform.Find("Icon").GetComponent<Image>().sprite.name);
        var rarity = Resolve<Rarity>();
        // The 7-day card's border takes the rarity-0 color and the active 30-day card's border the
        // rarity-3 color.
        Assert.Equal(new[] { rarity.GetRarity(0).Color, rarity.GetRarity(3).Color }, cards.Select(c => c.transform.Find("border").GetComponent<Image>().color));
    }

    [Fact]
    public void BuyingAPackGoesToTheStoreUnlessASubscriptionIsActive()
    {
        Boot();
        var card = ShowPacks()[0];
        // With no subscription the click goes to the store, and the store's failure here shows up
        // in the log.
        Assert.Contains("the purchase of premium_7 failed", Purchase(card.OnClickBuy));

        Subscribe("premium_7", TimeSpan.FromDays(1));
        // With an active subscription for this same pack nothing reaches the store; the message
        // box is fetched after the click because the click is what shows it.
        Assert.Equal("", Purchase(card.OnClickBuy));
        var box = _gui.Get<GenericMessageBoxScreen>();
        Assert.Equal(("subscription_dublicate_warning", "OK"), (Text(box, "description"), Text(box, "buttonALabel")));
        // A subscription to the other pack gives the change error in the same box instead of the
        // duplicate warning.
        Subscribe("premium_30", TimeSpan.FromDays(1));
        card.OnClickBuy();
        Assert.Equal("subscription_change_error", Text(box, "description"));
    }

    [Fact]
    public void PremiumScreenListsThePacksButTestOnesAndShowsTheTimeLeft()
    {
        Boot();
        // 7 days 12:04:05 left of a 30-day subscription.
        Subscribe("premium_30", new TimeSpan(7, 12, 4, 5));
        var cards = ShowPacks();
        var screen = _gui.Get<PremiumScreen>();
        // Only the 30-day card carries the best-offer badge.
        Assert.Equal(new[] { ("7", false), ("30", true) }, cards.Select(c => (Text(c, "Name").Split(' ')[0], Shown(c, "bestOffer"))));
        Assert.Equal((false, false, true, 450f), (Shown(screen, "Pack"), Shown(screen, "blocker"), Shown(screen, "noAdsTxt"), ((RectTransform)screen.transform.Find("perksBackground")).sizeDelta.y));
        Assert.Equal("7 days 12:04:05", Text(screen, "remainTime"));
        // 7 days 12:04:05 is about 7.5 days, and 7.5 of 30 days is 0.25; the fill is compared to
        // three decimals.
        Assert.Equal(0.25f, screen.transform.Find("image").GetComponent<Image>().fillAmount, 3);

        // Under a day the days part is dropped, and one frame step is enough for the screen to
        // redraw the time.
        Subscribe("premium_30", new TimeSpan(23, 59, 59));
        Engine.Step(0f);
        Assert.Equal("23:59:59", Text(screen, "remainTime"));
    }

    [Fact]
    public void BoughtPremiumIsConfirmedAFrameLaterAndTheScreenCloses()
    {
        Boot();
        ShowPacks();
        var screen = _gui.Get<PremiumScreen>();
        // Raises the premium module's buy event directly; the screen stays open through the rest
        // of this frame.
        Resolve<PremiumModule>().OnBuyPremium.Invoke();
        Assert.True(screen.gameObject.activeSelf);
        // One frame later the congratulation box is shown and the premium screen is closed.
        Engine.Step(0f);
        var box = _gui.Get<GenericMessageBoxScreen>();
        Assert.Equal(("icon_premium_crown", "Congratulations", "premium_activated", "OK"),
            (box.transform.Find("icon").GetComponent<Image>().sprite.name, Text(box, "caption"), Text(box, "description"), Text(box, "buttonALabel")));
        Assert.False(screen.gameObject.activeSelf);
    }

    [Fact]
    public void PremiumScreenItemShowsItsPackAndBuysOnClick()
    {
        Boot();
        var go = new GameObject("Item");
        // The item stays inactive while Parts and Child add the price, icon and name parts and Set
        // fills Name, so its Awake runs only once all of them exist.
        go.SetActive(false);
        var item = BootScene.Parts(go.AddComponent<PremiumScreenItem>(), "Price", typeof(TextMeshProUGUI), "Icon", typeof(Image));
        var label = BootScene.Child("Name", go.transform);
        label.AddComponent<TextMeshProUGUI>();
        Set(item, "Name", label.AddComponent<LocalizeTextmeshProUGUI>());
        go.SetActive(true);
        // Assigning Def (the second pack def) redraws price, name key and icon at once, without a
        // frame step.
        item.Def = Resolve<Definitions>().PremiumPackDefs[1];
        Assert.Equal(("7.99 USD", "premium_30_name", "icon_premium_30"), (Text(item, "Price"), Text(item, "Name"), item.transform.Find("Icon").GetComponent<Image>().sprite.name));
        // A pointer click with null event data buys just as the button does.
        Assert.Contains("the purchase of premium_30 failed", Purchase(() => item.OnPointerClick(null)));
        // With _clickable false, OnClickBuy makes no store call, so nothing is logged.
        Set(item, "_clickable", false);
        Assert.Equal("", Purchase(item.OnClickBuy));
    }

    [Fact]
    public void FreeStuffIsDailyThenByAdAfterItsCooldown()
    {
        Boot();
        var freeStuff = Resolve<FreeStuffModule>();
        var money = Resolve<MoneyModule>();
        var claimed = new System.Collections.Generic.List<FreeStuffModule.CooldownTypes>();
        freeStuff.OnAdsStuffClaimed.Subscribe(claimed.Add);
        // A second daily claim on the same day adds nothing; hard money ends at 25.
        Command.FreeStuffModule.GiveDailyHardToPlayer("hard_free");
        Command.FreeStuffModule.GiveDailyHardToPlayer("hard_free");
        Assert.Equal(25, money.Real);
        Assert.True(freeStuff.IsOnDailyCooldown(FreeStuffModule.CooldownTypes.Premium, Now) && freeStuff.HasFreeMoney(Now));

        // The first ad claim adds 5 (25 to 30) and starts the premium ad cooldown; the second,
        // inside that cooldown, adds nothing, and HasFreeMoney turns false.
        Command.FreeStuffModule.GiveAdsHardToPlayer("hard_free");
        Command.FreeStuffModule.GiveAdsHardToPlayer("hard_free");
        Assert.Equal((30, false), (money.Real, freeStuff.HasFreeMoney(Now)));
        // The ad cooldown runs 7200 seconds, two hours, and the claimed event fired once, with
        // Premium.
        Assert.Equal((7200d, "Premium"), (freeStuff.RemainingToOpenTime(FreeStuffModule.CooldownTypes.Premium, Now).TotalSeconds, string.Join(", ", claimed)));
        // Soft money and the crate have cooldowns of their own, still open after the premium
        // claims.
        Assert.True(freeStuff.HasFreeSoftMoney(Now) && freeStuff.HasFreeCrate(Now));

        Time.fixedDeltaTime = 60f;
        Engine.Step(7200f);
        // After the two hours the ad claim is open again while the daily cooldown still holds; a
        // further day ends that too.
        Assert.True(freeStuff.HasFreeMoney(Now) && !freeStuff.IsOnAdsCooldown(FreeStuffModule.CooldownTypes.Premium, Now));
        Engine.Step(86400f);
        Assert.False(freeStuff.IsOnDailyCooldown(FreeStuffModule.CooldownTypes.Premium, Now));
    }

    [Fact]
    public void FreeChestGivesOneOfItsDropsOrNullWhenNotOpen()
    {
        Boot();
        var money = Resolve<MoneyModule>();
        // The golden chest gives exactly one reward, either soft_500 (soft money 1000 to 1500) or
        // jeep_5 (five Jeep tokens, soft money unchanged at 1000).
        var reward = Command.FreeStuffModule.GiveDailyChestToPlayer("chest_golden").Single().Id;
        Assert.Contains((reward, money.Ingame, money.Tokens("Jeep")), new[] { ("soft_500", 1500, 0), ("jeep_5", 1000, 5) });
        // Repeat claims return null: the daily one at once, and the ad one after a single success;
        // then no free crate is left.
        Assert.Null(Command.FreeStuffModule.GiveDailyChestToPlayer("chest_golden"));
        Assert.NotNull(Command.FreeStuffModule.GiveAdsChestToPlayer("chest_golden"));
        Assert.Null(Command.FreeStuffModule.GiveAdsChestToPlayer("chest_golden"));
        Assert.False(Resolve<FreeStuffModule>().HasFreeCrate(Now));

        var ingame = money.Ingame;
        // The daily soft claim adds 100 soft money.
        Command.FreeStuffModule.GiveDailySoftToPlayer("soft_free");
        Assert.Equal(ingame + 100, money.Ingame);
    }

    [Fact]
    public void OffersAreGivenOnceAndEndWhenBoughtOrTheirTimeIsUp()
    {
        Boot();
        var offers = Resolve<OffersModule>();
        // The boot's menu gave the new offers; another update adds none.
        var added = offers.GetCurrentOffersList().Count;
        Command.DesertWarsOffersModule.UpdateOffers();
        Assert.Equal((added, false, true, true), (offers.GetCurrentOffersList().Count, offers.HasNewOffers(), offers.HasOffer(OfferType.Personal), offers.HasOfferForItem("Jeep")));

        // Claiming or closing the starter offer while its time runs leaves it available.
        Command.DesertWarsOffersModule.ClaimFreeOffer("offer_starter");
        Command.DesertWarsOffersModule.CloseExpiredOffer("offer_starter");
        Assert.True(offers.IsOfferAvailable("offer_starter"));

        // After two days the starter offer ends; the gift has no end, so its timer restarts.
        Time.fixedDeltaTime = 60f;
        Engine.Step(48 * 3600f);
        // After 48 hours closing ends the starter, so no personal offer remains and none counts as
        // new.
        Command.DesertWarsOffersModule.CloseExpiredOffer("offer_starter");
        Command.DesertWarsOffersModule.CloseExpiredOffer("offer_weekly_gift");
        var gift = offers.GetCurrentOffer(OfferType.Weekly);
        Assert.Equal((false, false), (offers.HasOffer(OfferType.Personal), offers.HasNewOffers()));
        // The gift's remaining time restarts at the time to the next midnight; at 18:00 that would
        // be 6 hours.
        Assert.Equal(Now.Date.AddDays(1) - Now, offers.RemainTime(gift, Now));

        var bought = new System.Collections.Generic.List<string>();
        offers.OnBuyOffer.Subscribe((def, rewards) => bought.Add(def.Id + ": " + string.Join(", ", rewards.Select(r => r.Id))));
        // Claiming the gift raises the buy event with its id and rewards, adds 500 soft money
        // (1000 to 1500) and makes the gift unavailable.
        Command.DesertWarsOffersModule.ClaimFreeOffer("offer_weekly_gift");
        Assert.Equal(("offer_weekly_gift: soft_500", 1500, false), (string.Join("; ", bought), Resolve<MoneyModule>().Ingame, offers.IsOfferAvailable("offer_weekly_gift")));
    }
}

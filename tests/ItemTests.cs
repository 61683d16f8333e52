/*
 * Boots the scene and registers a small localization table, then builds item cards, tooltips,
 * token-pack screens, chest odds and chip pickers under the Gui canvas to check what they show and
 * do. Card and UI create their objects inactive, fill the serialized fields through
 * BootScene.Parts, and only then activate them. This way the components' Awake and OnEnable see
 * complete fields. Tests change state through the money, upgrades and cars modules and then call
 * Setup again or step the engine, because a card shows module state only when it is set up or
 * updated.
 */
using System;
using System.Linq;
using System.Text;
using DesertWars;
using LordaraLib.SharedLogic;
using LordaraLib.SharedLogic.Defs;
using LordaraLib.SharedLogic.Modules;
using LordaraLib.UI;
using TMPro;
using UnityDI;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The item cards, hints and packs of the garage and shops, on the boot scene's services and screens.
public class ItemTests : SceneTest
{
    /// <summary>
    /// Set by Boot. Helpers that use the canvas, such as UI, must run after Boot.
    /// </summary>
    Gui _gui;

    void Boot()
    {
        BootScene.Load();
        _gui = Resolve<Gui>();
        // Registered after the scene load, so the hint, car-name and free-amount texts format with
        // these three entries. The SpeedParameter hint is expected to come back as its bare key.
        ContainerHolder.Container.RegisterInstance(new LocalizationData(new LocalizationDefContainer
        {
            LocalizationDef =
            {
                new LocalizationDef { Key = "CarTokenHint", en_US = "Parts for {0}" },
                new LocalizationDef { Key = "Jeep_name", en_US = "Jeep" },
                new LocalizationDef { Key = "n_free", en_US = "{0} free" }
            }
        }));
    }

    static T Resolve<T>() => ContainerHolder.Container.Resolve<T>();

    static string Text(Component root, string part) => root.transform.Find(part).GetComponent<TMP_Text>().text;

    // A UI object under the canvas, its fields set before it wakes.
    T UI<T>(string name, params object[] fields) where T : Component
    {
        var go = new GameObject(name, typeof(RectTransform));
        // Deactivating first holds back the added component's Awake and OnEnable until its fields
        // are filled and the object is activated again.
        go.SetActive(false);
        // Passing false keeps the new object's local position, rotation and scale under the canvas
        // instead of preserving its world placement.
        go.transform.SetParent(_gui.Canvas.transform, false);
        var component = BootScene.Parts(go.AddComponent<T>(), fields);
        go.SetActive(true);
        return component;
    }

    // A garage card as its prefab holds it.
    ItemView Card()
    {
        var go = new GameObject("Card", typeof(RectTransform));
        go.SetActive(false);
        // Each name is paired with the type of part created for it. The tests then look up
        // children named like these fields without the leading underscore, such as partsAmount and
        // upgradeSliderFill.
        var card = BootScene.Parts(go.AddComponent<ItemView>(), "_lockedState", typeof(GameObject), "_highlight", typeof(GameObject), "_readyToUnlockState", typeof(GameObject),
            "_upgradeSliderCanvasGroup", typeof(GameObject), "_upgradeLevelTxt", typeof(GameObject), "_icon", typeof(Image), "_partsAmount", typeof(TextMeshProUGUI),
            "_upgradeTime", typeof(TextMeshProUGUI), "_upgradeLevel", typeof(TextMeshProUGUI), "_upgradeSliderFill", typeof(Image), "_upgradeMarker", typeof(UpgradeMarker),
            "_upgradeInProgress", typeof(ParticleSystem), "_selected", typeof(Image), "_equipped", typeof(Image));
        // The upgrade marker part needs its own _marker child, which the Buggy test finds at
        // upgradeMarker/marker once the card has enough parts.
        BootScene.Parts(go.GetComponentInChildren<UpgradeMarker>(true), "_marker", typeof(GameObject));
        // A single rarity image on a child named Frame, so the colour check reads that one Image.
        Set(card, "_rarityImages", new[] { BootScene.Child("Frame", go.transform).AddComponent<Image>() });
        Set(card, "_defaultSliderSprite", new Sprite());
        Set(card, "_readySliderSprite", new Sprite());
        Set(card, "_readyUpgradeSignColor", Color.cyan);
        // The locked Jeep card is expected to draw its icon with this material's shader.
        Set(card, "_lockedMaterial", new Material(Shader.Find("UI/Locked")));
        // Activated only after every field above is set.
        go.SetActive(true);
        return card;
    }

    /// <summary>
    /// activeSelf reads the part's own flag and ignores whether its parents are active.
    /// </summary>
    static bool Shown(Component card, string part) => card.transform.Find(part).gameObject.activeSelf;
    static Image Fill(ItemView card) => card.transform.Find("upgradeSliderFill").GetComponent<Image>();

    [Fact]
    public void ItemViewDrawsCarAndWeaponCardsFromTheModules()
    {
        Boot();
        var defs = Resolve<Definitions>();
        var buggy = Card();
        buggy.Setup(defs.CarDefDict["Buggy"]);
        // The Buggy starts with 5 of 20 parts, so the fill is 5 / 20 = 0.25 and neither the ready
        // nor the locked state shows.
        Assert.Equal(("5/20", 0.25f, false, false), (Text(buggy, "partsAmount"), Fill(buggy).fillAmount, Shown(buggy, "readyToUnlockState"), Shown(buggy, "lockedState")));
        Assert.Equal((1, "1", true), (buggy.Level, Text(buggy, "upgradeLevel"), buggy.Equipped));
        Assert.Equal(Resolve<Rarity>().GetRarity(0).Color, buggy.transform.Find("Frame").GetComponent<Image>().color);

        // Adding 25 parts gives 30 of 20. Setup must run again to redraw. The count is coloured,
        // the fill is capped at 1 instead of 1.5, and it takes the ready colour.
        Resolve<MoneyModule>().AddTokens("Buggy", 25);
        buggy.Setup(defs.CarDefDict["Buggy"]);
        Assert.Equal(("<color=#48D2F9FF>30</color>/20", 1f, true, Color.cyan), (Text(buggy, "partsAmount"), Fill(buggy).fillAmount, Shown(buggy, "readyToUnlockState"), Fill(buggy).color));
        Assert.True(buggy.transform.Find("upgradeMarker/marker").gameObject.activeSelf);

        var jeep = Card();
        jeep.Setup(defs.CarDefDict["Jeep"]);
        // The Jeep has no parts and is not unlocked, so it is drawn locked and not equipped.
        Assert.Equal(("0/40", true, false, "UI/Locked"), (Text(jeep, "partsAmount"), Shown(jeep, "lockedState"), jeep.Equipped, jeep.transform.Find("icon").GetComponent<Image>().material.shader.name));

        var vulcan = Card();
        vulcan.Setup(defs.WeaponDefDict["Vulcan"]);
        // Weapons are drawn the same way: Vulcan is owned and equipped at level 1, while RailGun
        // needs 30 parts and is locked.
        Assert.Equal(("0/20", false, true, 1), (Text(vulcan, "partsAmount"), Shown(vulcan, "lockedState"), vulcan.Equipped, vulcan.Level));
        var railGun = Card();
        railGun.Setup(defs.WeaponDefDict["RailGun"]);
        Assert.Equal(("RailGun", "0/30", true, false), (railGun.ItemId, Text(railGun, "partsAmount"), Shown(railGun, "lockedState"), railGun.Equipped));
    }

    [Fact]
    public void ItemViewCountsDownTheUpgradeOnItsOwnCardOnly()
    {
        Boot();
        var defs = Resolve<Definitions>();
        // These parts pay for the Buggy_1 upgrade bought below. They stay under the card's own
        // upgrade threshold.
        Resolve<MoneyModule>().AddTokens("Buggy", 15);
        var buggy = Card();
        buggy.Setup(defs.CarDefDict["Buggy"]);
        var jeep = Card();
        jeep.Setup(defs.CarDefDict["Jeep"]);
        Resolve<UpgradesModule>().BuyUpgrade("Buggy_1");
        // Half a second into a one-minute upgrade, only the Buggy card counts down, at 0:59, and
        // hides its slider. The Jeep card, bound to another item, keeps an empty timer.
        Engine.Step(0.5f);
        Assert.Equal(("0:59", false), (Text(buggy, "upgradeTime"), Shown(buggy, "upgradeSliderCanvasGroup")));
        Assert.Equal(("", true), (Text(jeep, "upgradeTime"), Shown(jeep, "upgradeSliderCanvasGroup")));
        // After sixty more seconds the upgrade is done: the timer clears, the slider returns, and
        // CarsModule reports Buggy_1 as the Buggy's upgrade.
        Engine.Step(60f);
        Assert.Equal(("", true), (Text(buggy, "upgradeTime"), Shown(buggy, "upgradeSliderCanvasGroup")));
        Assert.Equal("Buggy_1", Resolve<CarsModule>().GetUpgrade("Buggy").Id);
    }

    [Fact]
    public void ItemViewStateSettersAndClickSelectIt()
    {
        Boot();
        var card = Card();
        ItemView selected = null;
        card.OnSelect += item => selected = item;
        // A null event is passed, so this relies on the click path not reading its event data.
        // OnClick then raises the same OnSelect.
        card.OnPointerClick(null);
        Assert.Same(card, selected);
        selected = null;
        card.OnClick();
        Assert.Same(card, selected);

        card.Level = 4;
        card.Selected = false;
        card.Equipped = true;
        card.SetUpgradeInProgress(true);
        card.HighLight(true);
        Assert.Equal(("4", false, true, true), (Text(card, "upgradeLevel"), card.transform.Find("selected").GetComponent<Image>().enabled, card.Equipped, Shown(card, "highlight")));
        Assert.True(card.transform.Find("upgradeInProgress").GetComponent<ParticleSystem>().isPlaying);
        // Deactivating the card turns its highlight off, so a highlight does not survive the card
        // being hidden.
        card.gameObject.SetActive(false);
        Assert.False(Shown(card, "highlight"));
    }

    [Fact]
    public void TooltipShowsItsHintOnTapAndClosesWithItsControl()
    {
        Boot();
        var tooltip = UI<Tooltip>("Hint");
        // The Jeep hint fills the CarTokenHint format with the car name, bolded and coloured by
        // rarity 2. The expected string is built from the same Rarity service.
        tooltip.SetupTooltip(Tooltip.TipType.CarToken, Resolve<Definitions>().CarDefDict["Jeep"]);
        tooltip.GetComponent<Button>().onClick.Invoke();
        var popup = _gui.Get<TooltipPopup>();
        Assert.Equal("Parts for <color=#" + Resolve<Rarity>().GetRarity(2).GetHexColor() + "><b>Jeep</b></color>", Text(popup, "text"));
        // The popup opens as the top dialog.
        Assert.Equal((Component)popup, _gui.TopDialog);

        tooltip.SetupTooltip(Tooltip.TipType.SpeedParameter);
        tooltip.GetComponent<Button>().onClick.Invoke();
        Assert.Equal("SpeedHint", Text(_gui.Get<TooltipPopup>(), "text"));
        // Hiding the control closes its popup within one step.
        tooltip.gameObject.SetActive(false);
        Engine.Step(0.1f);
        Assert.Null(_gui.Get<TooltipPopup>());
    }

    [Fact]
    public void TooltipPopupSitsBesideItsControlWithItsTextAndAnyTapClosesIt()
    {
        Boot();
        var control = UI<RectTransform>("Control");
        control.sizeDelta = new Vector2(80, 50);
        var popup = _gui.Show<TooltipPopup>(GuiScreenType.TooltipPopup, false);
        var box = popup.transform.Find("popup");
        var arrow = (RectTransform)popup.transform.Find("arrow");
        // The expected offsets follow from the 80 by 50 control and the popup's own layout. With
        // Up, the box keeps the offset's x and the arrow is unrotated. With Left, the box moves
        // left and the arrow turns 90 degrees.
        popup.DoShow(Tooltip.Side.Up, control, new Vector3(10, 0, 0));
        Assert.Equal((new Vector3(10, 155, 0), new Vector2(-10, -90), 0f), (box.localPosition, arrow.anchoredPosition, Mathf.Round(arrow.localEulerAngles.z)));
        popup.DoShow(Tooltip.Side.Left, control, Vector3.zero);
        Assert.Equal((new Vector3(-290, 0, 0), new Vector2(210, 0), 90f), (box.localPosition, arrow.anchoredPosition, Mathf.Round(arrow.localEulerAngles.z)));
        Assert.Throws<NotImplementedException>(() => popup.DoShow(Tooltip.Side.Down, control, Vector3.zero));

        popup.SetText(new StringBuilder("Hint"));
        Assert.Equal("Hint", Text(popup, "text"));
        // A held mouse button closes the popup on the next step, wherever it was pressed.
        Input.SetKey(KeyCode.Mouse0, true);
        Engine.Step(0.1f);
        Assert.Null(_gui.Get<TooltipPopup>());
    }

    [Fact]
    public void TokenPackItemOnValidateTakesItsButton()
    {
        var pack = new GameObject("Pack").AddComponent<TokenPackItem>();
        // SendMessage reaches OnValidate by name, since it runs without the scene or the
        // container.
        pack.SendMessage("OnValidate");
        Assert.Same(pack.GetComponent<Button>(), pack.button);
    }

    static TokenPackItem[] Packs(TokenPacksScreen screen) =>
        screen.transform.Find("Packs").GetComponentsInChildren<TokenPackItem>().ToArray();

    [Fact]
    public void TokenPacksScreenShowsThePartPacksOrTheUnlockPackOfAnItem()
    {
        Boot();
        var screen = _gui.Show<TokenPacksScreen>(GuiScreenType.TokenPacksScreen, false);
        screen.ShowPacksForItemId("Buggy");
        // The screen fills its packs over the next frame, so every check follows an Engine.Step.
        Engine.Step(0.1f);
        var packs = Packs(screen);
        Assert.Equal(new[] { "\u0445" + "10", "\u0445" + "20", "\u0445" + "50" }, packs.Select(p => p.packAmountText.text));
        Assert.Equal(new[] { "", "+2 free", "+10 free" }, packs.Select(p => p.packFreeAmountText.text));
        Assert.Equal(new[] { "0.99 USD", "1.99 USD", "3.99 USD" }, packs.Select(p => p.priceText.text));
        Assert.Equal(new[] { 1f, 1.1f, 1.2f }, packs.Select(p => p.icon.transform.localScale.x));
        // The first pack's blur takes the colour and alpha of rarity 0.
        Assert.Equal(Resolve<Rarity>().GetRarity(0).ColorWithAlpha, packs[0].blur.color);
        Assert.Equal((-560f, false), (((RectTransform)screen.transform.Find("screenContainer")).sizeDelta.x, Shown(screen, "blocker")));

        // On this second showing the blocker is active. A locked item such as the Jeep gets the
        // single unlock pack instead of the part packs, and its container is wider.
        _gui.Hide(screen.gameObject);
        screen = _gui.Show<TokenPacksScreen>(GuiScreenType.TokenPacksScreen, false);
        Engine.Step(0.1f);
        Assert.True(Shown(screen, "blocker"));
        screen.ShowPacksForItemId("Jeep");
        Engine.Step(0.1f);
        var unlock = screen.transform.Find("Pack").GetComponent<TokenPackItem>();
        Assert.Equal(("4.99 USD", true, false), (unlock.priceText.text, unlock.gameObject.activeSelf, Shown(screen, "Packs")));
        Assert.Equal(-1000f, ((RectTransform)screen.transform.Find("screenContainer")).sizeDelta.x);
    }

    [Fact]
    public void TokenPacksScreenBuyingAPackLogsTheClickAndCloses()
    {
        Boot();
        var screen = _gui.Show<TokenPacksScreen>(GuiScreenType.TokenPacksScreen, false);
        screen.ShowPacksForItemId("Buggy");
        Engine.Step(0.1f);
        // The click only logs the shop click and closes the screen. It grants nothing here, so the
        // Buggy keeps its starting 5 parts.
        Packs(screen)[1].button.onClick.Invoke();
        Assert.Equal("ShopItemClick: buggy_tokens_20, NotEnoughCarTokens, 1", GameStatistics.Events.Last());
        Assert.False(screen.gameObject.activeSelf);
        Assert.Equal(5, Resolve<MoneyModule>().Tokens("Buggy"));

        screen = _gui.Show<TokenPacksScreen>(GuiScreenType.TokenPacksScreen, false);
        screen.ShowPacksForItemId("Jeep");
        Engine.Step(0.1f);
        // The unlock pack behaves the same way: the screen closes and the Jeep stays locked.
        screen.transform.Find("Pack").GetComponent<TokenPackItem>().button.onClick.Invoke();
        Assert.False(screen.gameObject.activeSelf);
        Assert.False(Resolve<CarsModule>().IsCarUnlocked("Jeep"));
    }

    [Fact]
    public void LootboxProbabilityShowsAChestsOddsInAMessageBox()
    {
        Boot();
        var odds = Make<LootboxProbability>("Odds");
        odds.ShowInfo("battle_crate", "battle_crate_name");
        var box = _gui.Get<GenericMessageBoxScreen>();
        // Each drop line gives the item, amount and chance and ends with a newline. For
        // battle_crate the two chances, 12.5% and 87.5%, sum to 100%.
        Assert.Equal(("battle_crate_name", "Buggy x10: 12.5%\nbank_inapp x100: 87.5%\n", "OK"), (Text(box, "caption"), Text(box, "description"), Text(box, "buttonALabel")));
        // An unknown chest id yields an empty description.
        Assert.Equal(string.Empty, odds.GetChestDescById("chest_unknown"));
    }

    [Fact]
    public void ChipItemsShowTheirChipAndAClickSelectsOne()
    {
        Boot();
        var picker = _gui.Show<ChipPicker>(GuiScreenType.Child, false);
        var chips = picker.GetComponentsInChildren<ChipItem>();
        // The picker lists one item per chip, in instance order. The first chip is installed, not
        // selected, and its name is coloured by rarity 2.
        Assert.Equal(new[] { "chip_1", "chip_2" }, chips.Select(c => c.InstanceId));
        Assert.Equal("<color=#" + Resolve<Rarity>().GetRarity(2).GetHexColor() + ">Turbo</color>", Text(chips[0], "name"));
        Assert.Equal((true, false, false), (Shown(chips[0], "installed"), Shown(chips[1], "installed"), Shown(chips[0], "selected")));
        // Clicking the second chip moves the selection to it and clears it from the first.
        chips[1].Click();
        Assert.Equal((false, true, true), (chips[0].IsSelected, chips[1].IsSelected, Shown(chips[1], "selected")));
    }
}

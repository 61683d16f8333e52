// The main menu's screens as their prefabs hold them: the menu with its chest slots, roulette and banners, the quest
// screen's tabs, the chest popup, the leaderboard, the battle crate popup and the top bar.
using System.Linq;
using DesertWars;
using LordaraLib.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static BootScene;

public static class MainMenuPrefabs
{
    // The menu: its four menu buttons, the slot template copied into each of the four slots, the king chest, the battle chest's
    // price, timer and roulette, the offer banners and the signs (the highlight off).
    public static GameObject MainMenuScreen()
    {
        var prefab = ScreenPrefab<MainMenuScreen>("_controlsPanel", typeof(GameObject), "_kingChestButton", typeof(Button), "_spinBattleChestButton", typeof(Button),
            "_battleChestInfoButton", typeof(Button), "_rollChestPrice", typeof(TextMeshProUGUI), "_kingChestCounter", typeof(TextMeshProUGUI), "_cooldownText", typeof(TextMeshProUGUI),
            "_chestTimer", typeof(TextMeshProUGUI), "_kingChestSlider", typeof(Slider), "_cooldownBlocker", typeof(GameObject), "_highlight", typeof(GameObject),
            "_hasAnyUnlockSign", typeof(GameObject), "_carUpgradeSign", typeof(GameObject), "_battlePointsIndicator", typeof(CanvasGroup));
        var screen = prefab.GetComponent<MainMenuScreen>();
        prefab.transform.Find("highlight").gameObject.SetActive(false);
        Set(screen, "_menuButton", MenuButton());
        Set(screen, "_chestSlotPrefab", ChestSlot(Child("Slots", prefab.transform).transform));
        Set(screen, "_kingChestCanOpenEffects", new[] { Child("KingChestGlow", prefab.transform) });
        // The menu's banners are shown: it only hides one that has no offer.
        var banners = new[] { MenuPrefabs.OfferBanner(prefab.transform), MenuPrefabs.OfferBanner(prefab.transform) };
        banners[1].name = "XmassBanner";
        foreach (var banner in banners) banner.gameObject.SetActive(true);
        Set(screen, "_offerBanner", banners[0]);
        Set(screen, "_xmassBanner", banners[1]);
        Set(screen, "_roulette", Roulette(prefab.transform));
        Parts(Child("PlayButton", prefab.transform).AddComponent<PlayButton>(), "_normal", typeof(GameObject), "_pressed", typeof(GameObject), "_content", typeof(RectTransform));
        return prefab;
    }

    // The quest screen: a menu button and a tab for the daily bonus, combat missions, career goals and achievements, with their pages.
    public static GameObject QuestScreen()
    {
        var prefab = ScreenPrefab<QuestScreen>("_controlsPanel", typeof(GameObject));
        var screen = prefab.GetComponent<QuestScreen>();
        Set(screen, "_menuButton", MenuButton());
        screen.tabs = new[] { "DailyBonus", "CombatMissions", "CareerGoals", "Achievements" }
            .Select(name => Parts(Child(name, prefab.transform).AddComponent<TabElement>(), "_canvasGroup", typeof(CanvasGroup), "_isActive", typeof(GameObject))).ToList();
        QuestPrefabs.DailyRewardsPage(screen, screen.tabs[0]);
        QuestPrefabs.QuestPage(screen.tabs[1]);
        QuestPrefabs.CareerPage(screen.tabs[2]);
        QuestPrefabs.AchievementsPage(screen.tabs[3]);
        return prefab;
    }

    // The chest popup: title, picture and description, the timers and their bars, the open, open-now, ad and premium buttons,
    // the close buttons, and the rewards' carousel with its edge fades; it fades out when it closes.
    public static GameObject ChestPopupScreen()
    {
        var prefab = ScreenPrefab<ChestPopupScreen>("_chestTitle", typeof(TextMeshProUGUI), "_rewardsText", typeof(TextMeshProUGUI), "_chestImage", typeof(Image),
            "_openButton", typeof(Button), "_openNowButton", typeof(Button), "_reduceTimeButton", typeof(Button), "_okButton", typeof(Button), "_premiumTimeButton", typeof(Button),
            "_premiumIndicator", typeof(Button), "_closeOnTapAnywhere", typeof(Button), "_closeButton", typeof(Button), "_hint", typeof(RectTransform),
            "_rewardsContainer", typeof(RectTransform), "_rewardsDescriptionContainer", typeof(RectTransform), "_isOpeningContainer", typeof(GameObject), "_carousel", typeof(Carousel),
            "_leftFade", typeof(Image), "_rightFade", typeof(Image), "_timeLeft", typeof(TextMeshProUGUI), "_premiumTime", typeof(TextMeshProUGUI),
            "_openButtonTime", typeof(TextMeshProUGUI), "_openNowButtonCost", typeof(TextMeshProUGUI), "_reduceTimeButtonTime", typeof(TextMeshProUGUI),
            "_timeLeftSlider", typeof(Slider), "_timeLeftPremiumSlider", typeof(Slider));
        var carousel = prefab.GetComponentInChildren<Carousel>(true);
        carousel.scrollRect = carousel.gameObject.AddComponent<ScrollRect>();
        carousel.scrollRect.horizontalScrollbar = Child("Scrollbar", carousel.transform).AddComponent<Scrollbar>();
        prefab.AddComponent<PopUpBackgroundAnim>();
        return prefab;
    }

    public static GameObject DesertWarsLeaderboard() => ScreenPrefab<DesertWarsLeaderboard>();

    public static GameObject BattleCratePopup() => ScreenPrefab<BattleCratePopup>();

    static MenuButton MenuButton() => MenuPrefabs.MenuButton(Engine.CreatePrefab("MenuButton"));

    // A chest slot: its button, the empty slot's plus, the chest with its icon by rarity, timers and state marks, and its animations.
    static GameObject ChestSlot(Transform parent)
    {
        var slot = Parts(Child("ChestSlot", parent).AddComponent<ChestSlot>(), "SlotButton", typeof(Button), "Plus", typeof(GameObject), "ChestBlock", typeof(GameObject),
            "IsOpening", typeof(GameObject), "SpeedUpButton", typeof(GameObject), "NotOpening", typeof(GameObject), "Glow", typeof(GameObject), "Icon", typeof(Image),
            "OpenTime", typeof(TextMeshProUGUI), "TimeLeft", typeof(TextMeshProUGUI), "_animator", typeof(Animator));
        slot.gameObject.AddComponent<Tutorial>().enabled = false;
        Set(slot, "ChestInfos", Enumerable.Range(0, 6).Select(rarity => new ChestInfo { Icon = Resources.Load<Sprite>("chest_0" + rarity) }).ToArray());
        var shine = Parts(Child("Shine", slot.transform).AddComponent<ShaderAnimator>(), "_graphic", typeof(Image));
        Set(shine, "_animations", new[] { new ShaderAnimator.ShaderAnimation { Property = "_Shine", Curve = AnimationCurve.Linear(0f, 0f, 1f, 1f), Duration = 0.5f } });
        Set(slot, "_shaderAnimator", shine);
        return slot.gameObject;
    }

    // The battle chest roulette: a strip of cells, one per rarity, each with its glow.
    static Roulette Roulette(Transform parent)
    {
        var names = new[] { "Common", "Rare", "Epic", "Legendary" };
        var grid = Child("Grid", Child("Roulette", parent).transform).AddComponent<GridLayoutGroup>();
        foreach (var name in names) Child("Glow", Child(name, grid.transform).AddComponent<Animation>().transform).AddComponent<Image>();
        var roulette = grid.transform.parent.gameObject.AddComponent<Roulette>();
        Set(roulette, "grid", grid);
        Set(roulette, "baseSpeed", 1000f);
        Set(roulette, "chestRarities", names);
        return roulette;
    }

    // The top bar: its buttons, the shop icon with its two sprites, the league icon, the rating and experience bars, the chat marker and
    // premium sign, its texts, the league and coolness sliders, and the name's colours.
    public static GameObject PlayerStatsOverlay()
    {
        var prefab = ScreenPrefab<PlayerStatsOverlay>("_addMoneyButton", typeof(Button), "_chatButton", typeof(Button), "_profileButton", typeof(Button),
            "_levelButton", typeof(Button), "_backButton", typeof(Button), "_ratingButton", typeof(Button), "_settingsButton", typeof(Button), "_shopIcon", typeof(Image),
            "_myLeagueIcon", typeof(Image), "_earnedRatingSld", typeof(Image), "_lastRatingSld", typeof(Image), "_lastExpSld", typeof(Image), "_earnedExpSld", typeof(Image),
            "_marker", typeof(GameObject), "_premiumSign", typeof(GameObject), "_earnedExpTxt", typeof(TextMeshProUGUI), "_leagueName", typeof(TextMeshProUGUI),
            "_earnedRatingTxt", typeof(TextMeshProUGUI), "_ratingTxt", typeof(TextMeshProUGUI), "_levelText", typeof(TextMeshProUGUI), "_expTxt", typeof(TextMeshProUGUI),
            "_allMoney", typeof(TextMeshProUGUI), "_myLeagueName", typeof(TextMeshProUGUI), "_caption", typeof(TextMeshProUGUI));
        var bar = prefab.GetComponent<PlayerStatsOverlay>();
        Set(bar, "_defaultShopSprite", Resources.Load<Sprite>("icon_shop"));
        Set(bar, "_hasFreeSprite", Resources.Load<Sprite>("icon_shop_free"));
        Set(bar, "_leagueSlider", DiagonalCutSlider("LeagueSlider", prefab.transform));
        Set(bar, "_coolnessSlider", DiagonalCutSlider("CoolnessSlider", prefab.transform));
        Set(bar, "_defaultColor", Color.white);
        Set(bar, "_premiumColor", new Color(1f, 0.8f, 0f));
        return prefab;
    }

    // A slider cut on the diagonal: its points, a 200-wide bar, and its fill, from the bar's left edge, behind a 10-wide corner.
    static DiagonalCutSlider DiagonalCutSlider(string name, Transform parent)
    {
        var slider = Parts(Child(name, parent).AddComponent<DiagonalCutSlider>(), "_points", typeof(TextMeshProUGUI), "_parentFill", typeof(RectTransform),
            "_corner", typeof(Image), "_fill", typeof(RectTransform));
        ((RectTransform)slider.transform.Find("parentFill")).sizeDelta = new Vector2(200, 20);
        slider.transform.Find("corner").GetComponent<Image>().rectTransform.sizeDelta = new Vector2(10, 20);
        var fill = (RectTransform)slider.transform.Find("fill");
        fill.anchorMin = fill.anchorMax = fill.pivot = new Vector2(0, 0.5f);
        return slider;
    }
}

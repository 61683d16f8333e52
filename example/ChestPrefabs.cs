// The chest opening's parts: the rewards popup and the 3D chests the chests' show copies.
using System;
using System.Linq;
using DesertWars;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static BootScene;

public static class ChestPrefabs
{
    // The rewards popup, whose animator plays the reveal: in its window the stack of five closed cards and the big card with its
    // slider, money amount and icons; the counter, the buttons, and the summary's grid of two rows of four empty cells in its
    // scroll view, each given a small card.
    public static GameObject RewardsPopupScreen()
    {
        var prefab = ScreenPrefab<RewardsPopupScreen>("tapToOpen", typeof(TextMeshProUGUI), "_claimButton", typeof(CanvasGroup), "showAllButton", typeof(GameObject),
            "okButton", typeof(Button), "speedupSmallRewards", typeof(Button), "speedupMain", typeof(Button), "_tooltip", typeof(Tooltip), "_background", typeof(GameObject),
            "window", typeof(GameObject), "lootBoxName", typeof(TextMeshProUGUI), "_counterBlock", typeof(GameObject), "_counterText", typeof(TextMeshProUGUI),
            "allRewardsBlock", typeof(GameObject), "allRewardsGrid", typeof(GridLayoutGroup), "scrollRect", typeof(ScrollRect));
        var screen = prefab.GetComponent<RewardsPopupScreen>();
        var window = prefab.transform.Find("window");
        prefab.transform.Find("claimButton").gameObject.AddComponent<Button>();
        prefab.transform.Find("showAllButton").gameObject.AddComponent<Button>();
        var card = Parts(MenuPrefabs.RewardItem<ChestRewardItemFull>(window), "_headerText", typeof(TextMeshProUGUI), "_cardTypeText", typeof(TextMeshProUGUI),
            "_slider", typeof(Slider), "_sliderText", typeof(TextMeshProUGUI), "_partsBlock", typeof(GameObject), "_moneyAmount", typeof(TextMeshProUGUI),
            "_unlockIcon", typeof(Image), "_upgradeIcon", typeof(Image));
        var slider = card.transform.Find("slider").GetComponent<Slider>();
        slider.fillRect = (RectTransform)Child("Fill", slider.transform).AddComponent<Image>().transform;
        var grid = prefab.transform.Find("allRewardsGrid").GetComponent<GridLayoutGroup>();
        var scroll = prefab.transform.Find("scrollRect").GetComponent<ScrollRect>();
        scroll.transform.SetParent(prefab.transform.Find("allRewardsBlock"), false);
        grid.transform.SetParent(scroll.transform, false);
        scroll.content = (RectTransform)grid.transform;
        grid.constraint = GridLayoutGroup.Constraint.FixedColumnCount;
        grid.constraintCount = 4;
        var item = MenuPrefabs.RewardItem<ChestRewardItem>(prefab.transform);
        item.gameObject.SetActive(false);
        Set(screen, "_cardsList", Enumerable.Range(0, 5).Select(i => Child("Card" + i, window)).ToList());
        Set(screen, "_rewardCard", card);
        Set(screen, "_rewardCardAnimator", card.gameObject.AddComponent<Animator>());
        Set(screen, "_animator", prefab.AddComponent<Animator>());
        Set(screen, "_rewardEmptyPrefab", Engine.CreatePrefab("RewardEmpty").AddComponent<Image>().gameObject);
        Set(screen, "rewardItemPrefab", item);
        return prefab;
    }

    // One chest for each chest type, with its animator and the camera that draws it, as the chests' show holds them.
    public static void Chests(ChestAnimator chestAnimator)
    {
        Set(chestAnimator, "chests", Enum.GetValues(typeof(ChestType)).Cast<ChestType>().Select(Chest).ToList());
    }

    static Chest Chest(ChestType type)
    {
        var prefab = Engine.CreatePrefab("Chest" + type);
        prefab.AddComponent<Animator>();
        var chest = prefab.AddComponent<Chest>();
        chest.chestType = type;
        chest.camera = Child("Camera", prefab.transform).AddComponent<Camera>();
        return chest;
    }
}

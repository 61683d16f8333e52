// The offers' and notices' screens, as their prefabs hold them.
using DesertWars;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static BootScene;

public static class OfferPrefabs
{
    public static GameObject LevelupScreen() => ScreenPrefab<LevelupScreen>("_level", typeof(TextMeshProUGUI), "_closeButton", typeof(Button));

    public static GameObject ItemUnlockedScreen() => ScreenPrefab<ItemUnlockedScreen>("_itemName", typeof(TextMeshProUGUI), "_closeButton", typeof(Button));

    public static GameObject LeaderboardRewardScreen() => ScreenPrefab<LeaderboardRewardScreen>("_leagueName", typeof(TextMeshProUGUI), "_softMoney", typeof(TextMeshProUGUI),
        "_premiumMoney", typeof(TextMeshProUGUI), "_closeButton", typeof(Button));

    // The offers: the list in its scroll view with a hidden template item for each kind (elite, christmas, the others), and the
    // selected offer's name, discount, price and reward cards (a hidden card the items copy for each reward).
    public static GameObject OfferScreen()
    {
        var prefab = ScreenPrefab<OfferScreen>("_scrollView", typeof(ScrollRect), "_scrollBar", typeof(Scrollbar), "_name", typeof(TextMeshProUGUI),
            "_discount", typeof(TextMeshProUGUI), "_price", typeof(TextMeshProUGUI));
        var reward = MenuPrefabs.RewardItem<ChestRewardItem>(Child("rewards", prefab.transform).transform);
        reward.gameObject.SetActive(false);
        foreach (var kind in new[] { "_eliteItem", "_christmasItem", "_regularItem" })
            Set(prefab.GetComponent<OfferScreen>(), kind, Item(kind.Substring(1), prefab.transform.Find("scrollView"), reward));
        return prefab;
    }

    // An offer in the list: the tab it selects with its marker, its menu button, picture, title and timer.
    static OfferItem Item(string name, Transform list, ChestRewardItem reward)
    {
        var go = Child(name, list);
        go.SetActive(false);
        var item = Parts(go.AddComponent<OfferItem>(), "_image", typeof(Image), "_title", typeof(TextMeshProUGUI), "_timer", typeof(TextMeshProUGUI));
        Parts(go.AddComponent<TabElement>(), "_canvasGroup", typeof(CanvasGroup), "_isActive", typeof(GameObject));
        MenuPrefabs.MenuButton(go);
        Set(item, "_rewardItemPrefab", reward);
        return item;
    }

    // The offer popup: the pack's name, discount, price and timer, its buy and close buttons, the background sized by the reward grid
    // and a hidden reward card in the grid that it copies for each reward.
    public static GameObject PackageOfferPopup()
    {
        var prefab = ScreenPrefab<PackageOfferPopup>("_closeButton", typeof(Button), "_buyButton", typeof(Button), "_name", typeof(TextMeshProUGUI),
            "_discount", typeof(TextMeshProUGUI), "_price", typeof(TextMeshProUGUI), "_timer", typeof(TextMeshProUGUI), "_background", typeof(RectTransform), "_grid", typeof(GridLayoutGroup));
        var reward = MenuPrefabs.RewardItem<ChestRewardItem>(prefab.transform.Find("grid"));
        reward.gameObject.SetActive(false);
        Set(prefab.GetComponent<PackageOfferPopup>(), "_rewardItemPrefab", reward);
        return prefab;
    }

    // The quest popup fades as a whole; its count and frames take the quest's progress colour.
    public static GameObject QuestPopup()
    {
        var prefab = ScreenPrefab<QuestPopup>("_message", typeof(TextMeshProUGUI), "_count", typeof(TextMeshProUGUI));
        var popup = prefab.GetComponent<QuestPopup>();
        Set(popup, "_canvasGroup", prefab.AddComponent<CanvasGroup>());
        Set(popup, "_frames", new[] { Child("frame", prefab.transform).AddComponent<Image>() });
        Set(popup, "_inProgressColor", Color.white);
        Set(popup, "_completeColor", Color.green);
        Set(popup, "_time", 0.5f);
        return prefab;
    }
}

// The premium shop's prefab: its five tabs with their pages, the tab button, the free marks and deal timer, and the card templates
// the shop copies into the pages (daily deal, premium pack, soft and hard money, chest and free chest), off in the prefab.
using System.Linq;
using DesertWars;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static BootScene;

public static class ShopPrefabs
{
    public static GameObject PremiumShopScreen()
    {
        var prefab = ScreenPrefab<PremiumShopScreen>("_controlsPanel", typeof(GameObject), "_blocker", typeof(GameObject), "_shopTitle", typeof(TextMeshProUGUI),
            "_tokenShopTimer", typeof(TextMeshProUGUI), "_freeSoftMoney", typeof(GameObject), "_freeMoney", typeof(GameObject), "_freeCrate", typeof(GameObject),
            "_perksBackground", typeof(RectTransform));
        var screen = prefab.GetComponent<PremiumShopScreen>();
        Set(screen, "_noAdsTxt", new[] { Child("noAdsTxt", prefab.transform) });
        Set(screen, "tabs", new[] { "_tokenShopContainer", "_lootboxContainer", "_softMoneyContainer", "_hardMoneyContainer", "_premiumContainer" }.Select(page => Tab(screen, page)).ToList());
        Set(screen, "_menuButton", TabButton());
        Set(screen, "_tokenShopItemPrefab", Parts(Template<TokenShopItem>("Deal", prefab.transform), "_amount", typeof(TextMeshProUGUI), "_price", typeof(TextMeshProUGUI),
            "_level", typeof(TextMeshProUGUI), "_bought", typeof(GameObject), "_itemIcon", typeof(SpriteImage), "_title", typeof(TextMeshProUGUI), "_glow", typeof(SpriteImage),
            "_tokenCount", typeof(TextMeshProUGUI), "_slider", typeof(Slider), "_upgradable", typeof(GameObject), "_rarityType", typeof(TextMeshProUGUI), "_button", typeof(Button)));
        Set(screen, "_premiumItemPrefab", Card<PremiumShopItem>("Premium", prefab.transform, "_freeLabel", typeof(TextMeshProUGUI), "_border", typeof(Image)));
        Set(screen, "_softMoneyItemPrefab", ListCard<SoftMoneyShopItem>("Soft", prefab.transform, "_popular", typeof(GameObject)));
        Set(screen, "_hardMoneyItemPrefab", ListCard<MoneyShopItem>("Hard", prefab.transform, "_popular", typeof(GameObject)));
        Set(screen, "_lootboxItemPrefab", ListCard<LootboxShopItem>("Chest", prefab.transform, "Description", typeof(TextMeshProUGUI)));
        var free = ListCard<LootboxShopItem>("FreeChest", prefab.transform, "Description", typeof(TextMeshProUGUI));
        Set(free, "_isFree", true);
        Set(screen, "_freeLootboxItemPrefab", free);
        return prefab;
    }

    // A tab: its page (a canvas group holding the page's container) and the selected mark.
    static TabElement Tab(PremiumShopScreen screen, string container)
    {
        var tab = Parts(Child(container.TrimStart('_') + "Tab", screen.transform).AddComponent<TabElement>(), "_canvasGroup", typeof(CanvasGroup), "_isActive", typeof(GameObject));
        Set(screen, container, tab.transform.Find("canvasGroup"));
        return tab;
    }

    static MenuButton TabButton() => MenuPrefabs.MenuButton(Engine.CreatePrefab("ShopTabButton"));

    // A shop card: price, name, icon and the best offer badge (off), with the card's own parts.
    static T Card<T>(string name, Transform parent, params object[] parts) where T : PremiumShopItemBase
    {
        var card = Parts(Template<T>(name, parent), new object[] { "Price", typeof(TextMeshProUGUI), "Name", typeof(TextMeshProUGUI), "Icon", typeof(Image), "_bestOffer", typeof(GameObject) }
            .Concat(parts).ToArray());
        card.transform.Find("bestOffer").gameObject.SetActive(false);
        return card;
    }

    // A card of a list that holds a free item: on its button, with its blocker and the free frame with its sparks (off).
    static T ListCard<T>(string name, Transform parent, params object[] parts) where T : PremiumShopItemBase
    {
        var card = Card<T>(name, parent, new object[] { "_blocker", typeof(GameObject), "_freeStuffFrame", typeof(GameObject) }.Concat(parts).ToArray());
        card.gameObject.AddComponent<Button>();
        Set(card, "_particles", new[] { Child("Sparks", card.transform).AddComponent<ParticleSystem>() });
        foreach (var part in new[] { "freeStuffFrame", "Sparks", "popular" }) card.transform.Find(part)?.gameObject.SetActive(false);
        return card;
    }

    static T Template<T>(string name, Transform parent) where T : Component
    {
        var go = Child(name, parent);
        go.SetActive(false);
        return go.AddComponent<T>();
    }
}

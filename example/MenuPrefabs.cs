// The menu scene's shared parts, as the screens' prefabs hold them.
using System.Linq;
using DesertWars;
using LordaraLib.SharedLogic.Modules;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static BootScene;

public static class MenuPrefabs
{
    // The offer banner of a menu screen: a picture per offer icon, its shadow, the pack's name and timer; hidden until an offer is set.
    public static PackageOfferBanner OfferBanner(Transform parent)
    {
        var banner = Child("OfferBanner", parent);
        banner.SetActive(false);
        var component = Parts(banner.AddComponent<PackageOfferBanner>(), "_button", typeof(Button), "_shadow", typeof(Image), "_bg", typeof(Image));
        Set(component, "_offerImages", new[] { "offer_starter", "offer_gift" }.Select(icon => Picture(icon, banner.transform)).ToArray());
        Set(component, "_packageName", new[] { Child("name", banner.transform).AddComponent<TextMeshProUGUI>() });
        Set(component, "_timer", new[] { Child("timer", banner.transform).AddComponent<TextMeshProUGUI>() });
        Set(component, "_glows", new[] { Child("glow", banner.transform).AddComponent<Image>() });
        return component;
    }

    // A reward card of a chest or an offer: the item's token icons, its name and amount, the frame in its rarity's colours,
    // the money icons and the parts count. Lists copy it for each reward.
    public static T RewardItem<T>(Transform parent) where T : ChestRewardItem
    {
        var item = Parts(Child(typeof(T).Name, parent).AddComponent<T>(), "_carTokenIcon", typeof(Image), "_weaponTokenIcon", typeof(Image), "_name", typeof(TextMeshProUGUI),
            "_amount", typeof(TextMeshProUGUI), "_border", typeof(Image), "_blur", typeof(Image), "_overlay", typeof(Image), "_headerLine", typeof(Image), "_glow", typeof(Image),
            "_softIcon", typeof(Image), "_hardIcon", typeof(Image), "_infoMarker", typeof(Image), "_upgrade", typeof(GameObject), "_partsIconParentText", typeof(RectTransform),
            "_partsIcon", typeof(Image));
        Set(item, "_spritesDatabase", new SpritesDatabase());
        return item;
    }

    // A garage card of the car and weapon pickers: its states, icon, rarity frame, tokens with their fill, level, timer, marker and the upgrade's particles; the
    // tutorial's hint on it is off until the tutorial turns it on.
    public static ItemView ItemCard()
    {
        var card = Parts(Engine.CreatePrefab("ItemView").AddComponent<ItemView>(), "_lockedState", typeof(GameObject), "_highlight", typeof(GameObject),
            "_readyToUnlockState", typeof(GameObject), "_upgradeSliderCanvasGroup", typeof(GameObject), "_upgradeLevelTxt", typeof(GameObject), "_icon", typeof(Image),
            "_partsAmount", typeof(TextMeshProUGUI), "_upgradeTime", typeof(TextMeshProUGUI), "_upgradeLevel", typeof(TextMeshProUGUI), "_upgradeSliderFill", typeof(Image),
            "_upgradeMarker", typeof(UpgradeMarker), "_upgradeInProgress", typeof(ParticleSystem), "_selected", typeof(Image), "_equipped", typeof(Image));
        Set(card, "_rarityImages", new[] { Child("frame", card.transform).AddComponent<Image>() });
        UpgradeMarker(card);
        card.gameObject.AddComponent<Tutorial>().enabled = false;
        return card;
    }

    // A tab or indicator button: its label, a look per state, the content that moves when pressed, and the notification, free and
    // upgrade indicators.
    public static MenuButton MenuButton(GameObject go)
    {
        var button = Parts(go.AddComponent<MenuButton>(), "_name", typeof(TextMeshProUGUI), "_normal", typeof(GameObject), "_active", typeof(GameObject),
            "_pressed", typeof(GameObject), "_disabled", typeof(GameObject), "_content", typeof(RectTransform), "_notification", typeof(GameObject),
            "_freeIndicator", typeof(GameObject), "_upgradeIndicator", typeof(GameObject));
        Set(button, "_button", go.GetComponent<Button>());
        return button;
    }

    // The upgrade marker under a card or a screen, with its mark.
    public static void UpgradeMarker(Component root) => Parts(root.GetComponentInChildren<UpgradeMarker>(true), "_marker", typeof(GameObject));

    static Image Picture(string sprite, Transform parent)
    {
        var image = Child(sprite, parent).AddComponent<Image>();
        image.sprite = Resources.Load<Sprite>(sprite);
        return image;
    }

    // The chat: a tap-anywhere button behind the panel (400 x 600 from its lower left corner, slid in from the left) with the close
    // and send buttons, the connection's light, the input field, and the scroll view of ten message rows, each a Text under its
    // own row; a premium sender's name is gold, another's white.
    public static GameObject ChatScreen()
    {
        var prefab = ScreenPrefab<ChatScreen>("_tapAnywhereBtn", typeof(Button), "_container", typeof(RectTransform));
        var screen = prefab.GetComponent<ChatScreen>();
        var panel = (RectTransform)prefab.transform.Find("container");
        panel.anchorMin = panel.anchorMax = panel.pivot = Vector2.zero;
        panel.sizeDelta = new Vector2(400, 600);
        T Part<T>(string field, Transform parent) where T : Component
        {
            var part = Child(field.TrimStart('_'), parent).AddComponent<T>();
            Set(screen, field, part);
            return part;
        }
        Part<Button>("_closeBtn", panel);
        Part<Button>("_sendMessageButton", panel);
        Part<Image>("_connectionStatusImage", panel);
        Part<LordaraLib.ChatClient.ChatInputField>("_inputField", panel);
        var scroll = Part<ScrollRect>("_scroll", panel);
        ((RectTransform)scroll.transform).sizeDelta = new Vector2(400, 500);
        scroll.content = Part<RectTransform>("_messageLayout", scroll.transform);
        scroll.content.sizeDelta = new Vector2(400, 600);
        Set(screen, "_messages", Enumerable.Range(0, 10).Select(row => Child("Text", Child("Row" + row, scroll.content).transform).AddComponent<Text>()).ToArray());
        Set(screen, "_premiumColor", "FFD700");
        Set(screen, "_defaultColor", "FFFFFF");
        return prefab;
    }
}

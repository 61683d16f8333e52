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

    static Image Picture(string sprite, Transform parent)
    {
        var image = Child(sprite, parent).AddComponent<Image>();
        image.sprite = Resources.Load<Sprite>(sprite);
        return image;
    }
}

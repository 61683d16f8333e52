// The garage's weapon picker and the upgrade screen, as their prefabs hold them.
using System.Collections.Generic;
using System.Linq;
using DesertWars;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static BootScene;

public static class UpgradePrefabs
{
    // The weapon picker: a card copied into the container for each weapon, the offer banner, the weapon's name, description, stats with
    // their tooltips and level, the equip and equipped buttons (each on its panel), the upgrade button with its label, the tokens with their
    // fill and ready glow, the upgrade timer and the marker.
    public static GameObject WeaponSelectScreenPrefab()
    {
        var prefab = ScreenPrefab<WeaponSelectScreen>("_container", typeof(Transform), "_name", typeof(TextMeshProUGUI), "_description", typeof(TextMeshProUGUI),
            "_damage", typeof(TextMeshProUGUI), "_range", typeof(TextMeshProUGUI), "_fireRate", typeof(TextMeshProUGUI), "_specialGO", typeof(GameObject),
            "_special", typeof(TextMeshProUGUI), "_specialIcon", typeof(Image), "_level", typeof(TextMeshProUGUI), "_upgradeButton", typeof(Button),
            "_upgradeCost", typeof(TextMeshProUGUI), "_upgradeSlider", typeof(GameObject), "_upgradeSliderFill", typeof(Image), "_upgradeReanyAnim", typeof(GameObject),
            "_upgradeTime", typeof(TextMeshProUGUI), "_upgradeMarker", typeof(UpgradeMarker));
        var screen = prefab.GetComponent<WeaponSelectScreen>();
        var buttons = new[] { "equip", "equipped" }.Select(name => Child(name + "Button", Child(name + "Panel", prefab.transform).transform).AddComponent<Button>()).ToList();
        Set(screen, "_equipButton", buttons[0]);
        Set(screen, "_equippedButton", buttons[1]);
        Set(screen, "_buttons", buttons);
        Set(screen, "_upgradeButtonText", Child("label", prefab.transform.Find("upgradeButton")).AddComponent<TextMeshProUGUI>());
        Set(screen, "_tooltips", Rows(prefab, 4, "tooltip").Select(row => row.AddComponent<Tooltip>()).ToArray());
        Set(screen, "_rarityImages", new[] { Child("frame", prefab.transform).AddComponent<Image>() });
        Set(screen, "_rarityTexts", new[] { prefab.transform.Find("name").GetComponent<TextMeshProUGUI>() });
        Set(screen, "_offerBanner", MenuPrefabs.OfferBanner(prefab.transform));
        Set(screen, "_itemViewPrefab", MenuPrefabs.ItemCard());
        MenuPrefabs.UpgradeMarker(screen);
        return prefab;
    }

    // The upgrade screen: the item's icon, name, description and level; the duration or timer, the token cost with its fill and the
    // speed-up price; the caption; the buy, speed-up, complete and buy-tokens buttons; the timer and parts blocks with the stripe;
    // four stat rows (text, icon and tooltip) and the car's perk with its ability icon and the weapons' blocker.
    public static GameObject UpgradeScreenPrefab()
    {
        var prefab = ScreenPrefab<UpgradeScreen>("_itemIcon", typeof(Image), "_itemName", typeof(TextMeshProUGUI), "_itemDescription", typeof(TextMeshProUGUI),
            "_upgradeLevel", typeof(TextMeshProUGUI), "_upgradeDuration", typeof(TextMeshProUGUI), "_upgradeCostTokens", typeof(TextMeshProUGUI),
            "_speedUpPrice", typeof(TextMeshProUGUI), "_upgradeCaption", typeof(TextMeshProUGUI), "_tokensHintTxt", typeof(GameObject), "_upgradeSlider", typeof(Image),
            "_readyToUnlock", typeof(GameObject), "_upgradeButton", typeof(GameObject), "_speedUpButton", typeof(GameObject), "_completeButton", typeof(GameObject),
            "_buyTokensButton", typeof(GameObject), "_upgradeTimerBlock", typeof(GameObject), "_partsBlock", typeof(GameObject), "_upgradeSliderAnim", typeof(Image),
            "_perkDescription", typeof(TextMeshProUGUI), "_abilityIcon", typeof(Image), "_perkBlocker", typeof(GameObject));
        var screen = prefab.GetComponent<UpgradeScreen>();
        foreach (var button in new[] { "upgradeButton", "speedUpButton", "completeButton", "buyTokensButton" }) prefab.transform.Find(button).gameObject.AddComponent<Button>();
        Set(screen, "_upgradeButtonTxt", Child("label", prefab.transform.Find("upgradeButton")).AddComponent<TextMeshProUGUI>());
        var rows = Rows(prefab, 4, "param");
        Set(screen, "_paramsTxts", rows.Select(row => Child("text", row.transform).AddComponent<TextMeshProUGUI>()).ToArray());
        Set(screen, "_paramsIcons", rows.Select(row => Child("icon", row.transform).AddComponent<Image>()).ToArray());
        Set(screen, "_tooltips", rows.Select(row => row.AddComponent<Tooltip>()).ToArray());
        Set(screen, "_rarityImages", new[] { Child("frame", prefab.transform).AddComponent<Image>() });
        Set(screen, "_rarityTexts", new[] { prefab.transform.Find("itemName").GetComponent<TextMeshProUGUI>() });
        Set(screen, "_animSpeed", 2f);
        Set(screen, "_resetDistance", 40f);
        return prefab;
    }

    static List<GameObject> Rows(GameObject screen, int count, string name) => Enumerable.Range(0, count).Select(i => Child(name + i, screen.transform)).ToList();
}

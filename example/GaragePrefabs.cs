// The garage's screens and its objects of the menu scene, as the scene and the prefabs hold them.
using System.Linq;
using DesertWars;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static BootScene;

public static class GaragePrefabs
{
    // The garage's first page: the equipped car's and gun's stats with four tooltips, the upgrade and unlock signs, the garage offer
    // banner, the tab buttons made from _menuButton, and the ability, car and gun buttons with their indicators.
    public static GameObject SetupCarScreenPrefab()
    {
        var text = typeof(TextMeshProUGUI);
        var prefab = ScreenPrefab<SetupCarScreen>("_controlsPanel", typeof(GameObject), "_carName", text, "_carHealth", text, "_carSpeed", text, "_carLvl", text,
            "_carAbilityIcon", typeof(Image), "_weaponName", text, "_weaponDamage", text, "_weaponRange", text, "_weaponLvl", text, "_armour", text, "_speed", text,
            "_weight", text, "_mobility", text, "_damage", text, "_range", text, "_fireRate", text, "_special", text, "_specialGO", typeof(GameObject),
            "_specialIcon", typeof(Image), "_carUpgradeSign", typeof(GameObject), "_weaponUpgradeSign", typeof(GameObject), "_carUnlockSign", typeof(GameObject),
            "_weaponUnlockSign", typeof(GameObject));
        var screen = prefab.GetComponent<SetupCarScreen>();
        Set(screen, "_menuButton", MenuPrefabs.MenuButton(Engine.CreatePrefab("MenuButton")));
        Set(screen, "_buttons", new[] { "Ability", "Car", "Gun" }.Select(name => MenuPrefabs.MenuButton(Child(name, prefab.transform))).ToArray());
        Set(screen, "_tooltips", Enumerable.Range(0, 4).Select(i => Child("Tooltip" + i, prefab.transform).AddComponent<RectTransform>().gameObject.AddComponent<Tooltip>()).ToArray());
        Set(screen, "_carRarityImages", new[] { Child("CarFrame", prefab.transform).AddComponent<Image>() });
        Set(screen, "_weaponRarityImages", new[] { Child("WeaponFrame", prefab.transform).AddComponent<Image>() });
        var banner = MenuPrefabs.OfferBanner(prefab.transform);
        banner.gameObject.SetActive(true);
        Set(screen, "_offerBanner", banner);
        return prefab;
    }

    // The car picker: a card per car in the container, the offer banner, the selected car's details and rarity frame, its upgrade
    // marker, and the equipped, equip and buy-now buttons, each in its own group, beside the upgrade button.
    public static GameObject CarSelectScreenPrefab()
    {
        var text = typeof(TextMeshProUGUI);
        var prefab = ScreenPrefab<CarSelectScreen>("_container", typeof(RectTransform), "_name", text, "_description", text, "_abilityIcon", typeof(Image),
            "_armour", text, "_speed", text, "_weight", text, "_mobility", text, "_level", text, "_upgradeButton", typeof(Button), "_upgradeButtonText", text,
            "_upgradeMarker", typeof(UpgradeMarker));
        var screen = prefab.GetComponent<CarSelectScreen>();
        MenuPrefabs.UpgradeMarker(screen);
        var buttons = new[] { "Equipped", "Equip", "BuyNow" }.Select(name => Child("Button", Child(name, prefab.transform).transform).AddComponent<Button>()).ToList();
        Set(screen, "_buttons", buttons);
        Set(screen, "_equippedButton", buttons[0]);
        Set(screen, "_equipButton", buttons[1]);
        Set(screen, "_buyNowButton", buttons[2]);
        Set(screen, "_rarityImages", new[] { Child("Frame", prefab.transform).AddComponent<Image>() });
        Set(screen, "_rarityTexts", new[] { prefab.transform.Find("name").GetComponent<TextMeshProUGUI>() });
        Set(screen, "_offerBanner", MenuPrefabs.OfferBanner(prefab.transform));
        Set(screen, "_itemViewPrefab", MenuPrefabs.ItemCard());
        return prefab;
    }

    // The garage in the menu scene, where the show cars stand: a camera preset for each car type, the equipped car's reflection on the menu camera, and the
    // projector shadows of the garage's and the menu's show cars, each redrawn by its own camera.
    public static void Garage(GarageCameraController camera)
    {
        new GameObject("Garage").tag = "Garage";
        Set(camera, "_carPresets", System.Enum.GetNames(typeof(CarType)).Select((name, i) => Preset(name, i)).ToArray());
        Set(GameObject.FindWithTag("MainCamera").AddComponent<ReflectionFx>(), "_reflectionMaterial", new Material(Shader.Find("Reflection")));
        foreach (var tag in new[] { "GarageShadow", "MenuShadow" })
        {
            var shadowCamera = new GameObject(tag + "Camera").AddComponent<Camera>();
            shadowCamera.enabled = false;
            Add<ProjectorShadowController>(tag, "_shadowCamera", shadowCamera).gameObject.tag = tag;
        }
    }

    // The car type's view: where the garage camera stands and how it looks down, each type's a step aside of the last.
    static Transform Preset(string carType, int index)
    {
        var preset = new GameObject(carType + "Preset").transform;
        preset.position = new Vector3(index * 2f, 2f, -6f);
        preset.rotation = Quaternion.Euler(10f, 0f, 0f);
        return preset;
    }
}

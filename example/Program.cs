// The start: plays Unity's part for the boot scene. It creates the scene's objects as the scene file holds them,
// loads it as build scene 0, steps frames and prints the log; Escape quits, as on the device.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using AlteDex;
using DesertWars;
using EVP;
using LordaraLib.SharedLogic;
using LordaraLib.SharedLogic.Defs;
using LordaraLib.SharedLogic.Modules;
using LordaraLib.UI;
using Newtonsoft.Json;
using TMPro;
using TestPlugins.DesertWars.Protobuff;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityStandardAssets.ImageEffects;

/// <summary>
/// Builds the boot scene, the battle level and the debug level in code, and runs them. Build makes
/// the boot scene's objects, most through Add, which keeps an object inactive while Set fills its
/// fields by name, so each script wakes with its references in place; screen prefabs come from
/// ScreenPrefab and Parts, which give every field a child named after it. Load registers the three
/// scenes plus the car prefab and models before it loads scene 0. Main then steps at most 120
/// frames at 60 per second and presses Escape on the last one.
/// </summary>
public static class BootScene
{
    /// <summary>
    /// The boot scene's name, registered together with Build in Load.
    /// </summary>
    public const string Name = "Main";

    public static void Build()
    {
        // One mixer is shared by the settings screen and AudioMixerSettingsLoader, so both work on
        // the same mixer.
        var mixer = new AudioMixer();
        // The main canvas serves both the Gui and the HUD, which is built under it after the Gui.
        var canvas = UiCanvas("Canvas");
        // Gui gets its two canvases, the UI camera and the list of screen prefabs, all made before
        // Add wakes it; the list order is the order of _screens.
        var ui = Add<Gui>("UI", "_canvas", canvas, "_popUpCanvas", UiCanvas("PopUpCanvas"), "_uiCamera", UiCamera(), "_screens", new List<GameObject>
        {
            ScreenPrefab<ProfileScreen>(),
            ScreenPrefab<MessageBoxScreen>("_caption", typeof(TextMeshProUGUI), "_description", typeof(TextMeshProUGUI), "_buttonA", typeof(Button), "_buttonALabel", typeof(TextMeshProUGUI)),
            ScreenPrefab<GenericMessageBoxScreen>("_icon", typeof(Image), "_caption", typeof(TextMeshProUGUI), "_description", typeof(TextMeshProUGUI), "_buttonA", typeof(Button),
                "_buttonALabel", typeof(TextMeshProUGUI), "_buttonB", typeof(Button), "_buttonBLabel", typeof(TextMeshProUGUI), "_tapAnywhere", typeof(Button)),
            TokenPacksScreenPrefab(),
            TooltipPopupPrefab(),
            ChipPickerPrefab(),
            QuestRewardPopupPrefab(),
            PremiumScreenPrefab(),
            SettingsScreenPrefab(mixer),
            RateGameScreenPrefab(),
            ScreenPrefab<SendFeedbackScreen>("_feedback", typeof(InputField), "_email", typeof(InputField), "_sendButton", typeof(Button)),
            ScreenPrefab<SuperChestPopupScreen>("_closeOnTapAnywhere", typeof(Button), "_closeButton", typeof(Button), "_progressText", typeof(TextMeshProUGUI)),
            ScreenPrefab<ChangeNameScreen>("_name", typeof(InputField)),
            ScreenPrefab<DeleteDataConfirmationScreen>(),
            LobbyScreenPrefab(),
            MenuPrefabs.ChatScreen(),
            BattlePrefabs.RespawnScreenPrefab(),
            BattlePrefabs.MatchStatisticScreenPrefab(),
            BattlePrefabs.ResultsScreen(), BattlePrefabs.DefeatScreen(),
            GaragePrefabs.SetupCarScreenPrefab(), GaragePrefabs.CarSelectScreenPrefab(),
            UpgradePrefabs.WeaponSelectScreenPrefab(), UpgradePrefabs.UpgradeScreenPrefab(),
            ShopPrefabs.PremiumShopScreen(),
            ChestPrefabs.RewardsPopupScreen(),
            OfferPrefabs.OfferScreen(), OfferPrefabs.QuestPopup(), OfferPrefabs.LevelupScreen(), OfferPrefabs.ItemUnlockedScreen(), OfferPrefabs.LeaderboardRewardScreen(), OfferPrefabs.PackageOfferPopup(),
            MainMenuPrefabs.PlayerStatsOverlay(),
            MainMenuPrefabs.MainMenuScreen(), MainMenuPrefabs.QuestScreen(), MainMenuPrefabs.ChestPopupScreen(), MainMenuPrefabs.DesertWarsLeaderboard(), MainMenuPrefabs.BattleCratePopup(),
            TutorialPrefabs.TutorialMissionHud(), TutorialPrefabs.VictoryScreen(),
            ScreenPrefab<LoadingScreen>("_levelName", typeof(TextMeshProUGUI))
        });
        // The HUD is built under the main canvas and handed only to the Initializer below.
        var hud = BattlePrefabs.Hud(canvas.transform);
        // Seven rarity entries, each pairing a colour with the same colour at half alpha, stored
        // in this order.
        var rarity = Add<Rarity>("Rarity", "_rarityContainers", new[]
        {
            new LootboxContentDescription { Color = new Color(0.8f, 0.8f, 0.8f), ColorWithAlpha = new Color(0.8f, 0.8f, 0.8f, 0.5f) },
            new LootboxContentDescription { Color = new Color(0.2f, 0.5f, 1f), ColorWithAlpha = new Color(0.2f, 0.5f, 1f, 0.5f) },
            new LootboxContentDescription { Color = new Color(0.6f, 0.3f, 0.9f), ColorWithAlpha = new Color(0.6f, 0.3f, 0.9f, 0.5f) },
            new LootboxContentDescription { Color = new Color(1f, 0.6f, 0.1f), ColorWithAlpha = new Color(1f, 0.6f, 0.1f, 0.5f) },
            new LootboxContentDescription { Color = new Color(0.9f, 0.2f, 0.2f), ColorWithAlpha = new Color(0.9f, 0.2f, 0.2f, 0.5f) },
            new LootboxContentDescription { Color = new Color(1f, 0.85f, 0.2f), ColorWithAlpha = new Color(1f, 0.85f, 0.2f, 0.5f) },
            new LootboxContentDescription { Color = new Color(0.3f, 0.9f, 0.9f), ColorWithAlpha = new Color(0.3f, 0.9f, 0.9f, 0.5f) }
        });
        // The garage camera starts disabled; its two scripts go to the Initializer and to
        // GaragePrefabs.Garage at the end of Build.
        var garage = new GameObject("Garage Camera", typeof(Camera), typeof(SwitchCamerasWithAnim), typeof(GarageCameraController));
        garage.GetComponent<Camera>().enabled = false;
        new GameObject("FixUIDisappear", typeof(FixUIDisappear));
        // Both JSON resources are read and parsed before the container wakes. If a resource is
        // missing, Resources.Load returns null and this line throws.
        var definitions = Add<DefinitionsContainer>("Definitions", "_definitions", Json<Definitions>("Definitions"), "_localizationDefContainer", Json<LocalizationDefContainer>("Localization"));
        var ads = new GameObject("AdsManager", typeof(AdsManager)).GetComponent<AdsManager>();
        var photon = new GameObject("PhotonServerInterface", typeof(PhotonServerInterface)).GetComponent<PhotonServerInterface>();
        // The scoreboard holder shares the one PhotonServerInterface that the Initializer also
        // gets.
        var scoreboard = Add<ScoreboardStateHolder>("ScoreboardStateHolder", "_photonServerInterface", photon);
        var mainCamera = new GameObject("Main Camera");
        // The main camera is kept inactive while its scripts are added, so their Awake waits until
        // it is switched on after the Initializer has been added.
        mainCamera.SetActive(false);
        foreach (var script in new[] { typeof(Camera), typeof(CameraStack), typeof(BlurOptimized), typeof(MainCameraBlurController) }) mainCamera.AddComponent(script);
        // Tagged MainCamera, the tag Camera.main looks for.
        mainCamera.tag = "MainCamera";
        var chestAnimator = Add<ChestAnimator>("ChestAnimator");
        // The Initializer comes after all of its dependencies, each of which already exists and
        // has woken, except the main camera's scripts, which wake when the camera is activated on
        // the next line.
        Add<Initializer>("Initializer", "_gui", ui, "_rarity", rarity, "_switchCamerasWithAnim", garage.GetComponent<SwitchCamerasWithAnim>(), "_definitionsContainer", definitions,
            "_adsManager", ads, "_photonServerInterface", photon, "_scoreboardStateHolder", scoreboard, "_hud", hud, "_cameraStack", mainCamera.GetComponent<CameraStack>(),
            "_chestAnimator", chestAnimator, "_garageCameraController", garage.GetComponent<GarageCameraController>());
        mainCamera.SetActive(true);
        new GameObject("QuestNotificationsManager", typeof(QuestNotificationsManager));
        // The menu track and two battle tracks, made by Music as switched-off sources at zero
        // volume.
        Add<MusicController>("MusicController", "_menuMusic", Music("MenuMusic"), "_battleMusic", new[] { Music("BattleMusic1"), Music("BattleMusic2") });
        Add<AudioMixerSettingsLoader>("AudioMixerSettingsLoader", "_audioMixer", mixer);
        new GameObject("PushNotificationsDispatcher", typeof(PushNotificationsDispatcher));
        new GameObject("ScatterRoot", typeof(ScatterRoot));
        new GameObject("GeneratedPool", typeof(F3DPoolManager));
        new GameObject("QuitOnEscapeOrBack", typeof(QuitOnEscapeOrBack));
        new GameObject("EventSystem", typeof(EventSystem));
        // The garage and the chests are built last, from the camera controller and the chest
        // animator made above.
        GaragePrefabs.Garage(garage.GetComponent<GarageCameraController>());
        ChestPrefabs.Chests(chestAnimator);
    }

    // A screen-space canvas: its rect is the screen's size.
    static Canvas UiCanvas(string name)
    {
        var canvas = Add<Canvas>(name);
        ((RectTransform)canvas.transform).sizeDelta = new Vector2(Screen.width, Screen.height);
        // The raycaster lets pointer events reach the canvas's buttons.
        canvas.gameObject.AddComponent<GraphicRaycaster>();
        return canvas;
    }

    // The canvas's camera: the canvas stands before it, a world unit to a pixel, as a screen-space canvas does.
    static Camera UiCamera()
    {
        var camera = Add<Camera>("UICamera");
        camera.orthographic = true;
        // Half the screen's height, so the view is exactly Screen.height world units tall; for
        // 1080 that is 540.
        camera.orthographicSize = Screen.height / 2f;
        // Centred on (width / 2, height / 2) and 100 back, so the camera sees the canvas from (0,
        // 0) to (width, height); for 1920 x 1080 it sits at (960, 540, -100).
        camera.transform.position = new Vector3(Screen.width / 2f, Screen.height / 2f, -100f);
        return camera;
    }

    // As the scene loader does: the object is made, its serialized fields set by name, then it wakes.
    public static T Add<T>(string name, params object[] fields) where T : Component
    {
        // The object stays inactive while the component is added and its fields are set, so Awake
        // and OnEnable run only at SetActive(true), after every field is in place.
        var go = new GameObject(name);
        go.SetActive(false);
        var component = go.AddComponent<T>();
        // Fields come as name and value pairs: index i holds the name and i + 1 its value, so
        // ("_canvas", canvas) sets _canvas.
        for (int i = 0; i < fields.Length; i += 2) Set(component, (string)fields[i], fields[i + 1]);
        (component as ISerializationCallbackReceiver)?.OnAfterDeserialize();
        go.SetActive(true);
        return component;
    }

    // A serialized field, declared on the object's class or a base of it, set by name.
    public static void Set(object target, string field, object value)
    {
        // Walks from the runtime type up through its bases. DeclaredOnly looks at one class at a
        // time, which also reaches a base class's private fields that GetField on the derived type
        // alone would not return.
        for (var t = target.GetType(); t != null; t = t.BaseType)
        {
            var f = t.GetField(field, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
            if (f == null) continue;
            f.SetValue(target, value);
            // The first class in the chain that declares the name wins, so a derived class's field
            // hides a base field of the same name.
            return;
        }
        // Reached only when no class in the chain declares the field; the exception names the
        // runtime type.
        throw new System.MissingFieldException(target.GetType().Name, field);
    }

    // A screen prefab as Gui._screens holds it: each serialized field is a child part of the given type. Gui makes a copy when it is shown.
    public static GameObject ScreenPrefab<T>(params object[] parts) where T : Component
    {
        // The prefab is named after the component type, for example ResultsScreen, and the
        // component sits on its root.
        return Parts(Engine.CreatePrefab(typeof(T).Name).AddComponent<T>(), parts).gameObject;
    }

    // Each serialized field of the component set to a new child object (for a GameObject field) or to a component on it.
    public static T Parts<T>(T component, params object[] parts) where T : Component
    {
        for (int i = 0; i < parts.Length; i += 2)
        {
            // Leading underscores are trimmed for the child's name, so "_closeButton" becomes the
            // child closeButton while "Price" stays Price.
            var part = Child(((string)parts[i]).TrimStart('_'), component.transform);
            var type = (System.Type)parts[i + 1];
            // A GameObject field gets the child itself, and any other type gets a new component of
            // that type on the child; the field name keeps its underscore.
            Set(component, (string)parts[i], type == typeof(GameObject) ? part : (object)part.AddComponent(type));
        }
        return component;
    }

    public static GameObject Child(string name, Transform parent)
    {
        var child = new GameObject(name);
        // Passing false keeps the child's default local position, rotation and scale, so it sits
        // at the parent's origin.
        child.transform.SetParent(parent, false);
        return child;
    }

    // A token pack card: its button, the item's icon on a blur of its rarity colour, the amounts and the price.
    static TokenPackItem TokenPack(Transform parent)
    {
        // Five parts under the card, which is itself a child named Pack of the given parent.
        var pack = Parts(Child("Pack", parent).AddComponent<TokenPackItem>(), "icon", typeof(Image), "blur", typeof(Image),
            "packAmountText", typeof(TextMeshProUGUI), "packFreeAmountText", typeof(TextMeshProUGUI), "priceText", typeof(TextMeshProUGUI));
        Set(pack, "button", pack.GetComponent<Button>());
        return pack;
    }

    static GameObject TokenPacksScreenPrefab()
    {
        var prefab = ScreenPrefab<TokenPacksScreen>("_closeButton", typeof(Button), "_onTapButton", typeof(Button), "_blocker", typeof(GameObject), "_screenContainer", typeof(RectTransform));
        // The list template sits under Packs, while unlockPrefab is a second card placed directly
        // under the screen.
        Set(prefab.GetComponent<TokenPacksScreen>(), "prefab", TokenPack(Child("Packs", prefab.transform).transform));
        Set(prefab.GetComponent<TokenPacksScreen>(), "unlockPrefab", TokenPack(prefab.transform));
        return prefab;
    }

    // The hint's box is 400 x 160.
    static GameObject TooltipPopupPrefab()
    {
        var prefab = ScreenPrefab<TooltipPopup>("_close", typeof(Button), "_popup", typeof(RectTransform), "_arrow", typeof(RectTransform), "_text", typeof(TextMeshProUGUI));
        ((RectTransform)prefab.transform.Find("popup")).sizeDelta = new Vector2(400, 160);
        return prefab;
    }

    static GameObject ChipPickerPrefab()
    {
        var prefab = ScreenPrefab<ChipPicker>("_content", typeof(RectTransform));
        // The chip template sits inside the content container and is switched off at once, so the
        // template itself stays hidden.
        var chip = Parts(Child("Chip", prefab.transform.Find("content")).AddComponent<ChipItem>(), "_selected", typeof(GameObject), "_name", typeof(TextMeshProUGUI), "_installed", typeof(GameObject));
        chip.gameObject.SetActive(false);
        Set(prefab.GetComponent<ChipPicker>(), "_chipPrefab", chip);
        return prefab;
    }

    // The reward popup: its buttons and texts, a money reward ([0]) and a card reward ([1]).
    static GameObject QuestRewardPopupPrefab()
    {
        var prefab = ScreenPrefab<QuestRewardPopupScreen>("_closeOnTapAnywhere", typeof(Button), "_closeButton", typeof(Button), "_button", typeof(Button), "_doubleButton", typeof(Button),
            "_singleText", typeof(TextMeshProUGUI), "_doubleText", typeof(TextMeshProUGUI), "_amount", typeof(TextMeshProUGUI), "_itemIcon", typeof(Image), "_itemRarity", typeof(Image),
            "_itemRarityBg", typeof(Image), "_itemCount", typeof(TextMeshProUGUI), "_itemTitle", typeof(TextMeshProUGUI));
        Set(prefab.GetComponent<QuestRewardPopupScreen>(), "_rewards", new[] { Child("MoneyReward", prefab.transform), Child("CardReward", prefab.transform) });
        return prefab;
    }

    // The premium screen: the remaining time with its fill, the perks, and the pack card copied into the container for each pack.
    static GameObject PremiumScreenPrefab()
    {
        var prefab = ScreenPrefab<PremiumScreen>("_remainTime", typeof(TextMeshProUGUI), "_blocker", typeof(GameObject), "_image", typeof(Image), "_noAdsTxt", typeof(GameObject),
            "_perksBackground", typeof(RectTransform), "_container", typeof(RectTransform));
        // The card's fields mix plain names (Price, Name, Icon) with underscored ones, so the
        // children are Price, Name, Icon, freeLabel, border and so on.
        var card = Parts(Child("Pack", prefab.transform).AddComponent<PremiumShopItem>(), "Price", typeof(TextMeshProUGUI), "Name", typeof(TextMeshProUGUI), "Icon", typeof(Image),
            "_freeLabel", typeof(TextMeshProUGUI), "_border", typeof(Image), "_blocker", typeof(GameObject), "_bestOffer", typeof(GameObject), "_freeStuffFrame", typeof(GameObject));
        // The best-offer badge starts hidden.
        card.transform.Find("bestOffer").gameObject.SetActive(false);
        // Two particle systems, Sparks and Glow, both children of the card.
        Set(card, "_particles", new[] { Child("Sparks", card.transform).AddComponent<ParticleSystem>(), Child("Glow", card.transform).AddComponent<ParticleSystem>() });
        Set(prefab.GetComponent<PremiumScreen>(), "_premiumScreenItemPrefab", card);
        return prefab;
    }

    // The settings: a tab and its menu button for settings, language and promo codes; the volumes on the boot's mixer, the player's id and
    // build, the language item copied for each language, the sign-in, the three quality toggles and the promo code.
    static GameObject SettingsScreenPrefab(AudioMixer mixer)
    {
        var prefab = ScreenPrefab<SettingsScreen>("_controlsPanel", typeof(GameObject), "_soundVolume", typeof(Slider), "_musicVolume", typeof(Slider), "_playerId", typeof(TextMeshProUGUI),
            "_buildVersion", typeof(TextMeshProUGUI), "_languageContainer", typeof(RectTransform), "_socialNetworkButton", typeof(GameObject), "_googlePlayStatus", typeof(TextMeshProUGUI),
            "_googlePlayButtonLabel", typeof(TextMeshProUGUI), "_googlePlayIcon", typeof(Image), "_promoCodesBtn", typeof(GameObject), "_promoCode", typeof(InputField));
        var screen = prefab.GetComponent<SettingsScreen>();
        // The menu button is its own prefab, not a child of the screen.
        var button = MenuPrefabs.MenuButton(Engine.CreatePrefab("MenuButton"));
        // The language item template sits inside the language container that Parts made.
        var language = Parts(Child("Language", prefab.transform.Find("languageContainer")).AddComponent<LanguageItem>(), "_selected", typeof(Image), "Name", typeof(TextMeshProUGUI));
        Set(language, "Button", language.gameObject.AddComponent<Button>());
        // Index 0 is white and index 1 is yellow.
        Set(language, "_colors", new[] { Color.white, Color.yellow });
        Set(screen, "_audioMixer", mixer);
        Set(screen, "_menuButton", button);
        Set(screen, "_languageItem", language);
        // Three tabs in the order Settings, Languages, PromoCodes, each a child of the screen.
        Set(screen, "tabs", new List<TabElement> { Tab("Settings", prefab), Tab("Languages", prefab), Tab("PromoCodes", prefab) });
        // Toggles in the order Low, Medium, High, at indices 0 to 2.
        Set(screen, "_qualityToggles", new[] { "Low", "Medium", "High" }.Select(name => Child(name, prefab.transform).AddComponent<Toggle>()).ToArray());
        return prefab;
    }

    static TabElement Tab(string name, GameObject screen)
    {
        // Each tab has a CanvasGroup child and an isActive child.
        return Parts(Child(name, screen.transform).AddComponent<TabElement>(), "_canvasGroup", typeof(CanvasGroup), "_isActive", typeof(GameObject));
    }

    // The rating: five stars, the last one special.
    static GameObject RateGameScreenPrefab()
    {
        var screen = ScreenPrefab<RateGameScreen>().GetComponent<RateGameScreen>();
        // Range(1, 5) yields 1 to 5, so the buttons are Star1 to Star5 at indices 0 to 4.
        Set(screen, "_stars", Enumerable.Range(1, 5).Select(star => Star(screen.transform, star)).ToArray());
        // Index 4 is the last star, Star5.
        Set(screen, "_specialButtonIndex", 4);
        Set(screen, "_specialColor", Color.yellow);
        Set(screen, "_ratedColor", new Color(1f, 0.8f, 0f));
        return screen.gameObject;
    }

    static Button Star(Transform screen, int star)
    {
        var button = Child("Star" + star, screen).AddComponent<Button>();
        // The star's image is both its graphic and the button's target graphic, so the button's
        // colour changes act on it.
        button.targetGraphic = button.gameObject.AddComponent<Image>();
        return button;
    }

    // The lobby: the server list with its template button, the current server, the mode highlights, Grab Points' lock and the three mode
    // buttons, each with its saved call of the lobby's method for its mode.
    static GameObject LobbyScreenPrefab()
    {
        var prefab = ScreenPrefab<LobbyScreen>("_serverButton", typeof(Button), "_serversContainer", typeof(GameObject), "_currentServer", typeof(TextMeshProUGUI),
            "_chooseServerButton", typeof(Button), "_highlight_Tdm", typeof(GameObject), "_highlight_Gp", typeof(GameObject), "_highlight_Surv", typeof(GameObject),
            "_locker", typeof(GameObject), "_lockerText", typeof(TextMeshProUGUI), "_grabPointsButton", typeof(Button));
        // The server button template gets a text label child.
        Child("Label", prefab.transform.Find("serverButton")).AddComponent<TextMeshProUGUI>();
        // All three mode highlights start hidden.
        foreach (var highlight in new[] { "highlight_Tdm", "highlight_Gp", "highlight_Surv" }) prefab.transform.Find(highlight).gameObject.SetActive(false);
        // Writes one target and one method name into the click event's fields, so a click on
        // tdmButton calls the lobby screen's TDM.
        void SavedCall(Button button, string method)
        {
            // The local function captures prefab, so every saved call targets this screen's
            // LobbyScreen.
            Set(button.onClick, "m_Targets", new Object[] { prefab.GetComponent<LobbyScreen>() });
            Set(button.onClick, "m_MethodNames", new[] { method });
        }
        SavedCall(Child("tdmButton", prefab.transform).AddComponent<Button>(), "TDM");
        // grabPointsButton already has its Button from Parts, while the other two buttons are new
        // children.
        SavedCall(prefab.transform.Find("grabPointsButton").GetComponent<Button>(), "GrabPoints");
        SavedCall(Child("survivalButton", prefab.transform).AddComponent<Button>(), "Survival");
        return prefab;
    }

    /// <summary>
    /// Loads a text asset by resource name and parses its text with Json.NET into T.
    /// </summary>
    static T Json<T>(string resource) => JsonConvert.DeserializeObject<T>(Resources.Load<TextAsset>(resource).text);

    public static AudioSource Music(string name)
    {
        // A root object, not parented; disabled and at zero volume.
        var source = new GameObject(name).AddComponent<AudioSource>();
        source.enabled = false;
        source.volume = 0f;
        return source;
    }

    public static void Load()
    {
        // Each scene is registered by name with the method that builds it, all before LoadScene
        // below.
        Engine.RegisterScene(Name, Build);
        Engine.RegisterScene(BattleScene.Name, BattleScene.Build);
        Engine.RegisterScene(DebugScene.Name, DebugScene.Build);
        // The car prefab and the two models are built now and kept as resources under "Car",
        // "Cars/Prefabs/Buggy" and "Cars/Prefabs/Jeep".
        Engine.RegisterResource("Car", BattlePrefabs.Car());
        foreach (var car in new[] { "Buggy", "Jeep" }) Engine.RegisterResource("Cars/Prefabs/" + car, BattlePrefabs.CarModel(car));
        SceneManager.LoadScene(0);
        // A step of zero seconds runs a frame without advancing time.
        Engine.Step(0f);
    }
}

// A battle level as its scene file holds it: the network clock on the object tagged PhotonScripts, the connection to the game
// server with its matchmaker client, in the PvP modes only, and the game mode picker with one object for each mode, off until
// it is picked, the tutorial's among them.
public static class BattleScene
{
    public const string Name = "Desert_Cosmodrome";

    public static void Build()
    {
        new GameObject("PhotonScripts", typeof(NetworkTimer)).tag = "PhotonScripts";
        // The connection object is enabled only in the three game modes listed; it also carries
        // the join script and the matchmaker client.
        var connection = BootScene.Add<GameModeDependent>("PhotonConnection", "EnabledInGameModes", new[] { GameMode.TeamDeathmatch, GameMode.GrabPoints, GameMode.Survival });
        connection.gameObject.AddComponent<ConnectAndJoinToGrabPoints>();
        connection.gameObject.AddComponent<MatchmakerClient>();
        // Only Team Deathmatch has its own mode class, while Grab Points and Survival use the base
        // class; only Grab Points allows dropped items.
        var modes = new[] { Mode<TeamDeathmatchGameMode>(GameMode.TeamDeathmatch, false), Mode<GameModeBase>(GameMode.GrabPoints, true), Mode<GameModeBase>(GameMode.Survival, false) };
        BootScene.Add<GameModePicker>("GameModePicker", "gameModes", modes, "tutorialGameMode", TutorialPrefabs.Tutorial());
        // Three spawn points per team: for i = 0, 1, 2, Alpha sits at x 0, 5 and 10 on z -40
        // facing +z, and Beta sits at the same x on z 40, turned 180 degrees to face Alpha.
        for (int i = 0; i < 3; i++)
        {
            SpawnPoint(Team.Alpha, new Vector3(i * 5f, 0f, -40f), Quaternion.identity);
            SpawnPoint(Team.Beta, new Vector3(i * 5f, 0f, 40f), Quaternion.Euler(0f, 180f, 0f));
        }
        // The rig is found by its tag; its child Camera shakes at random, and its grandchild
        // CollisionShake holds the camera itself.
        var rig = new GameObject("CameraController", typeof(VehicleCameraController)) { tag = "CameraController" };
        var pivot = BootScene.Child("Camera", rig.transform);
        pivot.AddComponent<CameraShakeRandom>();
        var camera = BootScene.Child("CollisionShake", pivot.transform);
        foreach (var script in new[] { typeof(Camera), typeof(CameraSpeedEffects), typeof(CameraShake) }) camera.AddComponent(script);
        // Both fields centre on x 5, the middle of each team's spawn row from x 0 to 10.
        ForceField(new Vector3(5f, 0f, -40f));
        ForceField(new Vector3(5f, 0f, 40f));
        // A trigger 1000 x 10 x 1000 centred 60 below the origin, so it spans y -65 to -55 beneath
        // the whole level.
        var falloff = new GameObject("Falloff", typeof(FalloffScript)).AddComponent<BoxCollider>();
        falloff.isTrigger = true;
        falloff.transform.position = new Vector3(0f, -60f, 0f);
        falloff.size = new Vector3(1000f, 10f, 1000f);
        new GameObject("BotStatistics", typeof(BotStatistics));
    }

    // A spawn area's force field: a wall on its side that a car in the area passes, closing again behind a car that leaves the area.
    static void ForceField(Vector3 area)
    {
        var field = new GameObject("ForceField").AddComponent<BoxCollider>();
        // The wall stands 15 to the side of the area's centre; for the area at (5, 0, -40) that
        // puts it at x -10.
        field.transform.position = area + new Vector3(-15f, 0f, 0f);
        field.size = new Vector3(1f, 10f, 20f);
        var trigger = new GameObject("SpawnArea").AddComponent<BoxCollider>();
        trigger.isTrigger = true;
        trigger.transform.position = area;
        // 32 across, so the trigger spans x -11 to 21 and covers the spawn points at 0, 5 and 10
        // as well as the wall at -10.
        trigger.size = new Vector3(32f, 10f, 20f);
        // Both scripts on the trigger work on the same wall collider.
        BootScene.Set(trigger.gameObject.AddComponent<UnblockForcefieldOnEnter>(), "forceFieldCollider", field);
        BootScene.Set(trigger.gameObject.AddComponent<BlockForcefieldOnLeave>(), "forceFieldCollider", field);
    }

    public static void SpawnPoint(Team team, Vector3 position, Quaternion rotation)
    {
        // Named after the team, giving AlphaSpawn and BetaSpawn.
        var point = new GameObject(team + "Spawn").AddComponent<SpawnPoint>();
        point.Team = team;
        point.transform.position = position;
        point.transform.rotation = rotation;
    }

    static GameModeBase Mode<T>(GameMode mode, bool dropItems) where T : GameModeBase
    {
        var go = new GameObject(mode.ToString());
        go.SetActive(false);
        var component = go.AddComponent<T>();
        // Set finds these fields whether they are declared on the mode's own class or on its base.
        BootScene.Set(component, "_mode", mode);
        BootScene.Set(component, "_isDropItemsAllowed", dropItems);
        // Each mode has its own overview point, 30 up and 60 behind the origin, pitched down by 25
        // degrees.
        var overview = BootScene.Child("Overview", go.transform).transform;
        overview.position = new Vector3(0f, 30f, -60f);
        overview.rotation = Quaternion.Euler(25f, 0f, 0f);
        BootScene.Set(component, "_overviewCameraPosition", overview);
        return component;
    }
}

// The test level a developer plays: the battle's spawn points and camera, and the debug mode's object with its own connection,
// the player's and the bots' cars and one preset of two bots ahead of the player, the second at half health.
public static class DebugScene
{
    public const string Name = "DebugScene";

    public static void Build()
    {
        new GameObject("PhotonScripts", typeof(NetworkTimer)).tag = "PhotonScripts";
        BattleScene.SpawnPoint(Team.Alpha, new Vector3(0f, 0f, -40f), Quaternion.identity);
        BattleScene.SpawnPoint(Team.Beta, new Vector3(0f, 0f, 40f), Quaternion.Euler(0f, 180f, 0f));
        new GameObject("CameraController", typeof(VehicleCameraController)) { tag = "CameraController" };
        // Three plain points: the bots' at x -5 and x 5 level with the origin, and the player's at
        // z -20.
        var points = new[] { new Vector3(-5f, 0f, 0f), new Vector3(5f, 0f, 0f), new Vector3(0f, 0f, -20f) }
            .Select(position => new GameObject("Point") { transform = { position = position } }.transform).ToArray();
        var preset = new DebugGameMode.BotSpawnPreset { verticalName = "Two bots", horizontalName = "Two bots sideways", spawnPoints = new List<DebugGameMode.BotSpawnPoint>
        {
            new DebugGameMode.BotSpawnPoint { point = points[0], health = 0f }, new DebugGameMode.BotSpawnPoint { point = points[1], health = 0.5f }
        } };
        // The loadouts are passed as strings; playerStawnPoint is the third point and the one
        // preset holds the first two.
        var debug = BootScene.Add<DebugGameMode>("DebugGameMode", "PlayerCarUpgrade", "Buggy_1", "PlayerWeaponUpgrade", "Vulcan_1", "BotCarUpgrade", "Jeep_0",
            "BotWeaponUpgrade", "Vulcan_0", "playerStawnPoint", points[2], "botSpawnPresets", new[] { preset });
        debug.gameObject.AddComponent<ConnectAndJoinDebugScene>();
    }
}

public static class Program
{
    public static void Main()
    {
        bool quit = false;
        // Set by Application.quitting, so the loop ends on the frame the application quits.
        Application.quitting += () => quit = true;
        BootScene.Load();
        // The chat server, on this machine, at the config's port.
        using var chatServer = new ChatServer(UnityDI.ContainerHolder.Container.Resolve<LordaraLib.ClientConfig.Config>().ChatPort);
        // Counts every MonoBehaviour in the scene after the first step.
        Debug.Log("Scene loaded: " + SceneManager.GetActiveScene().name + ", " + Object.FindObjectsOfType<MonoBehaviour>().Length + " scripts running");
        // At most 120 frames of 1/60 s each, two seconds of game time; the quit flag can stop the
        // loop sooner.
        for (int frame = 1; frame <= 120 && !quit; frame++)
        {
            // Escape is held only on frame 120 and released on every other frame, for the
            // QuitOnEscapeOrBack object in the boot scene.
            Input.SetKey(KeyCode.Escape, frame == 120);
            Engine.Step(1f / 60f);
        }
        // The time is printed with two decimals.
        Debug.Log("Quit after " + Time.frameCount + " frames, " + Time.time.ToString("0.00") + " s");
    }
}

/*
 * Checks the shared UI pieces on top of the boot scene: rarity colours, menu buttons, tabs,
 * localized labels, message boxes, the Gui's screen stack and its screen tasks, plus a few string
 * and hierarchy helpers. Boot loads the scene and registers a fresh LocalizationData that holds
 * one key, settings, in English and French. Labels built later resolve their text against that
 * table. Components are wired by hand: objects are kept inactive while Set fills their private
 * fields, and they are activated last. Screens exposes the Gui's private prefab list, so a test
 * can add a screen type of its own.
 */
using System;
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using DesertWars;
using LordaraLib.SharedLogic.Defs;
using LordaraLib.SharedLogic.Modules;
using LordaraLib.TaskQueueLib;
using LordaraLib.UI;
using TMPro;
using UnityDI;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityStandardAssets.ImageEffects;
using Xunit;

public class UiFrameworkTests : SceneTest
{
    Gui _gui;
    LocalizationData _localization;

    // The boot scene fills the container; the table gets a test key with two languages.
    void Boot()
    {
        BootScene.Load();
        _gui = ContainerHolder.Container.Resolve<Gui>();
        _localization = new LocalizationData(new LocalizationDefContainer
        {
            LocalizationDef = { new LocalizationDef { Key = "settings", en_US = "Settings", fr_FR = "Réglages" } }
        });
        // The table is registered in the container, so components made afterwards use it. Changing
        // its CurrentLocale is what the label tests follow.
        ContainerHolder.Container.RegisterInstance(_localization);
    }

    /// <summary>
    /// Reads the Gui's private _screens list by reflection. The list holds the prefabs the Gui
    /// instantiates when a screen is asked for.
    /// </summary>
    List<GameObject> Screens => (List<GameObject>)typeof(Gui).GetField("_screens", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(_gui);

    // A screen prefab the GUI makes on demand.
    void ScreenPrefab<T>() where T : Component => Screens.Add(BootScene.ScreenPrefab<T>());

    static GameObject Child(string name, Component parent)
    {
        var go = new GameObject(name);
        // SetParent with worldPositionStays false keeps the child's local position, rotation and
        // scale as they are.
        go.transform.SetParent(parent.transform, false);
        return go;
    }

    // A menu button as its prefab holds it: one object per look, the content, a label and three badges.
    static MenuButton NewMenuButton(bool prefab = false)
    {
        // The prefab form comes from Engine.CreatePrefab, so a TabPanel can copy it to make its
        // controls.
        var go = prefab ? Engine.CreatePrefab("MenuButton") : new GameObject("MenuButton");
        go.SetActive(false);
        var button = go.AddComponent<MenuButton>();
        // Each look is its own child object, so Shown can tell which look is on from that object's
        // active flag.
        foreach (var look in new[] { "_normal", "_active", "_pressed", "_disabled", "_notification", "_freeIndicator", "_upgradeIndicator" })
            Set(button, look, Child(look, button));
        Set(button, "_content", Child("Content", button).transform);
        Set(button, "_name", Child("Label", button).AddComponent<TextMeshProUGUI>());
        Set(button, "_button", go.GetComponent<Button>());
        // Content offsets for the active and pressed states: 5 down when active, 3 down when
        // pressed.
        Set(button, "_activePosition", new Vector3(0, -5, 0));
        Set(button, "_pressedPosition", new Vector3(0, -3, 0));
        go.SetActive(true);
        return button;
    }

    /// <summary>
    /// Reads a look's GameObject from the button's private field by reflection and returns its
    /// active flag.
    /// </summary>
    static bool Shown(MenuButton button, string look) => ((GameObject)typeof(MenuButton).GetField(look, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(button)).activeSelf;

    [Fact]
    public void RarityLooksUpDescriptorsAndTintsElements()
    {
        Boot();
        var rarity = ContainerHolder.Container.Resolve<Rarity>();
        var image = new GameObject("Frame").AddComponent<Image>();
        var label = new GameObject("Name").AddComponent<TextMeshProUGUI>();
        rarity.ColorElements(2, image);
        rarity.ColorElements(2, label);
        Assert.Equal(rarity.GetRarity(2).Color, image.color);
        Assert.Equal(rarity.GetRarity(2).Color, label.color);
        // Index 7 has no descriptor, so GetRarity throws with that exact message. Index 3's colour
        // is formatted as six hex digits.
        Assert.Equal("No rarity container with index 7", Assert.Throws<IndexOutOfRangeException>(() => rarity.GetRarity(7)).Message);
        Assert.Equal("FF991A", rarity.GetRarity(3).GetHexColor());
    }

    [Fact]
    public void MenuButtonShowsItsStateAndPressesWithAClick()
    {
        Boot();
        var button = NewMenuButton();
        Assert.True(Shown(button, "_normal") && !Shown(button, "_active"));
        // A press sets Pressed and moves the content to the pressed offset.
        button.OnPointerDown(null);
        Assert.Equal(ButtonState.Pressed, button.State);
        Assert.Equal(new Vector3(0, -3, 0), button.transform.Find("Content").localPosition);
        // A release while the pointer is over the button leaves it Active, showing the active
        // look.
        button.OnPointerEnter(null);
        button.OnPointerUp(null);
        Assert.Equal(ButtonState.Active, button.State);
        Assert.True(Shown(button, "_active") && !Shown(button, "_pressed"));
        button.OnPointerDown(null);
        Assert.Equal(new[] { "UiClick" }, MasterAudio.Played);

        button.State = ButtonState.Normal;
        button.OnPointerDown(null);
        // Leaving before the release returns the button to Normal rather than Active.
        button.OnPointerExit(null);
        button.OnPointerUp(null);
        Assert.Equal(ButtonState.Normal, button.State);
    }

    [Fact]
    public void MenuButtonLabelFollowsTheLocaleAndBadgesAndDisablingWork()
    {
        Boot();
        var button = NewMenuButton();
        // The button's Name is used as a localization key, and the label updates as soon as the
        // locale changes, without being set again.
        button.Name = "settings";
        var label = button.transform.Find("Label").GetComponent<TextMeshProUGUI>();
        Assert.Equal("Settings", label.text);
        _localization.CurrentLocale = "fr_FR";
        Assert.Equal("Réglages", label.text);

        button.ShowNotification(true);
        Assert.True(Shown(button, "_notification"));
        int clicks = 0;
        // Assigning OnClickEvent twice keeps both handlers, so a single click counts 2.
        button.OnClickEvent = () => clicks++;
        button.OnClickEvent = () => clicks++;
        button.GetComponent<Button>().onClick.Invoke();
        Assert.Equal(2, clicks);

        button.Disable();
        Assert.True(button.IsDisabled && Shown(button, "_disabled"));
        // A disabled button ignores presses and keeps the Disabled state until Enable is called.
        button.OnPointerDown(null);
        Assert.Equal(ButtonState.Disabled, button.State);
        button.Enable();
        Assert.Equal(ButtonState.Normal, button.State);
    }

    /// <summary>
    /// Page records each call as a word in a log string, so a test can assert the order of show,
    /// hide and stop.
    /// </summary>
    class Page : MonoBehaviour, ITabPage
    {
        public string log = "";
        public void SetActive(bool active) => log += active ? "show;" : "hide;";
        public void StopAnimations() => log += "stop;";
    }

    /// <summary>
    /// Builds a tab whose page carries the CanvasGroup and a Marker child for its active mark. The
    /// page is returned through out so its log can be read.
    /// </summary>
    TabElement NewTab(string name, out Page page)
    {
        var go = new GameObject(name);
        go.SetActive(false);
        var tab = go.AddComponent<TabElement>();
        var pageObject = Child("Page", tab);
        Set(tab, "_canvasGroup", pageObject.AddComponent<CanvasGroup>());
        page = pageObject.AddComponent<Page>();
        Set(tab, "_isActive", Child("Marker", tab));
        go.SetActive(true);
        return tab;
    }

    [Fact]
    public void TabElementShowsOrHidesItsPageAndStopsItsAnimations()
    {
        var tab = NewTab("Tab", out var page);
        var group = tab.GetComponentInChildren<CanvasGroup>();
        Assert.False(tab.transform.Find("Marker").gameObject.activeSelf);
        tab.Show();
        // Show sets the alpha to 1, turns raycast blocking on, and shows the marker. Hide undoes
        // the first two.
        Assert.Equal((1f, true, true), (group.alpha, group.blocksRaycasts, tab.transform.Find("Marker").gameObject.activeSelf));
        tab.Hide();
        tab.StopAnimations();
        Assert.Equal((0f, false), (group.alpha, group.blocksRaycasts));
        Assert.Equal("show;hide;stop;", page.log);
    }

    [Fact]
    public void TabPanelBuildsItsControlsAndShowsOneTab()
    {
        Boot();
        var prefab = NewMenuButton(prefab: true);
        var tabs = new List<TabElement>();
        var pages = new List<Page>();
        for (int i = 0; i < 3; i++)
        {
            tabs.Add(NewTab("Tab" + i, out var page));
            pages.Add(page);
        }
        // The panel copies the prefab menu button to make one control per action.
        var panel = Make<TabPanel>("Panel", "_menuButton", prefab, "tabs", tabs);
        panel.gameObject.AddComponent<RectTransform>();
        Set(panel, "_controlsPanelTransform", panel.transform);
        int clicks = 0;
        // Three actions make three buttons. Each key labels its button, so "settings" reads
        // Settings, and a null action disables that button.
        panel.SetupActions(new Dictionary<string, UnityAction> { { "settings", () => clicks++ }, { "b", null }, { "c", () => { } } });
        var buttons = panel.GetComponentsInChildren<MenuButton>();
        Assert.Equal(3, buttons.Length);
        Assert.Equal("Settings", buttons[0].transform.Find("Label").GetComponent<TextMeshProUGUI>().text);
        Assert.True(buttons[1].IsDisabled);
        buttons[0].GetComponent<Button>().onClick.Invoke();
        Assert.Equal(1, clicks);

        // A second setup with fewer actions keeps the three buttons already made.
        panel.SetupActions(new Dictionary<string, UnityAction> { { "x", null } });
        Assert.Equal(3, panel.GetComponentsInChildren<MenuButton>().Length);

        panel.ShowTab(2);
        // Showing tab 2 makes its button Active and leaves the disabled button Disabled. Only tab
        // 2's group is visible, and its page sees hide, stop, then show. An index past the tab
        // list throws.
        Assert.Equal(new[] { ButtonState.Normal, ButtonState.Disabled, ButtonState.Active }, Array.ConvertAll(buttons, b => b.State));
        Assert.Equal(new[] { 0f, 0f, 1f }, tabs.ConvertAll(t => t.GetComponentInChildren<CanvasGroup>().alpha));
        Assert.EndsWith("hide;stop;show;", pages[2].log);
        Assert.Throws<ArgumentOutOfRangeException>(() => panel.ShowTab(5));
    }

    [Fact]
    public void LocalizedLabelFollowsItsKeyAndTheLocale()
    {
        Boot();
        var label = new GameObject("Label").AddComponent<TextMeshProUGUI>();
        label.gameObject.SetActive(false);
        var localize = label.gameObject.AddComponent<LocalizeTextmeshProUGUI>();
        // The fields are set while the label is inactive, so the text is first built when the
        // object is activated.
        Set(localize, "_key", "settings");
        Set(localize, "_prependSprite", "gear");
        label.gameObject.SetActive(true);
        // The prepended sprite is written as a sprite tag followed by a space before the localized
        // text.
        Assert.Equal("<sprite name=gear> Settings", label.text);
        _localization.CurrentLocale = "fr_FR";
        Assert.Equal("<sprite name=gear> Réglages", label.text);
        Set(localize, "_prependSprite", "");
        // With no sprite to prepend, a key missing from the table shows the key itself.
        localize.Key = "missing_key";
        Assert.Equal("missing_key", label.text);
    }

    [Fact]
    public void LanguageItemColoursSelectedAndUnselected()
    {
        var item = Make<LanguageItem>("Language", "_selected", new GameObject("Mark").AddComponent<Image>(), "_colors", new[] { Color.gray, Color.white },
            "Name", new GameObject("Name").AddComponent<TextMeshProUGUI>());
        // The second colour marks the selected state and the first colour the unselected state.
        item.SetSelected(true);
        Assert.Equal(Color.white, item.Name.color);
        item.SetSelected(false);
        Assert.Equal(Color.gray, item.Name.color);
    }

    [Fact]
    public void ProfileScreenButtonsClickAndCloseHidesIt()
    {
        Boot();
        // A hidden button is added to the profile prefab before the screen is made, and
        // GetComponentInChildren with true also finds inactive buttons.
        Child("Hidden", Screens.Find(s => s.GetComponent<ProfileScreen>() != null).transform).AddComponent<Button>().gameObject.SetActive(false);
        var profile = _gui.Show<ProfileScreen>();
        profile.GetComponentInChildren<Button>(true).onClick.Invoke();
        Assert.Equal(new[] { "UiClick" }, MasterAudio.Played);
        // Close hides the profile screen and leaves no top screen behind.
        profile.Close();
        Assert.False(profile.gameObject.activeSelf);
        Assert.Null(_gui.TopScreen);
    }

    [Fact]
    public void BootUiOpensTheMessageBoxesAndTheProfileScreen()
    {
        Boot();
        bool ok = false;
        // With only button A defined, button B is hidden, and the box becomes the top dialog.
        var box = GenericMessageBoxScreen.Show(new GenericMessageBoxDef { Caption = "Offline", ButtonALabel = "OK", ButtonAAction = () => ok = true });
        Assert.Equal((Component)box, _gui.TopDialog);
        Assert.False(box.transform.Find("buttonB").gameObject.activeSelf);
        box.transform.Find("buttonA").GetComponent<Button>().onClick.Invoke();
        Assert.True(ok);
        var message = MessageBoxScreen.Show(new MessageBoxDef { Caption = "Sale" });
        Assert.Equal("Sale", message.transform.Find("caption").GetComponent<TextMeshProUGUI>().text);
        Assert.Equal((Component)message, _gui.TopDialog);
        // A second message box becomes the top dialog, and the profile screen shown afterwards
        // becomes the top screen.
        Assert.Equal((Component)_gui.Show<ProfileScreen>(), _gui.TopScreen);
    }

    [Fact]
    public void ReplayKitButtonHidesItselfOnAwake()
    {
        // The object is inactive as soon as it is made.
        Assert.False(Make<ReplayKitButton>("Record").gameObject.activeSelf);
    }

    /// <summary>
    /// LoadingScreen is a local type added as a prefab through ScreenPrefab. FailingTask reports
    /// failure as soon as it runs.
    /// </summary>
    class LoadingScreen : MonoBehaviour { }
    class FailingTask : Task { public override void Run() => OnFailed(this); }

    [Fact]
    public void ScreenTasksShowHideAndCloseInQueueOrder()
    {
        Boot();
        ScreenPrefab<LoadingScreen>();
        bool done = false;
        // The tasks run in the order they were added, so the loading overlay is hidden only after
        // the profile dialog has been shown.
        var queue = new TaskQueue { OnQueueComplete = () => done = true };
        queue.AddTask(new TaskShowScreen<LoadingScreen>(GuiScreenType.Overlay));
        queue.AddTask(new TaskShowScreen<ProfileScreen>(GuiScreenType.Dialog));
        queue.AddTask(new TaskHideScreen<LoadingScreen>());
        queue.RunQueue();
        Assert.True(done);
        Assert.Equal((Component)_gui.Get<ProfileScreen>(), _gui.TopDialog);
        Assert.False(_gui.Get<LoadingScreen>().gameObject.activeSelf);

        done = false;
        queue.AddTask(new TaskCloseScreen<ProfileScreen>());
        // The failing task stops the queue: OnQueueComplete is never called and the show after it
        // never runs. After the close and a step, no profile screen remains.
        queue.AddTask(new FailingTask());
        queue.AddTask(new TaskShowScreen<ProfileScreen>(GuiScreenType.Dialog));
        queue.RunQueue();
        Engine.Step(0.1f);
        Assert.False(done);
        Assert.Null(_gui.Get<ProfileScreen>());
    }

    /// <summary>
    /// A local type named MainMenuScreen, added as a screen prefab in the tests below.
    /// </summary>
    class MainMenuScreen : MonoBehaviour { }

    [Fact]
    public void MainCameraBlursEveryScreenButTheMainMenu()
    {
        Boot();
        var blur = GameObject.FindWithTag("MainCamera").GetComponent<BlurOptimized>();
        ScreenPrefab<MainMenuScreen>();
        // Blur is off under the main menu and on under any other screen. GoBack turns it off
        // again, and hiding the menu turns it back on.
        _gui.Show<MainMenuScreen>(GuiScreenType.Independent);
        Assert.False(blur.enabled);
        _gui.Show<ProfileScreen>(GuiScreenType.SetupCarScreen);
        Assert.True(blur.enabled);
        _gui.GoBack();
        Assert.False(blur.enabled);
        _gui.Hide<MainMenuScreen>();
        Assert.True(blur.enabled);
    }

    [Fact]
    public void GuiKeepsDialogsAboveScreensAndReusesOrRemakesThem()
    {
        Boot();
        ScreenPrefab<MainMenuScreen>();
        var menu = _gui.Show<MainMenuScreen>(GuiScreenType.Independent);
        // Dialogs are parented to the popup canvas. The menu stays the top screen while the dialog
        // is both the top dialog and the top overlay.
        var dialog = _gui.Show<ProfileScreen>(GuiScreenType.Dialog, false);
        Assert.Equal(_gui.PopUpCanvas.transform, dialog.transform.parent);
        Assert.Equal(((Component)menu, (Component)dialog, (Component)dialog, true), (_gui.TopScreen, _gui.TopDialog, _gui.TopOverlay, _gui.AnyVisibleDialog));
        // Showing an open dialog again returns the same object. After a close and a step, showing
        // it makes a new one.
        Assert.Same(dialog, _gui.Show<ProfileScreen>(GuiScreenType.Dialog));
        _gui.Close(dialog.gameObject);
        Engine.Step(0.1f);
        Assert.False(_gui.AnyVisibleDialog);
        Assert.NotSame(dialog, _gui.Show<ProfileScreen>(GuiScreenType.Dialog));
        // No LoadingScreen prefab was added in this test, so asking for one throws
        // ArgumentException.
        Assert.Throws<ArgumentException>(() => _gui.Show<LoadingScreen>());
    }

    [Fact]
    public void StringHelpersFormatTimesCountsAndDeclensions()
    {
        // Hours are not padded, while minutes and seconds always take two digits. One day and one
        // hour shows as 25 hours, and a span under an hour drops the hours part: 245 s reads 4:05.
        Assert.Equal("1:02:03", StringCache.FormatTime(new TimeSpan(1, 2, 3), null).ToString());
        Assert.Equal("25:00:09", new TimeSpan(1, 1, 0, 9).FormatTime(null));
        Assert.Equal("4:05", StringCache.FormatTime(TimeSpan.FromSeconds(245), null).ToString());
        // For the counts 1, 3, 11, 25 and 101, the forms returned are the first, second, third,
        // third and first.
        Assert.Equal(new[] { "day", "days2", "days", "days", "day" }, Array.ConvertAll(new[] { 1, 3, 11, 25, 101 }, n => n.GetDeclension("day", "days2", "days")));
        var root = new GameObject("Root");
        Child("Deep", Child("Panel", root.transform).transform).SetActive(false);
        // FindInChildren finds a grandchild by name even when that grandchild is inactive.
        Assert.Equal("Deep", root.FindInChildren("Deep").name);
    }
}

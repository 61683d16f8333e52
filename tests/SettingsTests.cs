/*
 * Each test boots the scene, shows one of these screens through the Gui, drives it by its handlers
 * or its Unity controls, and then reads what it shows, saves to PlayerPrefs or queues on the
 * RequestQueue. Services are resolved from the DI container that the boot fills. Helpers find
 * children by transform path and read their TextMeshPro text. Rating offers depend on started
 * matches, which PlayMatches records through the shared-logic command layer, and `Offered` asks
 * the rate-game module each time it is read.
 */
using System.Linq;
using DarkTonic.MasterAudio;
using DesertWars;
using LordaraLib.ClientConfig;
using LordaraLib.ServerClientUtils;
using LordaraLib.SharedLogic.Modules;
using LordaraLib.SharedLogicClient;
using LordaraLib.UI;
using TMPro;
using UnityDI;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;
using Xunit;
using Command = LordaraLib.SharedLogicClient.SharedLogicCommand;

// The settings, rating and feedback screens on the boot scene's canvas and services.
public class SettingsTests : SceneTest
{
    /// <summary>
    /// Null until Boot has run, so every test calls Boot or ShowSettings first.
    /// </summary>
    Gui _gui;

    /// <summary>
    /// The zero-length step lets the loaded scene run its start-up before the Gui is resolved from
    /// the container.
    /// </summary>
    void Boot()
    {
        BootScene.Load();
        Engine.Step(0f);
        _gui = Resolve<Gui>();
    }

    /// <summary>
    /// The extra step lets the shown screen fill its tabs, texts and sliders before a test reads
    /// them.
    /// </summary>
    SettingsScreen ShowSettings()
    {
        Boot();
        var screen = _gui.Show<SettingsScreen>();
        Engine.Step(0f);
        return screen;
    }

    static T Resolve<T>() => ContainerHolder.Container.Resolve<T>();
    /// <summary>
    /// `Find` takes a path under root; a wrong path gives null, and the test then fails with a
    /// NullReferenceException.
    /// </summary>
    static T Part<T>(Component root, string part) => root.transform.Find(part).GetComponent<T>();
    static string Text(Component root, string part) => Part<TMP_Text>(root, part).text;
    /// <summary>
    /// Reads a message box's caption, description and first button label, in that order, which is
    /// the order the dialog assertions use.
    /// </summary>
    static string[] Box(Component box) => new[] { "caption", "description", "buttonALabel" }.Select(part => Text(box, part)).ToArray();
    static bool Offered => Resolve<RateGameModule>().IsOfferToRateGame();

    /// <summary>
    /// Each iteration records one started game. The rating tests show that four matches bring no
    /// offer and the fifth does.
    /// </summary>
    static void PlayMatches(int matches)
    {
        for (int i = 0; i < matches; i++) Command.GameStatisticsModule.AddStartedGames();
    }

    /// <summary>
    /// Sent keeps send order, so Last is the newest request; this throws when nothing was sent.
    /// </summary>
    static string LastRequest => Resolve<RequestQueue>().Sent.Last().Key;

    [Fact]
    public void SettingsShowTheirTabsButtonsPlayerIdAndBuild()
    {
        var screen = ShowSettings();
        var buttons = screen.GetComponentsInChildren<MenuButton>();
        // Buttons come in hierarchy order, and only the first tab is visible at the start (alpha
        // 1).
        Assert.Equal(new[] { "settings_caption", "settings_language", "settings_promocode" }, buttons.Select(b => Text(b, "name")));
        Assert.Equal(new[] { 1f, 0f, 0f }, screen.tabs.Select(tab => Part<CanvasGroup>(tab, "canvasGroup").alpha));
        // A click on the language button swaps the visible tab, marks the button Active and plays
        // the UiClick sound exactly once.
        buttons[1].GetComponent<Button>().onClick.Invoke();
        Assert.Equal((0f, 1f, ButtonState.Active), (Part<CanvasGroup>(screen.tabs[0], "canvasGroup").alpha, Part<CanvasGroup>(screen.tabs[1], "canvasGroup").alpha, buttons[1].State));
        Assert.Equal(new[] { "UiClick" }, MasterAudio.Played);
        Assert.Equal(("ID: " + Resolve<RequestQueue>().PlayerId, "1.0.0.a"), (Text(screen, "playerId"), Text(screen, "buildVersion")));
        Assert.True(Part<Transform>(screen, "promoCodesBtn").gameObject.activeSelf);

        // The change-name dialog opens on top and is filled with the current name. Confirm
        // publishes the new name to subscribers, stores it on PlayerIdentity and closes the
        // dialog.
        screen.OnClickChangeName();
        var changeName = _gui.TopDialog.GetComponent<ChangeNameScreen>();
        Assert.Equal("Player", Part<InputField>(changeName, "name").text);
        var named = "";
        Resolve<PlayerIdentity>().OnPlayerNameChanged.Subscribe(name => named = name);
        Part<InputField>(changeName, "name").text = "Ace";
        changeName.Confirm();
        Assert.Equal(("Ace", "Ace", false), (named, Resolve<PlayerIdentity>().PlayerName, changeName.gameObject.activeSelf));

        // The test notification is recorded with its title, description and 7000 ms delay. PPClick
        // opens the privacy page through Application.openedURL.
        screen.SendTestNotification();
        screen.PPClick();
        Assert.Equal(("1 Title: Description in 7000 ms", "http://studio.example/privacy-policy/"), (Resolve<AndroidNotifications>().Sent.Single(), Application.openedURL));
        screen.Close();
        Assert.False(screen.gameObject.activeSelf);
    }

    [Fact]
    public void VolumeSlidersSetTheMixerAndAreSaved()
    {
        var screen = ShowSettings();
        var sound = Part<Slider>(screen, "soundVolume");
        // The sound slider runs from -40 to 0 and starts at its top.
        Assert.Equal((0f, -40f, 0f), (sound.value, sound.minValue, sound.maxValue));
        // The slider's minimum is not passed through: -40 reaches the mixer's Sounds parameter as
        // -100 and is saved as -100, with the normalized value 0 and MasterAudio's master volume
        // 0.
        sound.value = -40f;
        // The mixer sits in a private field and is read by reflection, so renaming `_audioMixer`
        // breaks this test.
        var mixer = (AudioMixer)typeof(SettingsScreen).GetField("_audioMixer", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(screen);
        mixer.GetFloat("Sounds", out var mixed);
        Assert.Equal((-100f, -100f, 0f, 0f), (mixed, PlayerPrefs.GetFloat("Sounds"), PlayerPrefs.GetFloat("SoundsNormalized", 1f), MasterAudio.MasterVolumeLevel));
        // Above the minimum, the value goes through unchanged: -10 on the slider is -10 in the
        // mixer and in PlayerPrefs.
        Part<Slider>(screen, "musicVolume").value = -10f;
        mixer.GetFloat("Music", out mixed);
        Assert.Equal((-10f, -10f), (mixed, PlayerPrefs.GetFloat("Music")));
    }

    [Fact]
    public void LanguageListSkipsItalianAndSelectsTheLocale()
    {
        var screen = ShowSettings();
        var localization = Resolve<LocalizationData>();
        var items = Part<Transform>(screen, "languageContainer").GetComponentsInChildren<LanguageItem>();
        // The list follows the localization's language order with it_IT left out.
        Assert.Equal(localization.Languages.Where(l => l != "it_IT"), items.Select(item => item.Name.text));
        // de_DE carries id 4. The current locale, en_US, is highlighted in yellow and every other
        // item is white.
        Assert.Equal((4, Color.yellow, Color.white), (items.Single(item => item.Language == "de_DE").LanguageId, items.Single(item => item.Language == "en_US").Name.color, items[0].Name.color));
        // Clicking the first item, ru_RU, switches the locale and moves the highlight from en_US
        // to it.
        items[0].Button.onClick.Invoke();
        Assert.Equal(("ru_RU", Color.yellow, Color.white), (localization.CurrentLocale, items[0].Name.color, items.Single(item => item.Language == "en_US").Name.color));
    }

    [Fact]
    public void SocialLoginShowsItsStateAndLogsInOrOut()
    {
        var screen = ShowSettings();
        var login = Resolve<GooglePlayLoginIntegration>();
        // Logged out, the screen shows the disabled status, the "enable" label and the icon. A
        // click does not change the status, because no login happens.
        Assert.Equal(("google_play_games_disabled", "google_play_games_enable", true), (Text(screen, "googlePlayStatus"), Text(screen, "googlePlayButtonLabel"), Part<Image>(screen, "googlePlayIcon").enabled));
        screen.OnClickGooglePlay();
        Assert.Equal("google_play_games_disabled", Text(screen, "googlePlayStatus"));

        login.LoggedIn = true;
        Resolve<LocalizationData>().CurrentLocale = "ru_RU";
        Assert.Equal(("google_play_games_enabled", "google_play_games_disable"), (Text(screen, "googlePlayStatus"), Text(screen, "googlePlayButtonLabel")));
        // A click while logged in logs out and the status returns to disabled.
        screen.OnClickGooglePlay();
        Assert.Equal((false, "google_play_games_disabled"), (login.LoggedIn, Text(screen, "googlePlayStatus")));

        // On iPhone it is Game Center's, with no logout and no promo codes.
        _gui.Close(screen.gameObject);
        Engine.Step(0f);
        // The screen is closed and shown anew after the platform change, so it is built for the
        // iPhone.
        Application.platform = RuntimePlatform.IPhonePlayer;
        login.LoggedIn = true;
        screen = _gui.Show<SettingsScreen>();
        Engine.Step(0f);
        // On the iPhone the Game Center keys are used. The status reads enabled while the label
        // still reads "enable".
        Assert.Equal(("game_center_games_enabled", "game_center_games_enable"), (Text(screen, "googlePlayStatus"), Text(screen, "googlePlayButtonLabel")));
        Assert.False(Part<Transform>(screen, "socialNetworkButton").gameObject.activeSelf || Part<Image>(screen, "googlePlayIcon").enabled || Part<Transform>(screen, "promoCodesBtn").gameObject.activeSelf);
    }

    [Fact]
    public void QualityTogglesAndControlModeAreSaved()
    {
        var screen = ShowSettings();
        var toggles = screen.GetComponentsInChildren<Toggle>();
        // There are three toggles, starting off, off, on. Turning the first on and the third off
        // gives Low quality, which is saved as 0 under "Quality".
        Assert.Equal(new[] { false, false, true }, toggles.Select(toggle => toggle.isOn));
        toggles[0].isOn = true;
        toggles[2].isOn = false;
        Assert.Equal((QualityLevel.Low, 0), (Resolve<QualitySettingsManager>().CurrentQuality, PlayerPrefs.GetInt("Quality", -1)));

        // The last call wins: joystick on and buttons off saves Input 1, and buttons on afterwards
        // saves 0.
        screen.SetJoystick(true);
        screen.SetButtons(false);
        Assert.Equal(1, PlayerPrefs.GetInt("Input"));
        screen.SetButtons(true);
        Assert.Equal(0, PlayerPrefs.GetInt("Input"));
    }

    [Fact]
    public void DeletingTheAccountIsRefusedOfflineElseConfirmedAndSent()
    {
        var screen = ShowSettings();
        // While the config uses the local state, deletion is refused with the offline box and
        // nothing is sent.
        screen.DeleteData();
        Assert.Equal(new[] { "Offline mode", "Please disable offline mode in config", "OK" }, Box(_gui.TopDialog));

        // The Input key is saved here to show that deletion clears stored preferences.
        Resolve<Config>().UseLocalState = false;
        PlayerPrefs.SetInt("Input", 1);
        // With local state off, DeleteData only asks for confirmation, so nothing is queued until
        // Confirm is called.
        screen.DeleteData();
        Assert.Empty(Resolve<RequestQueue>().Sent);
        _gui.TopDialog.GetComponent<DeleteDataConfirmationScreen>().Confirm();
        var box = _gui.TopDialog.GetComponent<GenericMessageBoxScreen>();
        // Confirm queues DeleteUser, removes the saved Input key and leaves an attention box that
        // does not hide by itself.
        Assert.Equal(("DeleteUser", false, "attention", false), (LastRequest, PlayerPrefs.HasKey("Input"), Text(box, "caption"), box.IsAutoHide));
    }

    [Fact]
    public void PromoCodeIsSentAndTheServersAnswerShown()
    {
        var screen = ShowSettings();
        // An empty code is not sent at all.
        screen.SendPromocode();
        Assert.Empty(Resolve<RequestQueue>().Sent);
        Part<InputField>(screen, "promoCode").text = "ABC";
        screen.SendPromocode();
        var box = _gui.TopDialog.GetComponent<GenericMessageBoxScreen>();
        // "ABC" goes out as a Promo request carrying the code, and the box showing the answer
        // hides by itself.
        Assert.Equal(("Promo", "ABC", true), (LastRequest, Resolve<RequestQueue>().Sent.Last().Value.UsePromo.Promo, box.IsAutoHide));
        Assert.Equal(new[] { "attention", "promocode_bad_code", "SystemOk" }, Box(box));
    }

    [Fact]
    public void RatingStarsAreResetOnShowAndARatingLeadsToTheStoreOrFeedback()
    {
        Boot();
        // Five started matches are played so the rating screen has an offer behind it.
        PlayMatches(5);
        var screen = _gui.Show<RateGameScreen>();
        var stars = screen.GetComponentsInChildren<Button>();
        Color[] Colors() => stars.Select(star => star.targetGraphic.color).ToArray();
        var rated = new Color(1f, 0.8f, 0f);
        // Before any choice, the first four stars are white and the fifth is yellow.
        Assert.Equal(new[] { Color.white, Color.white, Color.white, Color.white, Color.yellow }, Colors());
        // Clicking the second star colours stars up to it in the rated colour (1, 0.8, 0), greys
        // the rest and withdraws the offer.
        screen.OnRatingStarClick(stars[1]);
        Assert.Equal(new[] { rated, rated, Color.gray, Color.gray, Color.gray }, Colors());
        Assert.False(Offered);
        _gui.Hide(screen.gameObject);
        // Hiding and showing the screen again resets the stars, so the fifth is yellow again.
        _gui.Show<RateGameScreen>();
        Assert.Equal(Color.yellow, Colors()[4]);

        screen.OnRatingStarClick(stars[1]);
        // One second after a two-star rating the screen is gone; `screen == null` uses Unity's
        // equality, which is true once the object is destroyed.
        Engine.Step(1f);
        Assert.True(screen == null && _gui.TopDialog is SendFeedbackScreen);
        screen = _gui.Show<RateGameScreen>();
        // Four stars lead to the store page instead of feedback.
        screen.OnRatingStarClick(screen.GetComponentsInChildren<Button>()[3]);
        Engine.Step(1f);
        Assert.True(screen == null && Application.openedURL == "market://details?id=com.example.game");
    }

    [Fact]
    public void RateLaterAsksAgainFiveMatchesOnAndNeverStopsAsking()
    {
        Boot();
        // Four matches are not enough for the offer; the fifth brings it.
        PlayMatches(4);
        Assert.False(Offered);
        PlayMatches(1);
        var screen = _gui.Show<RateGameScreen>();
        // RateLater closes the screen and withdraws the offer until five more matches have been
        // played.
        screen.RateLater();
        Engine.Step(0f);
        Assert.True(screen == null && !Offered);
        PlayMatches(5);
        Assert.True(Offered);
        // NeverRate stops the offer for good, even after five more matches.
        _gui.Show<RateGameScreen>().NeverRate();
        PlayMatches(5);
        Assert.False(Offered);
    }

    [Fact]
    public void FeedbackIsSentFromFourCharactersWithThanks()
    {
        Boot();
        PlayMatches(5);
        var screen = _gui.Show<SendFeedbackScreen>(GuiScreenType.Modal);
        var send = Part<Button>(screen, "sendButton");
        // Send stays disabled until the feedback reaches four characters: "abc" is not enough,
        // "abcd" is.
        Assert.False(send.interactable);
        screen.OnFeedbackChanged("abc");
        Assert.False(send.interactable);
        screen.OnFeedbackChanged("abcd");
        Assert.True(send.interactable);

        Part<InputField>(screen, "feedback").text = "Great game";
        Part<InputField>(screen, "email").text = "a@b.c";
        // Send queues one Feedback request with the caption "Feedback", the text and the email,
        // withdraws the rating offer and shows the thank-you box. The screen is destroyed on the
        // next step.
        screen.Send();
        var feedback = Resolve<RequestQueue>().Sent.Single();
        Assert.Equal(("Feedback", "Feedback", "Great game", "a@b.c", false), (feedback.Key, feedback.Value.SendFeedback.caption, feedback.Value.SendFeedback.description, feedback.Value.SendFeedback.email, Offered));
        Assert.Equal(new[] { "Message", "ThanksForFeedback", "SystemOK" }, Box(_gui.TopDialog));
        Engine.Step(0f);
        Assert.True(screen == null);
    }

    [Fact]
    public void FeedbackClosesOrStopsTheRatingOffers()
    {
        Boot();
        PlayMatches(5);
        var screen = _gui.Show<SendFeedbackScreen>(GuiScreenType.Modal);
        // Closing the feedback screen keeps the rating offer, while NeverRate closes it, leaves no
        // dialog and stops the offer.
        screen.Close();
        Engine.Step(0f);
        Assert.True(screen == null && Offered);
        _gui.Show<SendFeedbackScreen>(GuiScreenType.Modal).NeverRate();
        Assert.True(_gui.TopDialog == null && !Offered);
    }
}

/*
 * Runs the settings panel: audio sliders, language list, quality toggles, platform sign-in, promo
 * codes, input choice and account deletion. Awake injects dependencies and builds the tab actions
 * before Start runs. Start reads the mixer and localization data to set up the controls, and only
 * then attaches change listeners, so setup does not write settings back. Slider changes go to the
 * audio mixer, PlayerPrefs and MasterAudio. Language and sign-in changes return as events that
 * refresh the list selection and the sign-in labels. Server calls go through the request queue,
 * and OnDestroy detaches the event handlers that Start attached.
 */
using System;
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using LordaraLib.SharedLogic.Modules;
using LordaraLib.ServerClientUtils;
using LordaraLib.UI;
using S;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;
using MessagePack;
using TMPro;
using UnityDI;

namespace DesertWars
{
    public partial class SettingsScreen : TabPanel
    {
        /// <summary>
        /// Mixer parameter names, also used as the PlayerPrefs keys for the chosen mixer level.
        /// </summary>
        private const string SoundsKey = "Sounds";
        private const string MusicKey = "Music";
        /// <summary>
        /// PlayerPrefs key for the sound slider's 0-1 position.
        /// </summary>
        private const string SoundsKeyNormalized = "SoundsNormalized";
        /// <summary>
        /// PlayerPrefs key for the control scheme: SetButtons writes 0 and SetJoystick writes 1.
        /// </summary>
        private const string InputKey = "Input";

        [Inject] private LocalizationData _localization;
        [Inject] private RequestQueue _requestQueue;
        [Inject] private PlayerIdentity _playerIdentity;
        [Inject] private GooglePlayLoginIntegration _googlePlayLoginIntegration;
        [Inject] private QualitySettingsManager _qualitySettingsManager;
        [Inject] private AndroidNotifications _androidNotifications;
        // The LevelInitializer.
        [Inject(true)] private LocalE2CLevelController _levelInitializer;

        [SerializeField] private AudioMixer _audioMixer;
        [SerializeField] private Slider _soundVolume;
        [SerializeField] private Slider _musicVolume;
        [SerializeField] private TextMeshProUGUI _playerId;
        [SerializeField] private TextMeshProUGUI _buildVersion;
        [SerializeField] private LanguageItem _languageItem;
        [SerializeField] private Transform _languageContainer;
        [SerializeField] private GameObject _socialNetworkButton;
        [SerializeField] private TextMeshProUGUI _googlePlayStatus;
        [SerializeField] private TextMeshProUGUI _googlePlayButtonLabel;
        [SerializeField] private Image _googlePlayIcon;
        [SerializeField] private Toggle[] _qualityToggles;
        [SerializeField] private GameObject _promoCodesBtn;
        [SerializeField] private InputField _promoCode;

        // Mixer levels in decibels; the loudest is the mixer's own level.
        private readonly float minVolume;
        /// <summary>
        /// Used instead of minVolume when a slider reaches its bottom, so the lowest position
        /// silences the group rather than leaving it at -40 dB.
        /// </summary>
        private readonly float muteVolume;
        private readonly float maxVolume = 0f;
        /// <summary>
        /// Language rows in the order they were created, walked by UpdateLanguageInstance.
        /// </summary>
        private List<LanguageItem> _languageItems;

        public SettingsScreen()
        {
            // Sliders span -40 to 0 dB. The -100 dB mute level lies below that range and is never
            // shown on a slider.
            minVolume = -40f;
            muteVolume = -100f;
        }

        private void Start()
        {
            // Both handlers run on every locale change: one moves the selection mark, and the
            // other re-reads the localized sign-in texts.
            _localization.OnChangeLocale += UpdateLanguageInstance;
            _localization.OnChangeLocale += UpdateSocialNetwork;

            _languageItems = new List<LanguageItem>(_localization.Languages.Count);
          

            // The range is set before the value because a Slider clamps its value into its range,
            // so a stored mixer level of -100 shows as -40. Listeners are added only later, so
            // setting the value here does not call SetSoundVolume.
            _audioMixer.GetFloat(SoundsKey, out var sound);
            _soundVolume.maxValue = maxVolume;
            _soundVolume.minValue = minVolume;
            _soundVolume.value = sound;

            _audioMixer.GetFloat(MusicKey, out var music);
            _musicVolume.maxValue = maxVolume;
            _musicVolume.minValue = minVolume;
            _musicVolume.value = music;

            _soundVolume.onValueChanged.AddListener(SetSoundVolume);
            _musicVolume.onValueChanged.AddListener(SetMusicVolume);

            _playerId.text = $"ID: {_requestQueue.PlayerId.ToString()}";
            int group = _playerIdentity.ExperimentGroup;
            // Turns the experiment group into a lowercase letter appended to the build version,
            // e.g. group 0 gives 'a' and group 2 gives 'c'.
            char groupLetter = (char)(97 + group);
            _buildVersion.text = $"{BuildVersionHelper.GetBuildVersion()}.{groupLetter}";

            for (var i = 0; i < _localization.Languages.Count; i++)
            {
                // The it_IT locale gets no row. LanguageId holds the index into Languages, not the
                // row's position, so the click handler still finds the right locale after a
                // skipped entry.
                if (_localization.Languages[i] == "it_IT") continue;
                var language = _localization.Languages[i];
                var languageInstance = Instantiate(_languageItem, _languageContainer, false);
                languageInstance.Name.text = _localization.Get(language);
                languageInstance.LanguageId = i;
                languageInstance.Language = _localization.Languages[i];
                languageInstance.SetSelected(_localization.Languages[i] == _localization.CurrentLocale);
                languageInstance.Button.onClick.AddListener(() =>
                {
                    var locale = _localization.Languages[languageInstance.LanguageId];
                    // Only the locale is set here; UpdateLanguageInstance redoes the row
                    // highlighting when OnChangeLocale fires.
                    _localization.CurrentLocale = locale;
                });
                _languageItems.Add(languageInstance);
            }

            // The template row is hidden once all copies exist, so it never shows in the list.
            _languageItem.gameObject.SetActive(false);

            _googlePlayLoginIntegration.OnStateChanged += UpdateSocialNetwork;
            // Called once directly so the labels are right before any state change is raised.
            UpdateSocialNetwork();


            Int32 selectedQuality = _qualitySettingsManager.CurrentQuality;
            for (Int32 i = 0; i < _qualityToggles.Length; i++)
            {
                // Copies the loop index, because the lambda would otherwise capture the shared i
                // and see its final value, _qualityToggles.Length, for every toggle.
                Int32 qualityLevel = i;
                _qualityToggles[i].isOn = (i == selectedQuality);
                _qualityToggles[i].onValueChanged.AddListener
                (
                    isOn =>
                    {
                        // Only the toggle being switched on applies a level; the toggle switched
                        // off also fires, with false, and is ignored.
                        if (isOn)
                        {
                            _qualitySettingsManager.SetQualityByUserChoice(qualityLevel);
                        }
                    }
                );
            }

            // Inactive children are included, and the language rows made above already exist, so
            // every button found, language rows included, also plays the click sound.
            var clickableButtons = GetComponentsInChildren<Button>(true);

            foreach (var clickableButton in clickableButtons)
            {
                clickableButton.onClick.AddListener(() => MasterAudio.PlaySound("UiClick"));
            }

            // The promo code button is hidden on iPhone.
            _promoCodesBtn.SetActive(Application.platform != RuntimePlatform.IPhonePlayer);
        }

        private void UpdateLanguageInstance()
        {
            // Compares the stored locale string rather than LanguageId, so only the row matching
            // CurrentLocale is highlighted.
            for (var i = 0; i < _languageItems.Count; i++)
            {
                _languageItems[i].SetSelected(_languageItems[i].Language == _localization.CurrentLocale);
            }
        }

        private void UpdateSocialNetwork()
        {
            // On iPhone the status uses the game_center texts, the button shows only while logged
            // out, and the icon is hidden. Elsewhere the button stays, and its label switches
            // between enable and disable.
            if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
            // The shared StringCache builder is cleared before each use because it still holds the
            // text from its previous use.
            StringCache.builder.Length = 0;
            StringCache.builder.Append(!_googlePlayLoginIntegration.LoggedIn ? _localization.Get("game_center_games_disabled") : _localization.Get("game_center_games_enabled"));
            _googlePlayStatus.SetText(StringCache.builder);
            _googlePlayButtonLabel.SetText(_localization.Get ("game_center_games_enable"));
            _socialNetworkButton.SetActive(!_googlePlayLoginIntegration.LoggedIn);
                _googlePlayIcon.enabled = false;
            }
            else
            {
            StringCache.builder.Length = 0;
            StringCache.builder.Append(!_googlePlayLoginIntegration.LoggedIn ? _localization.Get("google_play_games_disabled") : _localization.Get("google_play_games_enabled"));
            _googlePlayStatus.SetText(StringCache.builder);

            StringCache.builder.Length = 0;
            StringCache.builder.Append(!_googlePlayLoginIntegration.LoggedIn ? _localization.Get("google_play_games_enable") : _localization.Get("google_play_games_disable"));
            _googlePlayButtonLabel.SetText(StringCache.builder);
                _googlePlayIcon.enabled = true;
            }
        }

        public void OnClickGooglePlay()
        {
            if (_googlePlayLoginIntegration.LoggedIn)
            {
                // Logout is followed by an immediate refresh of the labels, while the login branch
                // relies on OnStateChanged to refresh them.
                _googlePlayLoginIntegration.Logout();
                UpdateSocialNetwork();
            }
            else
            {
                _googlePlayLoginIntegration.Login(true);
            }
        }

        private int LocaleIndex => _localization.Languages.IndexOf(_localization.CurrentLocale);

        private void OnDestroy()
        {
            // Removes the handlers Start attached, so the localization and sign-in services stop
            // calling into this destroyed panel.
            _googlePlayLoginIntegration.OnStateChanged -= UpdateSocialNetwork;
            _localization.OnChangeLocale -= UpdateLanguageInstance;
            _localization.OnChangeLocale -= UpdateSocialNetwork;

            _soundVolume.onValueChanged.RemoveAllListeners();
            _musicVolume.onValueChanged.RemoveAllListeners();
        }

        public void Close()
        {
            _gui.Hide(gameObject, false);
        }

        public void SetSoundVolume(float volume)
        {
            // The slider's lowest value becomes muteVolume: -40 is applied and stored as -100,
            // while e.g. -25 is used unchanged. Mathf.Approximately tolerates float rounding at
            // the end stop.
            var value = !Mathf.Approximately(volume, minVolume) ? volume : muteVolume;
            _audioMixer.SetFloat(SoundsKey, value);
            PlayerPrefs.SetFloat(SoundsKey, value);
            // Besides the dB level, the slider's 0-1 position is saved and copied to MasterAudio;
            // -20 on the -40..0 range gives 0.5.
            PlayerPrefs.SetFloat(SoundsKeyNormalized, _soundVolume.normalizedValue);
            
            MasterAudio.MasterVolumeLevel = _soundVolume.normalizedValue;
        }

        public void SetMusicVolume(float volume)
        {
            // Uses the same mute rule as the sound slider, but music saves only the dB level and
            // leaves MasterAudio untouched.
            var value = !Mathf.Approximately(volume, minVolume) ? volume : muteVolume;
            _audioMixer.SetFloat(MusicKey, value);
            PlayerPrefs.SetFloat(MusicKey, value);
        }

        public void OnClickChangeName()
        {
            _gui.Show<ChangeNameScreen>(GuiScreenType.ChangeName, false);
        }

        public void ToggleNotifications()
        {
        }

        public void SendTestNotification()
        {
            _androidNotifications.SendNotification(1, "Title", "Description", 7000);
        }
        public void SetButtons(bool isOn)
        {
            // Acts only when the toggle turns on, so the pair of input toggles stores the scheme
            // that is now selected. Save writes PlayerPrefs out at once.
            if (isOn)
            {
                PlayerPrefs.SetInt(InputKey, 0);
                PlayerPrefs.Save();
            }
        }

        public void SetJoystick(bool isOn)
        {
            if (isOn)
            {
                PlayerPrefs.SetInt(InputKey, 1);
                PlayerPrefs.Save();
            }
        }
        public void ToUClick()
        {
            Application.OpenURL("http://studio.example/terms-of-use/");
        }
        public void PPClick()
        {
            Application.OpenURL("http://studio.example/privacy-policy/");
        }

        public void DeleteData()
        {
            var config = ContainerHolder.Container.Resolve<LordaraLib.ClientConfig.Config>();
            // Deletion is refused while the client config uses local state: a fixed-text notice is
            // shown and the method returns before any confirmation screen.
            if (config.UseLocalState)
            {
                var def = new MessageBoxDef();
                def.Caption = "Offline mode";
                def.Description = "Please disable offline mode in config";
                def.ButtonALabel = "OK";
                def.ButtonAAction = () => { };
                MessageBoxScreen.Show(def);
                return;
            }
            var screen = this._gui.Show<DeleteDataConfirmationScreen>(GuiScreenType.DeleteDataConfirmation, false);
            // Nothing is sent until the confirmation screen calls OnConfirm.
            screen.OnConfirm = () =>
            {
                this._requestQueue.SendRequest("DeleteUser",
                    new Request {DeleteUserRequest = new DeleteUserRequest()},
                    (r, d) =>
                    {
                        // Once the server responds, every PlayerPrefs key is wiped, volume and
                        // input settings included, and a restart prompt is shown.
                        PlayerPrefs.DeleteAll();
                        this.ShowRestartDialog();
                    });
            };
        }

        private void ShowRestartDialog()
        {
            var def = new GenericMessageBoxDef();
            def.Icon = "message_box_assert";
            def.Caption = _localization.Get("attention");
            def.Description = _localization.Get("please_restart");
            // Auto-hide is turned off, so the prompt stays on screen.
            GenericMessageBoxScreen.Show(def)
                .SetAutoHide(false);
        }

        public void Awake()
        {
            // Awake runs before Start, so dependencies are injected here for Start to use. The
            // dictionary maps tab keys to the methods that open tabs 0, 1 and 2. The settings tab
            // opens after the controls are built.
            ContainerHolder.Container.BuildUp(this);
            _actions = new Dictionary<string, UnityEngine.Events.UnityAction>
            {
                {"settings_caption", ShowSettingsScreen},
                {"settings_language", ShowLanguageScreen},
                {"settings_promocode", ShowPromoCodesScreen},
            };

            CreateControls();

            ShowSettingsScreen();
        }

        public void ShowSettingsScreen()
        {
            // Tabs are reached by position: 0 settings, 1 language, 2 promo codes, matching the
            // keys in Awake.
            ShowTab(tabs[0]);
        }

        public void ShowLanguageScreen()
        {
            ShowTab(tabs[1]);
        }

        public void ShowPromoCodesScreen()
        {
            ShowTab(tabs[2]);
        }

        public void Play()
        {
             _levelInitializer.LoadLevel();

        }

        public void JoinFacebook()
        {
            Application.OpenURL("https://www.facebook.com/ExampleStudioGames");
        }

        public void JoinVK()
        {
            Application.OpenURL("https://vk.com/examplestudiogames");
        }

        public void SendPromocode()
        {
            var code = _promoCode.text;
            // Null or empty input sends nothing.
            if (string.IsNullOrEmpty(code)) return;

            _requestQueue.SendRequest("Promo", new Request()
            {
                UsePromo = new UsePromo() {Promo = code},
                
            }, OnPromoCodeRequestComplete);
        }

        private void OnPromoCodeRequestComplete(Response response, DataCollection dataCollection)
        {
            // The response body is MessagePack data read as a UsePromoResponse, and each result
            // code maps to a localization key for the result box.
            var promoResponse = MessagePackSerializer.Deserialize<UsePromoResponse>(dataCollection.Data);
            switch (promoResponse.PromoResponseCode)
            {
                case PromoCodeResponseCode.PromocodeTypeLimitReached:
                    ShowPromoCodeResult("promocode_limit_reached");
                    break;
                case PromoCodeResponseCode.PromocodeAlreadyActivated:
                    ShowPromoCodeResult("promocode_already_activated");
                    break;
                case PromoCodeResponseCode.PromocodeAccepted:
                    // An accepted code is applied on the client through the promo module, using
                    // the function and parameter from the server, before the success message is
                    // shown.
                    LordaraLib.SharedLogicClient.SharedLogicCommand.PromoModule.UsePromo(promoResponse.PromoCode, promoResponse.Function,
                        promoResponse.Parameter);
                    ShowPromoCodeResult("promocode_activated");
                    break;
                case PromoCodeResponseCode.PromocodeNotFound:
                    ShowPromoCodeResult("promocode_bad_code");
                    break;
                default:
                    // Any result code not listed above throws.
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// result is a localization key. The box hides itself, and its OK button does nothing more.
        /// </summary>
        private void ShowPromoCodeResult(string result)
        {
            GenericMessageBoxDef msgDef = new GenericMessageBoxDef();
            msgDef.Caption = _localization.Get("attention");
            msgDef.Description = _localization.Get(result);
            msgDef.ButtonALabel = _localization.Get("SystemOk");
            msgDef.ButtonAAction = () => { };
            msgDef.AutoHide = true;
            GenericMessageBoxScreen.Show(msgDef);
        }
    }
}

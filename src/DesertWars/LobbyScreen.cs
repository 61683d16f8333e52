/*
 * Builds the lobby's server picker and game-mode buttons. Start clones the server button template
 * once per configured Photon server and labels each clone with its ping. It selects the first
 * server, waits each frame until ping results are ready, then switches to the fastest server.
 * Selecting a server writes the static PingServers.PhotonServerDescription and updates the
 * current-server label. Each mode method sets GameModePicker.GameMode, calls LoadLevel and closes
 * the screen through Gui. While the screen is enabled, the Grab Points button stays locked below
 * player level 3 and is re-checked on every experience change.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using LordaraLib.ClientConfig;
using LordaraLib.SharedLogic.Modules;
using LordaraLib.UI;
using TMPro;
using UnityDI;
using UnityEngine;
using UnityEngine.UI;

namespace DesertWars
{
    public partial class LobbyScreen : MonoBehaviour
    {
        [Inject] private Config _config;
        [Inject] private PingServers _pingServers;
        [Inject] private ExperienceModule _experienceModule;
        [Inject] private LocalizationData _localizationData;
        [Inject] private Gui _gui;
        // The LevelInitializer.
        [Inject(true)] private LocalE2CLevelController _levelInitializer;

        [SerializeField] private Button _serverButton;
        [SerializeField] private GameObject _serversContainer;
        [SerializeField] private TextMeshProUGUI _currentServer;
        [SerializeField] private Button _chooseServerButton;
        [SerializeField] private GameObject _highlight_Tdm;
        [SerializeField] private GameObject _highlight_Gp;
        [SerializeField] private GameObject _highlight_Surv;
        [SerializeField] private GameObject _locker;
        [SerializeField] private TextMeshProUGUI _lockerText;
        [SerializeField] private Button _grabPointsButton;

        /// <summary>
        /// Keyed by server name so the fastest server's button can be found again after pinging;
        /// Dictionary.Add throws if two configured servers share a name.
        /// </summary>
        private readonly Dictionary<string, Button> _serverButtons = new Dictionary<string, Button>();

        private void Awake()
        {
            // Injection runs in Awake, before OnEnable and Start, which both use the injected
            // fields.
            ContainerHolder.Container.BuildUp(this);
        }

        private IEnumerator Start()
        {
            for (var i = 0; i < _config.PhotonServers.Count; i++)
            {
                var button = Instantiate(_serverButton, _serversContainer.transform, false);
                button.name = _config.PhotonServers[i].Name;
                // A per-iteration copy of the index; capturing i itself would give every listener
                // the final loop value, which equals Count.
                var serverIndex = i;
                button.onClick.AddListener(() => {OnClickServer(_config.PhotonServers[serverIndex].Name);});
                _serverButtons.Add(_config.PhotonServers[i].Name, button);
                var textMeshProUGUI = button.GetComponentInChildren<TextMeshProUGUI>(true);
                var serverResponseTime = _pingServers.GetServerResponseTime(_config.PhotonServers[i]);
                // Below 100 picks pings_0, 100 to 199 picks pings_1, and 200 or more picks
                // pings_2; for example 150 gives pings_1.
                var sprite = serverResponseTime < 100 ? "pings_0" : (serverResponseTime < 200 ? "pings_1" : "pings_2");
                textMeshProUGUI.text = _config.PhotonServers[i].Name + " <sprite name=" + sprite + "> " + serverResponseTime;
            }

            // The template is hidden only after all clones have been made from it.
            _serverButton.gameObject.SetActive(false);
            // Picks a default so a server is selected while ping results are still pending.
            OnClickServer(_config.PhotonServers[0].Name);
            
            // Yields one frame per check, with no timeout.
            while (!_pingServers.IsResultsReady)
            {
                yield return null;
            }

            OnClickServer(_pingServers.GetFastestServer.Name);
            // Only the fastest server's button gets its label rewritten, always with the pings_0
            // sprite; other buttons keep the times read when they were built.
            _serverButtons[_pingServers.GetFastestServer.Name].GetComponentInChildren<TextMeshProUGUI>(true).text = _pingServers.GetFastestServer.Name + " <sprite name=pings_0> " + _pingServers.GetServerResponseTime(_pingServers.GetFastestServer);
        }

        public void HighLight(GameMode gamemode, bool show)
        {
            // TeamDeathmatch and GrabPoints each have their own highlight; any other mode toggles
            // the survival highlight.
            if (gamemode == GameMode.TeamDeathmatch)
                _highlight_Tdm.SetActiveFast(show);
            else if (gamemode == GameMode.GrabPoints)
                _highlight_Gp.SetActiveFast(show);
            else
                _highlight_Surv.SetActive(show);
        }

        private void ChooseServer()
        {
            _serversContainer.SetActive(!_serversContainer.activeSelf);
        }

        private void OnClickServer(string serverName)
        {
            // First throws if no configured server has this name; names passed here come from the
            // same config list.
            PingServers.PhotonServerDescription = _config.PhotonServers.First(x=>x.Name == serverName);
            var serverResponseTime = _pingServers.GetServerResponseTime(_config.PhotonServers.First(x=>x.Name == serverName));
            var sprite = serverResponseTime < 100 ? "pings_0" : (serverResponseTime < 200 ? "pings_1" : "pings_2");
            _currentServer.text = serverName + " <sprite name=" + sprite + "> " + serverResponseTime;
            // Closes the list after each pick, including the automatic picks made in Start.
            _serversContainer.SetActive(false);
        }

        private void OnEnable()
        {
            // Subscribed here and unsubscribed in OnDisable so the pair stays balanced; the direct
            // call shows the current level at once.
            _experienceModule.OnExperienceChanged.Subscribe(UpdateLocker);
            UpdateLocker();
            _serversContainer.SetActive(false);
            // Added on each enable and cleared in OnDisable, so listeners do not pile up across
            // enable cycles.
            _chooseServerButton.onClick.AddListener(ChooseServer);
        }

        private void OnDisable()
        {
            _experienceModule.OnExperienceChanged.Unsubscribe(UpdateLocker);
            _chooseServerButton.onClick.RemoveAllListeners();
        }
        
        private void UpdateLocker()
        {
            // The threshold is level 3: at level 2 the locker shows and the button is disabled, at
            // level 3 the locker hides and the button is enabled.
            _locker.SetActiveFast(_experienceModule.Level < 3);
            _grabPointsButton.interactable = _experienceModule.Level >= 3;
            _lockerText.text = _localizationData.Format("QuestLevelLock", 3);
        }

        public void GrabPoints()
        {
            // The mode is stored in the static picker before LoadLevel is called, then the lobby
            // is closed.
            GameModePicker.GameMode = GameMode.GrabPoints;
            _levelInitializer.LoadLevel();
            Close();
        }

        public void TDM()
        {
            GameModePicker.GameMode = GameMode.TeamDeathmatch;
            _levelInitializer.LoadLevel();
            Close();
        }

        public void Survival()
        {
            GameModePicker.GameMode = GameMode.Survival;
            _levelInitializer.LoadLevel();
            Close();
        }

        public void Close()
        {
            _gui.Close(gameObject);
        }
    }
}

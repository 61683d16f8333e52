/*
 * Runs an in-game chat panel that slides in from the left, connects to one chat channel per system
 * language, and shows incoming messages in a fixed pool of text rows. Start sets up the client and
 * subscribes to its events, and OnEnable reconnects and renames the player each time the panel is
 * shown. Outgoing text has its tags stripped and may be swapped for a substitute line before
 * sending. Connection events recolour the status image, toggle the send button and retry the
 * connection while the panel is active. OnDestroy removes the named handlers and disconnects.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using DG.Tweening;
using log4net;
using LordaraLib.ChatClient;
using LordaraLib.UI;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;
using UnityDI;
using LordaraLib.ClientConfig;
using LordaraLib.ServerClientUtils;
using LordaraLib.SharedLogic.Modules;

namespace DesertWars
{
    public partial class ChatScreen : MonoBehaviour
    {
        [SerializeField] private Button _closeBtn;
        [SerializeField] private Button _tapAnywhereBtn;
        [SerializeField] private Button _sendMessageButton;
        [SerializeField] private RectTransform _container;
        /// <summary>
        /// Fixed pool of message rows used as a rotating buffer: index 0 always holds the oldest
        /// row, which is overwritten by the next incoming message.
        /// </summary>
        [SerializeField] private Text[] _messages;
        [SerializeField] private Image _connectionStatusImage;
        [SerializeField] private RectTransform _messageLayout;
        [SerializeField] private ScrollRect _scroll;
        /// <summary>
        /// Hex colour strings placed right after "#" in a rich-text color tag, so they must not
        /// contain the "#" themselves.
        /// </summary>
        [SerializeField] private string _premiumColor;
        [SerializeField] private string _defaultColor;
        [SerializeField] private ChatInputField _inputField;

        [Inject] private ChatClientLidgren _chat;
        [Inject] private LocalizationData _localizationData;
        [Inject] private Purchaser _desertWarsPurchaser;
        [Inject] private PlayerIdentity _playerIdentity;
        [Inject] private Gui _gui;
        [Inject] private Config _config;
        [Inject] private RequestQueue _requestQueue;

        private string _chatChannelName;
        private System.Collections.Generic.List<string> _subs;
        /// <summary>
        /// Unity runs OnEnable before Start on first activation, so this stays false until
        /// InitChatClient has run and keeps OnEnable from connecting before Init.
        /// </summary>
        private bool _firstTimeInited;

        private static readonly ILog Log = LogManager.GetLogger(typeof (ChatScreen));

        private void Awake()
        {
            ContainerHolder.Container.BuildUp(this);
            _closeBtn.onClick.AddListener(Close);
            _tapAnywhereBtn.onClick.AddListener(Close);
            // Players whose system languages differ land in different channels, e.g. an English
            // device joins the channel ending in "English".
            _chatChannelName = "MetalMadness_Main_" + Application.systemLanguage;
            // Parks the panel one full width to the left, off screen, which is also where Close
            // slides it back to before hiding.
            _container.anchoredPosition = new Vector3(-_container.rect.width, _container.rect.y);
            // Collects every localization key containing "chat_substitute_"; SendMessage picks one
            // at random to replace a message the filter rejects.
            _subs = _localizationData.Keys.Where(k => k.Contains("chat_substitute_")).ToList();

            foreach (var m in _messages)
            {
                m.text = string.Empty;
                m.transform.parent.gameObject.SetActive(false);
            }
        }

        private void Start()
        {
            InitChatClient();

            _sendMessageButton.onClick.AddListener(SendMessage);
        }

        private void Close()
        {
            _container.DOAnchorPosX(-_container.rect.width, 0.1f).OnComplete((() =>
            {
                _gui.Hide(gameObject);
            }));
        }

        private void OnEnable()
        {
            // Reconnects only after initial setup and only when the client is not already
            // connected.
            if (_firstTimeInited && _chat.State != ChatClientLidgren.STATE.STATE_CONNECTED)
            {
                Connect();
            }

            // The name is rebuilt on every show because the subscription may have started or ended
            // since. The "<premium>" prefix is what OnReceiveMessage looks for to colour the
            // sender.
            var name = string.Format("{0}{1}", _desertWarsPurchaser.IsAnySubscriptionActive() ? "<premium>" : string.Empty, _playerIdentity.PlayerName);
            _chat.RenamePlayer(name);

            // Slides the panel back in; -4 is the resting x position, slightly past the left edge.
            _container.DOAnchorPosX(-4, 0.2f);
            Invoke("MoveScrollDown", 0.1f);
        }

        private void SendMessage()
        {
            var msg = _inputField.text.Trim();
            // Whitespace-only input ends up empty after Trim and is dropped without sending.
            if (string.IsNullOrEmpty(msg)) return;

            // Tags are removed before the filter check so markup cannot split words and cannot
            // inject colour or the premium marker.
            msg = StripHTML(msg);

            // A matching message is not blocked; it is replaced by a randomly chosen localized
            // substitute line and still sent.
            if (Censure.IsMatches(msg))
            {
                msg = _localizationData.Get(_subs[Random.Range(0, _subs.Count)]);
            }

            _chat.SendChatMessage(msg, s =>
            {
                Debug.Log("Res for send is " + s);
            });
            _inputField.text = string.Empty;

            Invoke("MoveScrollDown", 0.1f);
        }

        public static string StripHTML(string input)
        {
            // Non-greedy match removes each tag separately, so "<b>hi</b> there" becomes "hi
            // there" rather than losing everything from the first "<" to the last ">".
            return Regex.Replace(input, "<.*?>", String.Empty);
        }

        private void InitChatClient()
        {
            var name = string.Format("{0}{1}", _desertWarsPurchaser.IsAnySubscriptionActive() ? "<premium>" : string.Empty, _playerIdentity.PlayerName);

            // Any existing session is dropped first so Init starts from the offline state.
            if (_chat.State != ChatClientLidgren.STATE.STATE_OFFLINE)
            {
                _chat.Disconnect();
            }
            _chat.Init(name, _config.ChatIp, _config.ChatPort);

            _chat.OnConnected += OnChangeConnection;
            _chat.OnDisconnected += OnChangeConnection;
            _chat.OnReceiveMessage += OnReceiveMessage;

            _chat.OnConnected += () => Log.Debug("ChatClient: Connected");
            _chat.OnDisconnected += () => Log.Debug("ChatClient: Disconnected");
            _chat.OnJoinChannel += s => Log.DebugFormat("ChatClient: Joined channel {0}", s);
            _chat.OnLeaveChannel += s => Log.DebugFormat("ChatClient: Left channel {0}", s);
            _chat.OnReceiveMessage += (fromUser, message) => Log.DebugFormat("ChatClient: New message from {0}: {1}", fromUser, message);

            // The flag is set only after the handlers are attached and the first Connect is
            // issued.
            Connect();
            _firstTimeInited = true;
        }

        private void OnChangeConnection()
        {
            if (_chat.State == ChatClientLidgren.STATE.STATE_CONNECTED)
            {
                _sendMessageButton.enabled = true;
                _connectionStatusImage.color = Color.green;
            }
            else
            {
                // Reconnects on every disconnect while the panel is active, so a failed attempt
                // that raises OnDisconnected retries again.
                if (gameObject.activeSelf)
                {
                    Connect();
                }
                _sendMessageButton.enabled = false;
                _connectionStatusImage.color = Color.red;
            }
        }

        private void Connect()
        {
            _chat.Connect(_chatChannelName, _requestQueue.PlayerId);
        }

        private void OnReceiveMessage(string from, string msg)
        {
            // Checked before StripHTML because stripping removes the "<premium>" marker.
            var premium = from.Contains("<premium>");
            from = StripHTML(from);
            msg = StripHTML(msg);

            string text = string.Format("<color=#{0}><b>{1}</b>:</color> {2}", premium ? _premiumColor : _defaultColor, from, msg);
            // For a pool [A, B, C], A gets the new text and is moved to the bottom of the layout,
            // then the array is rotated to [B, C, A] so B is the next row to reuse.
            _messages[0].text = text;

            _messages[0].transform.parent.SetAsLastSibling();
            _messages[0].transform.parent.gameObject.SetActive(true);

            Text buf = _messages[0];
            for (int i = 1; i < _messages.Length; i++)
            {
                _messages[i - 1] = _messages[i];
            }
            _messages[_messages.Length - 1] = buf;

            // Skips auto-scrolling while the player is touching the screen, so reading older
            // messages is not interrupted.
            if (Input.touchCount == 0)
                Invoke("MoveScrollDown", 0.1f);
        }

        private void MoveScrollDown()
        {
            // The layout is rebuilt first so the content size includes the new row; otherwise the
            // scroll would stop above it. Position 0 is the bottom.
            LayoutRebuilder.ForceRebuildLayoutImmediate(_messageLayout);
            _scroll.verticalNormalizedPosition = 0;
        }

        private void OnDestroy()
        {
            // Only the named handlers can be removed here; the logging lambdas added in
            // InitChatClient stay attached to the client.
            _chat.OnConnected -= OnChangeConnection;
            _chat.OnDisconnected -= OnChangeConnection;
            _chat.OnReceiveMessage -= OnReceiveMessage;
            _chat.Disconnect();

            _sendMessageButton.onClick.RemoveAllListeners();
            _closeBtn.onClick.RemoveAllListeners();
            _tapAnywhereBtn.onClick.RemoveAllListeners();
        }

        private void Update()
        {
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                Close();
                return;
            }

            // Sends on the Return key or when the input field's on-screen keyboard reports done.
            if (Input.GetKeyDown(KeyCode.Return) || (_inputField.Keyboard != null && _inputField.Keyboard.done))
            {
                SendMessage();
            }
        }
    }
}

/*
 * Runs a timed overlay shown while the player waits to respawn or for a match to begin. Setup
 * starts a Countdown coroutine on the injected update provider. It fills a progress bar over the
 * given duration in unscaled time, shows the last-second message, waits one real second, then
 * invokes the completion callback and shows the HUD. RespawnNow, reached through the paid button
 * or the skirmish button, runs the same finishing steps at once and also stops this component's
 * own coroutines. Those coroutines count down seconds in the big text label, both while waiting
 * for opponents and before the match starts.
 */
using System;
using System.Collections;
using System.Text;
using DG.Tweening;
using LordaraLib.SharedLogicClient;
using LordaraLib.SharedLogic.Modules;
using LordaraLib.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityDI;

namespace DesertWars
{
    /// <summary>
    /// Displays progress screen when the player respawns or when the match starts
    /// </summary>
    public partial class RespawnScreen : MonoBehaviour
    {
        private static CarScript Player => CarScript.Player;

        /// <summary>
        /// Injected fields are empty until BuildUp runs in Awake, so nothing may use them before
        /// then.
        /// </summary>
        [Inject] private Gui _gui;
        [Inject] private LocalizationData _loc;
        [Inject] private MoneyModule _moneyModule;
        [Inject] private UpdateProvider _updateProvider;

        [SerializeField] private RectTransform _respawnStatusContainer;
        [SerializeField] private Vector3 _respPos;
        [SerializeField] private TextMeshProUGUI _text, _bigText;
        [SerializeField] private Image _progressbar;
        [SerializeField] private GameObject _progressBar;
        [SerializeField] private GameObject _statistics;
        [SerializeField] private GameObject _paidRespawnButton;
        [SerializeField] private TextMeshProUGUI _respawnButtonText;
        [SerializeField] private Button _skirmishButton;

        private readonly StringBuilder _stringBuilder = new StringBuilder();
        private Sequence _bigTextTween;
        private HUD _hud;
        /// <summary>
        /// Kept so the countdown can be stopped on the update provider that runs it.
        /// </summary>
        private IEnumerator _countdownCoroutine;
        private Coroutine _waitForOpponents;
        /// <summary>
        /// Taken from unscaled time, so the bar keeps filling while Time.timeScale is zero.
        /// </summary>
        private float _startTimestamp;
        private float _duration;
        private string _lastSecondMessage;
        private Action _onComplete;
        private bool _showStatisticsScreen;
        /// <summary>
        /// Seconds left before the match. WaitForOpponents lowers it once per second and
        /// DecreaseWaitingTimer lowers it by larger steps; the skirmish button passes what remains
        /// to the HUD.
        /// </summary>
        private int waitingForOpponentsTimer;

        public void DecreaseWaitingTimer(int decreaseSeconds)
        {
            // A value pushed below zero ends the WaitForOpponents loop at its next check.
            waitingForOpponentsTimer -= decreaseSeconds;
        }
        
        private void Awake()
        {
            // Must run first, because the rest of Awake already reads _loc.
            ContainerHolder.Container.BuildUp(this);
            
            if (GameModePicker.instance != null)
            {
                GameModePicker.instance.GameModeObject.GameEnded += OnGameEnded;
            }
            
            _paidRespawnButton.SetActive(false);
            _respawnButtonText.text = _loc.Get("RespawnNow") + "  1 <sprite name=money_hard>";
            _bigTextTween = DOTween.Sequence();
            // RespawnNow calls StopAllCoroutines, which stops WaitForOpponents, so the timer value
            // handed to StartWarmingTimer is the frozen remainder.
            _skirmishButton.onClick.AddListener(
                () =>
                {
                    RespawnNow();
                    _gui.Hide(gameObject);
                    HUD hud = _gui.Show<HUD>();
                    hud.StartWarmingTimer(waitingForOpponentsTimer);
                    GameModePicker.instance.GameModeObject.OnPlayerRespawn();
                });

            // Starts at zero; OnEnable then moves the bar to _respPos.
            _respawnStatusContainer.transform.localPosition = Vector3.zero;
        }

        private void OnEnable()
        {
            MoveRespawnStatusBar(true);
        }

        private void OnDisable()
        {
            // Clearing the statistics flag means the next Setup decides it afresh.
            KillCountdown();
            _showStatisticsScreen = false;
            MoveRespawnStatusBar(false);
        }
        
        private void OnDestroy()
        {
            if (_countdownCoroutine != null)
            {
                StopCoroutine(_countdownCoroutine);
            }
            
            // Unsubscribing keeps GameEnded from calling into a destroyed screen.
            if (GameModePicker.instance != null)
            {
                GameModePicker.instance.GameModeObject.GameEnded -= OnGameEnded;
            }
        }

        private void OnGameEnded()
        {
            ActivatePaidButton(false);
        }

        public void Setup(string processMessage, string lastSecondMessage, float duration, Action onComplete)
        {
            // Stopping any earlier countdown first ensures only one countdown drives the bar and
            // _onComplete.
            KillCountdown();
            _startTimestamp = Time.unscaledTime;
            _text.text = processMessage;
            _duration = duration;
            _lastSecondMessage = lastSecondMessage;
            _onComplete = onComplete;
            _progressbar.fillAmount = 0;
            // The countdown runs on _updateProvider rather than this component, so it is stopped
            // there too.
            _countdownCoroutine = Countdown();
            _updateProvider.StartCoroutine(_countdownCoroutine);
            _onComplete = onComplete;
        }

        public void MoveRespawnStatusBar(bool onRespawn = false)
        {
            // When onRespawn is true the bar goes to _respPos, otherwise to the origin;
            // StartingMatchCountdown uses the default and so centres it.
            _respawnStatusContainer.anchoredPosition = onRespawn ? _respPos : Vector3.zero;
        }

        public void Setup(string processMessage, string lastSecondMessage, float duration, Action onComplete, bool showStatisticsScreen = false, bool showProgressBar = true, bool preJoin = false)
        {
            // Countdown reads this flag when it starts, so it is assigned before the inner Setup
            // call.
            _showStatisticsScreen = showStatisticsScreen;
            Setup(processMessage, lastSecondMessage, duration, onComplete);
            ActivatePaidButton(!_showStatisticsScreen);
            _progressBar.SetActive(showProgressBar);
            // At least one unit of Real money is needed to press the paid button.
            _paidRespawnButton.GetComponent<Button>().interactable = _moneyModule.Real >= 1;
            _hud = _gui.Get<HUD>();
            if (!_showStatisticsScreen)
            {
                _hud.Respawning = true;
            }
            else
            {
                // In statistics mode the skirmish button appears only for long waits: a duration
                // of 10 shows it, while 8 hides it.
                _skirmishButton.gameObject.SetActive(duration >= 10);
            }
        }

        public void BeginStartingMatchCountdown(int amount)
        {
            _skirmishButton.gameObject.SetActive(false);
            if (_waitForOpponents != null)
            {
                StopCoroutine(_waitForOpponents);
            }
            
            // Runs on this component, so RespawnNow's StopAllCoroutines also stops it.
            StartCoroutine(StartingMatchCountdown(amount));
        }
        
        /// <summary>
        /// Each loop ticks once per scaled second. With amount 3 the label shows 3, 2, 1 and then
        /// "Go!", four ticks in all.
        /// </summary>
        public IEnumerator StartingMatchCountdown(int amount, bool isBigText = false)
        {
            int timeLeft = amount;
            MoveRespawnStatusBar();
            _text.SetText(_loc.Get("Getready"));
            while (timeLeft >= 0)
            {
                if (timeLeft > 0)
                {
                    ChangeWithTween(_bigTextTween, _bigText, timeLeft.ToStringFast());
                }
                else
                {
                    ChangeWithTween(_bigTextTween, _bigText, "Go!");
                }

                timeLeft--;
                yield return new WaitForSeconds(1f);
            }
        }
        
        public void StartWaitingForOpponents(int amount)
        {
            _waitForOpponents = StartCoroutine(WaitForOpponents(amount));
        }
        
        public IEnumerator WaitForOpponents(int amount, bool isBigText = false)
        {
            waitingForOpponentsTimer = amount;
            while (waitingForOpponentsTimer >= 0)
            {
                // Resetting Length reuses the same builder on every tick.
                _stringBuilder.Length = 0;
                _stringBuilder.Append(_loc.Get("TimeUntilMatch"));
                _stringBuilder.Append(_loc.Get(": "));
                _stringBuilder.Append(TimeSpan.FromSeconds(waitingForOpponentsTimer).FormatTime(_loc));
                _bigText.SetText(_stringBuilder);
                waitingForOpponentsTimer--;
                // The test runs after the decrement, so with amount 5 the button hides right after
                // "2" is shown.
                if (waitingForOpponentsTimer < 2)
                {
                    _skirmishButton.gameObject.SetActive(false);
                }
                yield return new WaitForSeconds(1f);
            }
        }

        private void ChangeWithTween(Sequence sequence, TextMeshProUGUI label, string text, float delay = 0)
        {
            // Returning early on equal text keeps an unchanged value from getting another scale
            // pop.
            if (label.text == text)
            {
                return;
            }
            
            label.text = text;
            sequence?.Kill();
            sequence = DOTween.Sequence();
            sequence.SetDelay(delay);
            // The pop scales the label to 1.5 in 0.05 s, then back to 1 over 0.2 s, after the
            // optional delay.
            sequence.Append(label.transform.DOScale(1.5f, 0.05f));
            sequence.Append(label.transform.DOScale(1f, 0.2f));
            sequence.Play();
        }

        public void OnPaidRespawnClick()
        {
            // The respawn only happens when the shared-logic spend succeeds; otherwise nothing
            // changes.
            if (SharedLogicCommand.MoneyModule.TryToSpend(0, 1))
            {
                RespawnNow();
            }
        }

        private void ActivatePaidButton(bool isActive)
        {
            if (GameModePicker.instance == null)
            {
                return;
            }
            
            // The button can only appear once the match has started, whatever isActive says.
            _paidRespawnButton.SetActive(GameModePicker.instance.GameModeObject.MatchStarted ? isActive : false);
            if (isActive)
            {
                bool canBuy = _moneyModule.Real >= 1;
                _paidRespawnButton.GetComponent<Button>().interactable = canBuy;
                // When the player lacks funds, the label switches to the "NotEnough" text,
                // matching the disabled button.
                _respawnButtonText.text = canBuy ? _loc.Get("RespawnNow") + "  1 <sprite name=money_hard>" : _loc.Get("NotEnough") + " <sprite name=money_hard>";
            }
        }

        /// <summary>
        /// Applies Countdown's finishing steps immediately. _onComplete must already have been set
        /// by Setup, because it is invoked without a null check.
        /// </summary>
        private void RespawnNow()
        {
            KillCountdown();
            _text.text = _lastSecondMessage;
            ActivatePaidButton(false);
            _onComplete();
            _showStatisticsScreen = false;
            _gui.Show<HUD>();
            
            if (_hud != null)
            {
                _hud.Respawning = false;
            }
            
            Player.ResetRespawnTimer();
            // Ends this component's coroutines, such as the waiting and starting counters; the
            // provider-run Countdown was stopped earlier by KillCountdown.
            StopAllCoroutines();
        }

        private IEnumerator Countdown()
        {
            _statistics.SetActiveFast(_showStatisticsScreen);
            // For example, with a duration of 4 and 1 second elapsed, the fill is 0.25; the loop
            // ends once the clamped fill reaches about 1.
            while (!Mathf.Approximately(_progressbar.fillAmount, 1))
            {
                float elapsed = Time.unscaledTime - _startTimestamp;
                // A destroyed Image compares equal to null in Unity, so the coroutine exits
                // instead of touching it.
                if (_progressbar == null)
                {
                    yield break;
                }

                _progressbar.fillAmount = Mathf.Clamp01(elapsed / _duration);
                yield return null;
            }
            _text.text = _lastSecondMessage;
            ActivatePaidButton(false);

            // Holds the last-second message on screen for one real second before completing.
            yield return new WaitForSecondsRealtime(1);
            KillCountdown();

            _onComplete();
            _gui.Show<HUD>();
            _showStatisticsScreen = false;
            
            if (_hud != null)
            {
                _hud.Respawning = false;
            }
        }

        public void Close()
        {
            // Hides the screen without invoking _onComplete, unlike the Countdown and RespawnNow
            // paths.
            _updateProvider.StopCoroutine(_countdownCoroutine);
            _gui.Hide(gameObject);
        }

        private void KillCountdown()
        {
            // Also clears the big countdown text; the provider is only called when a countdown has
            // been started.
            _bigText.text = string.Empty;
            if (_countdownCoroutine != null)
            {
                _updateProvider.StopCoroutine(_countdownCoroutine);
            }
        }
    }
}

/*
 * Shows one on-screen event banner. SetEvent picks a localized message and a text color for each
 * event type. It also sets a background sprite chosen by a counter and an icon sprite named after
 * the type, then pulses the object's scale and schedules a fade-out. The text, the scale pulse and
 * the fade coroutine all work through one CanvasGroup, so each accepted event restores full
 * opacity and restarts the two-second fade timer, while NONE hides the banner at once. Awake
 * injects the dependencies that every later SetEvent call needs, including the call made from
 * OnEnable.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using LordaraLib.SharedLogic.Modules;
using TMPro;
using UnityDI;
using UnityEngine;
using UnityEngine.UI;

namespace DesertWars
{
    public partial class EventsFeed : MonoBehaviour
    {
        /// <summary>
        /// Filled in the static constructor with exactly two effect types, RailGun and Sniper.
        /// </summary>
        public static readonly List<F3DFXType> RANGEKILL_WEAPONS;
        /// <summary>
        /// Joined with the clamped counter to form a sprite key, so a counter of 3 gives
        /// "event_bg_3".
        /// </summary>
        private const string EVENT_BG_PREFIX = "event_bg_";
        /// <summary>
        /// Joined with the enum name to form a sprite key, so KILL gives "event_icon_KILL".
        /// </summary>
        private const string EVENT_ICON_PREFIX = "event_icon_";

        [SerializeField] private TextMeshProUGUI _eventText;
        [SerializeField] private Color _red, _orange, _blue;
        [SerializeField] private Image _eventBg, _eventIcon;
        [Inject] private LocalizationData _localizationData;
        [Inject] private SpritesDatabase _spritesDatabase;
        /// <summary>
        /// The scale pulse that is currently running; ChangeWithTween kills it and replaces it on
        /// each accepted change.
        /// </summary>
        private Sequence _bigTextTween;
        private CanvasGroup canvasGroup;
        /// <summary>
        /// Level-relative time of the last accepted text change, used to throttle repeats of the
        /// same message.
        /// </summary>
        private float lastChangeTime;
        /// <summary>
        /// Handle to the running fade, kept so that a new event can stop it before starting
        /// another.
        /// </summary>
        private Coroutine _clearBigTextRoutine;

        private void Awake()
        {
            // Fills the [Inject] fields from the shared container; until this runs,
            // _localizationData and _spritesDatabase are null.
            ContainerHolder.Container.BuildUp(this);

            // Starts with an empty sequence so the first ChangeWithTween always has something to
            // kill.
            _bigTextTween = DOTween.Sequence();
            canvasGroup = GetComponent<CanvasGroup>();
        }


        private void OnEnable()
        {
            // Each enable starts hidden, whatever was showing when the object was last disabled.
            SetEvent(EventType.NONE);
        }


        /// <summary>
        /// The counter only chooses the background sprite; the message and its color depend on the
        /// type alone.
        /// </summary>
        public void SetEvent(EventType eventType, int counter = 1)
        {
            // The icon is set first so that NONE hides both images before the early return below.
            SetEventIcon(eventType, counter);

            //бегущая строка
            string text = string.Empty;
            _eventText.color = Color.white;
            switch (eventType)
            {
                case EventType.NONE:
                    // Hides the banner at once; a fade coroutine that is still running sees alpha
                    // 0 and ends on its next check.
                    canvasGroup.alpha = 0;
                    return;
                case EventType.KILL:
                    text = _localizationData.Get("KILL");
                    _eventText.color = _red;
                    break;
                case EventType.MULTIKILL:
                    text = _localizationData.Get("MULTIKILL");
                    _eventText.color = _red;
                    break;
                case EventType.SPLASHKILL:
                    text = _localizationData.Get("SPLASHKILL");
                    _eventText.color = _red;
                    break;
                case EventType.LONGRANGEKILL:
                    text = _localizationData.Get("LONGRANGEKILL");
                    _eventText.color = _red;
                    break;
                case EventType.ASSIST:
                    text = _localizationData.Get("ASSIST");
                    _eventText.color = _orange;
                    break;
                case EventType.RAM:
                    text = _localizationData.Get("RAM");
                    _eventText.color = _orange;
                    break;
                case EventType.RAMKILL:
                    text = _localizationData.Get("RAMKILL");
                    _eventText.color = _red;
                    break;
                case EventType.CUBEKILL:
                    text = _localizationData.Get("CUBEKILL");
                    _eventText.color = _red;
                    break;
                case EventType.PICKUP_DAMAGE:
                    text = _localizationData.Get("PICKUP_DAMAGE");
                    _eventText.color = _red;
                    break;
                case EventType.PICKUP_HEAL:
                    // The localization keys for the heal and barrier pickups are not the enum
                    // names, so they are spelled out here.
                    text = _localizationData.Get("HEAL_PICKUP");
                    _eventText.color = _blue;
                    break;
                case EventType.PICKUP_BARRIER:
                    text = _localizationData.Get("BARRIER_PICKUP");
                    _eventText.color = _blue;
                    break;
                case EventType.FLIGHT_DAMAGE:
                    text = _localizationData.Get("FLIGHT_DAMAGE");
                    _eventText.color = _orange;
                    break;
                case EventType.FLIGHT_LONG:
                    text = _localizationData.Get("FLIGHT_LONG");
                    _eventText.color = _blue;
                    break;
                case EventType.CARRYING_CUBES:
                    text = _localizationData.Get("CARRYING_CUBES");
                    _eventText.color = _orange;
                    break;
                default:
                    // Unknown values throw only after SetEventIcon has already changed the images.
                    throw new ArgumentOutOfRangeException("eventType", eventType, null);
            }

            ChangeWithTween(ref _bigTextTween, _eventText, text, 0);
        }


        private void SetEventIcon(EventType type, int count)
        {
            if (type == EventType.NONE)
            {
                _eventBg.enabled = false;
                _eventIcon.enabled = false;
                return;
            }

            count = Mathf.Clamp(count, 1, 5);
            _eventBg.enabled = true;
            _eventIcon.enabled = true;

            _eventBg.sprite = _spritesDatabase.GetSprite(EVENT_BG_PREFIX + count);
            _eventIcon.sprite = _spritesDatabase.GetSprite(EVENT_ICON_PREFIX + type);
        }


        private void ChangeWithTween(ref Sequence sequence, TextMeshProUGUI label, string text, float delay = 0)
        {
            // The same text within one second is not re-animated; for example, two KILL events 0.4
            // s apart recolor the text but neither pulse again nor extend the fade.
            if (label.text != text || Time.timeSinceLevelLoad - lastChangeTime > 1f)
            {
                lastChangeTime = Time.timeSinceLevelLoad;
                canvasGroup.alpha = 1;
                label.text = text;

                if (sequence != null)
                {
                    // Killing the old pulse leaves the scale wherever it stopped, and the new
                    // DOScale tweens start from that value.
                    sequence.Kill();
                }

                sequence = DOTween.Sequence();
                sequence.SetDelay(delay);
                // Overshoots to 1.5 in 0.075 s, then settles back to 1 over 0.35 s.
                sequence.Append(transform.DOScale(1.5f, 0.075f));
                sequence.Append(transform.DOScale(1, 0.35f));
                sequence.Play();
                // Restarts the default two-second countdown to the fade on every accepted change.
                ClearEventText();
            }
        }


        private void ClearEventText(int delay = 2)
        {
            // Stopping the previous fade ensures that only one coroutine lowers the alpha at a
            // time.
            if (_clearBigTextRoutine != null)
            {
                StopCoroutine(_clearBigTextRoutine);
            }

            _clearBigTextRoutine = StartCoroutine(WaitAndRemoveEventText(delay));
        }


        /// <summary>
        /// The wait runs on scaled time, but the fade runs on unscaled time at 3 alpha per second,
        /// so fading from 1 to 0 takes about a third of a second.
        /// </summary>
        private IEnumerator WaitAndRemoveEventText(int delay = 2)
        {
            yield return new WaitForSeconds(delay);
            while (canvasGroup.alpha > 0)
            {
                canvasGroup.alpha -= Time.unscaledDeltaTime * 3;
                yield return null;
            }
        }

        private void Update() { }


        static EventsFeed()
        {
            RANGEKILL_WEAPONS = new List<F3DFXType> { F3DFXType.RailGun, F3DFXType.Sniper };
        }
    }
}

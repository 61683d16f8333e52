/*
 * Drives the floating bar above a car. It shows health and barrier fills, an ally or enemy tint,
 * segmented max-health bars and a cube score. A distance label is refreshed once a second, and the
 * owner's name appears only while the player is targeting that car. Damage numbers come from a
 * static pool of labels shared by every bar and parented under the HUD's damage-number container.
 * A disabled label counts as free: ShowHit takes one, and DropNumber animates it and then disables
 * it again. The owner must be set before ShowHit, which reads the owner's maximum hitpoints.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text;
using LordaraLib.SharedLogic.Modules;
using TMPro;
using UnityDI;
using UnityEngine;
using UnityEngine.UI;

namespace DesertWars
{
    public partial class HealthBar : MonoBehaviour
    {
        public CanvasGroup ContentCanvasGroup;
        public CanvasGroup DisconnectCanvasGroup;

        [SerializeField] private TextMeshProUGUI _distanceLabel, _targetName, _scores;
        /// <summary>
        /// Initial text of the distance label, shown until the first distance update.
        /// </summary>
        [SerializeField] private string ownerName;
        [SerializeField] private Image _health, _barrier;
        [SerializeField] private Color _allyColor, _enemyColor;
        /// <summary>
        /// Hitpoints drawn by one bar segment; SetMaxHealth divides by this value, so it must not
        /// be zero.
        /// </summary>
        [SerializeField] private int healthPerBar;
        [SerializeField] private HorizontalLayoutGroup _barsLayout;
        [SerializeField] private GameObject[] _bars;
        [SerializeField] private TextMeshProUGUI _floatingCombatTextPrefab;
        [SerializeField] private AnimationCurve _highDamageCurve;
        [SerializeField] private float _tweenSpeed;

        /// <summary>
        /// Static, so every bar draws from and adds to the same labels until CleanUpPool clears the
        /// list.
        /// </summary>
        private static List<TextMeshProUGUI> numbersPool;
        /// <summary>
        /// Labels currently flying from this bar, tracked so that OnDisable can release them.
        /// </summary>
        private readonly List<TextMeshProUGUI> activeNumbers = new List<TextMeshProUGUI>();
        /// <summary>
        /// A single cached wait, reused on every loop of the distance update.
        /// </summary>
        private readonly WaitForSeconds waitForSecond = new WaitForSeconds(1f);
        private readonly StringBuilder _stringBuilder = new StringBuilder();
        private NamesHolderRegistry _namesHolderRegistry;
        private AlignToWorldObject _align;
        private Transform storage;
        private CarScript _owner;
        private int _scoresAmount;

        private void Awake()
        {
            _namesHolderRegistry = ContainerHolder.Container.Resolve<NamesHolderRegistry>();
            _align = GetComponent<AlignToWorldObject>();
            _distanceLabel.SetText(ownerName);
            _targetName.SetText(string.Empty);
            _scores.SetText(string.Empty);
            storage = ContainerHolder.Container.Resolve<HUD>().damageNumbers;
            _floatingCombatTextPrefab.enabled = false;
            // The first bar to wake adds four copies to the pool and then its own prefab, bringing
            // the count to 5. The next three bars each add their own prefab until the count
            // reaches 8, and bars after that keep their prefab out of the pool.
            if (numbersPool.Count < 4)
            {
                for (int i = 0; i < 4; i++)
                {
                    TextMeshProUGUI item = Instantiate(_floatingCombatTextPrefab, storage);
                    numbersPool.Add(item);
                    item.enabled = false;
                }
            }
            if (numbersPool.Count < 8)
            {
                // The prefab was disabled above, so it joins the pool as a free label.
                numbersPool.Add(_floatingCombatTextPrefab);
                _floatingCombatTextPrefab.transform.SetParent(storage);
            }
        }


        private void OnEnable()
        {
            // The coroutine stops when the object is disabled, so it is restarted on each enable.
            StartCoroutine(EverySecondUpdate());
        }


        private IEnumerator EverySecondUpdate()
        {
            while (true)
            {
                // When there is no target or no player, the label keeps its last text.
                if (_align != null && _align.Target && CarScript.Player)
                {
                    _stringBuilder.Length = 0;
                    int distance = (int)(_align.Target.position - CarScript.Player.transform.position).magnitude;
                    // Integer division rounds down to tens; for example, 137.8 truncates to 137,
                    // which becomes 130 and is shown as "130m".
                    distance = distance / 10 * 10;
                    _stringBuilder.ConcatFormat("{0}m", distance);
                    _distanceLabel.SetText(_stringBuilder);
                }

                yield return waitForSecond;
            }
        }


        public CarScript owner
        {
            set
            {
                _owner = value;
                // In Survival the name label stays empty, as Awake left it.
                if (GameModePicker.GameMode == GameMode.Survival)
                {
                    return;
                }

                // Resolved here as well, in case the owner is assigned before Awake has run.
                if (_namesHolderRegistry == null)
                {
                    _namesHolderRegistry = ContainerHolder.Container.Resolve<NamesHolderRegistry>();
                }
                _targetName.SetText(_namesHolderRegistry.GetUnitName(_owner.UnitId));
            }
        }


        public int Score
        {
            set
            {
                // _scoresAmount starts at 0, so setting 0 first leaves the label empty, as Awake
                // left it.
                if (value == _scoresAmount)
                {
                    return;
                }

                // Zero and negative scores clear the label instead of showing a number.
                if (value > 0)
                {
                    _stringBuilder.Length = 0;
                    _stringBuilder.ConcatFormat("<sprite name=cubes>{0}", value);
                    _scores.SetText(_stringBuilder);
                    _scoresAmount = value;
                }
                else
                {
                    _scores.SetText(string.Empty);
                    _scoresAmount = value;
                }
            }
        }


        public float Health
        {
            set
            {
                if (_health == null)
                {
                    return;
                }

                _health.fillAmount = Mathf.Clamp01(value);
            }
        }


        public float Barrier
        {
            set
            {
                if (_barrier == null)
                {
                    return;
                }

                _barrier.fillAmount = Mathf.Clamp01(value);
            }
        }


        public bool IsAlly
        {
            set
            {
                if (_health == null)
                {
                    return;
                }

                _health.color = value ? _allyColor : _enemyColor;
            }
        }


        public void SetMaxHealth(int health)
        {
            // For example, with 100 hitpoints per bar and 350 health, extra is 50 and 4 bars are
            // shown. With a 200-unit-wide layout, the spacing is 200 / 4 × 0.5 = 25. With 300
            // health, extra is 0, giving 3 bars and no spacing.
            int extra = health % healthPerBar;

            int barsCount = 0;
            if (extra == 0)
            {
                barsCount = health / healthPerBar;
                _barsLayout.spacing = 0;
            }
            else
            {
                barsCount = health / healthPerBar + 1;
                Rect parentRect = ((RectTransform)_barsLayout.transform).rect;
                float sizeDelta = 1 - extra * 1.0f / healthPerBar;
                _barsLayout.spacing = parentRect.width / barsCount * sizeDelta;
            }

            for (int index = 0; index < _bars.Length; index++)
            {
                // Only the first barsCount entries are shown, up to the length of the array.
                _bars[index].SetActive(index < barsCount);
            }
        }


        public void ShowHit(int damage)
        {
            TextMeshProUGUI textObj = null;
            // Takes the first disabled label; if every pooled label is in flight, the pool grows
            // by one copy.
            for (int index = 0; index < numbersPool.Count; index++)
            {
                TextMeshProUGUI item = numbersPool[index];
                if (!item.enabled)
                {
                    textObj = item;
                    break;
                }
            }

            if (textObj == null)
            {
                textObj = Instantiate(_floatingCombatTextPrefab, storage);
                numbersPool.Add(textObj);
            }
            textObj.enabled = true;

            // Severity is five times the hit's share of max hitpoints; 20 damage on 100 hitpoints
            // gives 1.0. Any hit above 13% of max hitpoints passes the 0.65 threshold.
            float severity = 5f * damage / _owner.damageable.maxHitpoints;
            if (severity > 0.65f)
            {
                // Heavy hits go to the first sibling, which is drawn beneath the other labels;
                // lighter hits go to index 1.
                textObj.transform.SetAsFirstSibling();
            }
            else
            {
                textObj.transform.SetSiblingIndex(1);
            }
            textObj.transform.localPosition = Vector3.zero;
            // This world-position assignment overrides the local reset above, placing the label on
            // the bar.
            textObj.transform.position = transform.position;
            textObj.transform.localScale = Vector3.one;
            // Lerp clamps severity, so the hue runs from 0.13 at zero damage to 0.02 at a severity
            // of 1 or more.
            var color = Color.HSVToRGB(Mathf.Lerp(0.13f, 0.02f, severity), 0.9f, 1);
            // Resets the alpha that the label's previous flight faded out.
            color.a = 1;
            textObj.color = color;
            textObj.SetText(StringCache.ToStringFast(damage));
            StartCoroutine(DropNumber(textObj, severity));
        }


        /// <summary>
        /// The flight lasts 1.5 s, with the label rising on a random velocity and then falling
        /// under gravity.
        /// </summary>
        private IEnumerator DropNumber(TextMeshProUGUI text, float severity)
        {
            activeNumbers.Add(text);
            // The integer overload returns a value from -100 up to, but not including, 100.
            float horizontalSpeed = Random.Range(-100, 100);
            float verticalSpeed = Random.Range(150, 250);
            if (severity > 0.65f)
            {
                // For example, a severity of 1 gives 1.5 times the upward speed.
                verticalSpeed *= 1 + severity / 2;
            }

            Vector3 velocity = new Vector3(horizontalSpeed, verticalSpeed, 0);
            Vector3 offset = Vector3.zero;
            float timeLeft = 1.5f;
            while (timeLeft > 0)
            {
                offset += velocity * Time.deltaTime;
                text.transform.localPosition = transform.localPosition + offset;
                if (severity > 0.65f)
                {
                    // The curve input runs from 0 to 1 over the flight, so the curve's values set
                    // the extra scale of heavy hits.
                    float scale = _highDamageCurve.Evaluate(1 - timeLeft / 1.5f);
                    text.transform.localScale = (1 + scale) * Vector3.one;
                }

                // Gravity of 400 units per second squared pulls the label back down.
                velocity.y -= 400 * Time.deltaTime;
                Color color = text.color;
                if (timeLeft < 0.5f)
                {
                    // Fades to zero over the final half second.
                    color.a = Mathf.MoveTowards(color.a, 0, Time.deltaTime / 0.5f);
                    text.color = color;
                }

                timeLeft -= Time.deltaTime;
                yield return null;
            }

            // Disabling the label returns it to the pool for ShowHit.
            activeNumbers.Remove(text);
            text.enabled = false;
        }


        private float DurationToValue(float target)
        {
            CanvasGroup canvasGroup = _floatingCombatTextPrefab.GetComponent<CanvasGroup>();
            return Mathf.Abs(canvasGroup.alpha - target) * _tweenSpeed;
        }


        private void OnDisable()
        {
            // Sets the alpha of the in-flight labels to zero before they are disabled below.
            MoveNumbersToPool();
            // The flights stop with the object, so their labels go back to the pool here.
            foreach (TextMeshProUGUI text in activeNumbers)
            {
                text.enabled = false;
            }

            activeNumbers.Clear();
        }


        public void MoveNumbersToPool()
        {
            foreach (TextMeshProUGUI text in activeNumbers)
            {
                text.alpha = 0;
            }
        }


        private void Update()
        {
            if (CarScript.Player == null)
            {
                return;
            }

            // The name is visible only while the player's current target is this bar's owner.
            if (_owner == CarScript.Player.TargetSelector.targetCar)
            {
                _targetName.alpha = 1;
            }
            else
            {
                _targetName.alpha = 0;
            }
        }


        /// <summary>
        /// Empties the shared list without destroying the labels it held.
        /// </summary>
        public static void CleanUpPool()
        {
            numbersPool.Clear();
        }


        static HealthBar()
        {
            numbersPool = new List<TextMeshProUGUI>();
        }
    }
}

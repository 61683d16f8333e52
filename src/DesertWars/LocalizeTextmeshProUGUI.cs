/*
 * Keeps a TextMeshPro label set to the localized text for _key and rebuilds it on every locale
 * change. If a sprite name is set, that sprite is placed before the text.
 */
using LordaraLib.SharedLogic.Modules;
using System.Text;
using TMPro;
using UnityDI;
using UnityEngine;

namespace DesertWars
{
    public partial class LocalizeTextmeshProUGUI : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI _text;
        [SerializeField] private string _key;
        [SerializeField] private string _prependSprite;
        private LocalizationData _localizationData;

        void Awake()
        {
            _localizationData = ContainerHolder.Container.Resolve<LocalizationData>();

            if (_text == null)
            {
                // Falls back to a TextMeshProUGUI on this object when none is assigned.
                _text = GetComponent<TextMeshProUGUI>();
            }

            _localizationData.OnChangeLocale += OnChangeLocale;
            // Renders once now, because no locale change may follow.
            OnChangeLocale();
        }

        private void OnDestroy()
        {
            if (_localizationData != null)
            {
                // Unsubscribes so a destroyed label is not updated on a later locale change.
                _localizationData.OnChangeLocale -= OnChangeLocale;
            }
        }

        private void OnChangeLocale()
        {
            // The builder is static and shared by every label, so it is cleared before each use.
            _stringBuilder.Length = 0;

            if (!string.IsNullOrEmpty(_prependSprite))
            {
                // With _prependSprite "coin", this gives "<sprite name=coin> " followed by the
                // localized text.
                _stringBuilder.ConcatFormat("<sprite name={0}> {1}", _prependSprite, _localizationData.Get(_key));
            }
            else
            {
                _stringBuilder.Append(_localizationData.Get(_key));
            }

            _text.SetText(_stringBuilder);
        }

        public string Key
        {
            get
            {
                return _key;
            }
            set
            {
                _key = value;
                // Setting a key re-renders the label at once.
                OnChangeLocale();
            }
        }

        private static readonly StringBuilder _stringBuilder = new StringBuilder(256);
    }
}

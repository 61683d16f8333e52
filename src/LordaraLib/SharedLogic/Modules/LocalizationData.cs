/*
 * Indexes the localization rows by key and reads a row's text for the current locale by
 * reflection, taking the field whose name is the locale code. Setting CurrentLocale checks the
 * code against the fields of LocalizationDef and then raises OnChangeLocale so listeners can
 * redraw. Get falls back to the key itself for a missing row or empty text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LordaraLib.SharedLogic.Defs;

namespace LordaraLib.SharedLogic.Modules
{
    // The localized strings of the current locale; a key with no text in that locale reads as the key itself.
    public class LocalizationData
    {
        /// <summary>
        /// IsAsian compares the current locale against these codes by exact match.
        /// </summary>
        private static readonly string[] AsianLocales = { "ja_JP", "ko_KR", "zh_CN", "zh_TW" };

        private readonly Dictionary<string, LocalizationDef> _defs;
        private string _currentLocale = "en_US";

        /// <summary>
        /// Starts with an empty handler, so raising it never needs a null check.
        /// </summary>
        public event Action OnChangeLocale = () => { };

        public LocalizationData(LocalizationDefContainer container)
        {
            // GroupBy plus Last keeps the last row of a repeated key instead of throwing as
            // ToDictionary would.
            _defs = container.LocalizationDef.GroupBy(def => def.Key).ToDictionary(group => group.Key, group => group.Last());
        }

        // The locale codes, as LocalizationDef names its languages.
        public List<string> Languages { get; } = typeof(LocalizationDef).GetFields()
            .Where(field => field.Name != nameof(LocalizationDef.Key)).Select(field => field.Name).ToList();

        public IEnumerable<string> Keys => _defs.Keys;

        public bool IsAsian => AsianLocales.Contains(_currentLocale);

        public string CurrentLocale
        {
            get { return _currentLocale; }
            set
            {
                // A failed check throws before the locale changes. OnChangeLocale fires on every
                // successful set, even when the new value equals the old.
                if (!Languages.Contains(value))
                {
                    throw new ArgumentException("Unknown locale " + value);
                }
                _currentLocale = value;
                OnChangeLocale();
            }
        }

        public string Get(string key)
        {
            LocalizationDef def;
            // Example: a row with empty text in the current locale returns the key itself; a null
            // key returns null.
            var text = key != null && _defs.TryGetValue(key, out def)
                ? (string)typeof(LocalizationDef).GetField(_currentLocale).GetValue(def)
                : null;
            return string.IsNullOrEmpty(text) ? key : text;
        }

        public string Format(string key, params object[] args)
        {
            // string.Format throws FormatException when the text refers to more arguments than
            // args holds.
            return string.Format(Get(key), args);
        }
    }
}

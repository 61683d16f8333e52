/*
 * Caches number strings and reuses fixed builders, so text updated every frame makes no new
 * objects once warmed up. Both builders are static and shared. The text they return holds only
 * until the next call that writes to them, and they are for use from one thread.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace LordaraLib.SharedLogic.Modules
{
    // Shared builders and cached number strings, so labels updated every frame make no garbage.
    public static class StringCache
    {
        /// <summary>
        /// Callers must reset Length themselves, as ConcatTime only appends.
        /// </summary>
        public static readonly StringBuilder builder = new StringBuilder(256);

        private static readonly StringBuilder _timeBuilder = new StringBuilder(32);
        /// <summary>
        /// Gains one entry for each distinct number ever converted and is never cleared.
        /// </summary>
        private static readonly Dictionary<int, string> _numbers = new Dictionary<int, string>();

        public static string ToStringFast(int value)
        {
            string text;
            if (!_numbers.TryGetValue(value, out text))
            {
                text = value.ToString();
                _numbers[value] = text;
            }
            return text;
        }

        // "h:mm:ss" with the days counted into the hours, or "m:ss" under an hour.
        public static StringBuilder FormatTime(TimeSpan time, LocalizationData localization)
        {
            // Clearing first makes every call start fresh, which also overwrites what the last
            // caller got back.
            _timeBuilder.Length = 0;
            // Example: 1 day 2 h 5 m 7 s gives TotalHours 26 and "26:05:07"; 4 m 7 s gives "4:07".
            var hours = (int)time.TotalHours;
            if (hours > 0)
            {
                _timeBuilder.Append(hours).Append(':').Append(time.Minutes.ToString("00"));
            }
            else
            {
                _timeBuilder.Append(time.Minutes);
            }
            return _timeBuilder.Append(':').Append(time.Seconds.ToString("00"));
        }

        public static StringBuilder ConcatTime(TimeSpan time, LocalizationData localization)
        {
            // FormatTime fills the other builder, so appending its result here never reads and
            // writes the same builder.
            return builder.Append(FormatTime(time, localization));
        }
    }
}

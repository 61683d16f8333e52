/*
 * Helpers for building UI text and toggling objects with less work per call. The StringBuilder and
 * int helpers use StringCache's cached number strings, TimeSpan formatting goes through
 * StringCache's shared time builder, and the activation helpers route every SetActive through
 * SetActiveFast. GetDeclension picks a Russian plural form, and FindInChildren searches a
 * hierarchy by name.
 */
using System;
using System.Text;
using UnityEngine;

namespace LordaraLib.SharedLogic.Modules
{
    public static class ExtensionMethods
    {
        /// <summary>
        /// The generic overloads pass their arguments straight to AppendFormat, which takes them as
        /// objects, and return the same builder for chaining.
        /// </summary>
        public static StringBuilder ConcatFormat<A>(this StringBuilder builder, string format, A arg0)
        {
            return builder.AppendFormat(format, arg0);
        }

        public static StringBuilder ConcatFormat<A, B>(this StringBuilder builder, string format, A arg0, B arg1)
        {
            return builder.AppendFormat(format, arg0, arg1);
        }

        public static StringBuilder ConcatFormat<A, B, C>(this StringBuilder builder, string format, A arg0, B arg1, C arg2)
        {
            return builder.AppendFormat(format, arg0, arg1, arg2);
        }

        public static StringBuilder ConcatFormat<A, B, C, D>(this StringBuilder builder, string format, A arg0, B arg1, C arg2, D arg3)
        {
            return builder.AppendFormat(format, arg0, arg1, arg2, arg3);
        }

        /// <summary>
        /// Appends the cached string of the number, so a repeated value isn't converted again.
        /// </summary>
        public static StringBuilder Concat(this StringBuilder builder, int value)
        {
            return builder.Append(StringCache.ToStringFast(value));
        }

        // Activation messages run only when the state really changes.
        public static void SetActiveFast(this GameObject gameObject, bool active)
        {
            if (gameObject.activeSelf != active)
            {
                gameObject.SetActive(active);
            }
        }

        /// <summary>
        /// Lets a component switch its whole GameObject, with the same skip when the state already
        /// matches.
        /// </summary>
        public static void SetActive(this Component component, bool active)
        {
            component.gameObject.SetActiveFast(active);
        }

        public static string ToStringFast(this int value)
        {
            return StringCache.ToStringFast(value);
        }

        public static string FormatTime(this TimeSpan time, LocalizationData localization)
        {
            return StringCache.FormatTime(time, localization).ToString();
        }

        // The Russian plural form for the count: 1, 21 → nominative; 2–4, 22–24 → genitive; 0, 5–20, 25… → plural.
        public static string GetDeclension(this int count, string nominative, string genitive, string plural)
        {
            // Examples: 112 gives tens 12, inside 11–14, so plural; -21 gives tens 21 and units 1,
            // so nominative; 3 gives units 3, so genitive.
            var tens = Math.Abs(count) % 100;
            var units = tens % 10;
            if (tens >= 11 && tens <= 14)
            {
                return plural;
            }
            return units == 1 ? nominative : units >= 2 && units <= 4 ? genitive : plural;
        }

        // The first object of that name below this one, at any depth, active or not.
        public static GameObject FindInChildren(this GameObject gameObject, string name)
        {
            // Depth first: each child, then that child's whole subtree, before the next sibling.
            // The object itself is never compared, and null comes back when nothing matches.
            foreach (Transform child in gameObject.transform)
            {
                var found = child.name == name ? child.gameObject : child.gameObject.FindInChildren(name);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }
    }
}

using UnityEngine;

namespace LordaraLib.Utils
{
    public static class ColorUnitls
    {
        // The colour as "RRGGBBAA", the form a rich-text <color=#…> tag takes.
        public static string ColorToHex(Color color)
        {
            return ColorUtility.ToHtmlStringRGBA(color);
        }
    }
}

using UnityEngine;

namespace LordaraLib.Utils
{
    public static class ColorUnitls
    {
        // The colour as "RRGGBBAA", the form a rich-text <color=#…> tag takes.
        public static string ColorToHex(Color color)
        {
            Color32 c = color;
            return c.r.ToString("X2") + c.g.ToString("X2") + c.b.ToString("X2") + c.a.ToString("X2");
        }
    }
}

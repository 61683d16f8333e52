using System;
using UnityEngine;

namespace LordaraLib.SharedLogic.Modules
{
    // How a rarity looks: its colour (and a translucent one for backgrounds) and the names of its car and weapon cards.
    [Serializable]
    public class LootboxContentDescription
    {
        public Color Color;
        public Color ColorWithAlpha;
        public string Car;
        public string Weapon;

        // "RRGGBB", as a rich-text colour tag takes it.
        public string GetHexColor()
        {
            return ColorUtility.ToHtmlStringRGB(Color);
        }
    }
}

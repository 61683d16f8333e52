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
            Color32 color = Color;
            return color.r.ToString("X2") + color.g.ToString("X2") + color.b.ToString("X2");
        }
    }
}

using UnityEngine;

namespace DesertWars
{
    // What the main player's car keeps about one enemy car for the damage arrows and target choice: how much it hurt lately
    // (0..1, fading once the timer runs out) and the screen direction it lies in.
    public struct DamagerInfo
    {
        public int damagerViewId;
        public float recentDamage;
        public float timer;
        public Vector2 dir;
    }
}

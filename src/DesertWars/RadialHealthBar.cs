using UnityEngine;
using UnityEngine.UI;

namespace DesertWars
{
    // The HUD's round health bar, whose colour can be set; the HUD turns it back to white when it is destroyed.
    public class RadialHealthBar : MonoBehaviour
    {
        [SerializeField] private Image _bar;

        public void SetColor(Color color)
        {
            _bar.color = color;
        }
    }
}

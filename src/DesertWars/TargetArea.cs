using UnityEngine;
using UnityEngine.UI;

namespace DesertWars
{
    // The HUD's target frame: enemy cars inside it can be locked on. It shows the weapon's ammo bars, ammo and reload,
    // and its frame takes another colour while a damage boost is on.
    public class TargetArea : MonoBehaviour
    {
        public static TargetArea instance;

        [SerializeField] private GameObject _ammoBlock;
        [SerializeField] private GameObject[] _ammoBars;
        [SerializeField] private Image _ammo;
        [SerializeField] private Image _reload;
        [SerializeField] private Image _frame;

        private Color _frameColor;

        public GameObject ammoBlock => _ammoBlock;

        public float AmmoPercent
        {
            set { _ammo.fillAmount = value; }
        }

        public float ReloadPercent
        {
            set { _reload.fillAmount = value; }
        }

        private void Awake()
        {
            instance = this;
            _frameColor = _frame.color;
        }

        public void SetMaxAmmo(int ammo)
        {
            for (int i = 0; i < _ammoBars.Length; i++)
            {
                _ammoBars[i].SetActive(i < ammo);
            }
        }

        public void SetFrameColor(Color color)
        {
            _frame.color = color;
        }

        public void ResetFrameColor()
        {
            _frame.color = _frameColor;
        }
    }
}

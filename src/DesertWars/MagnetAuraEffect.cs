using UnityEngine;

namespace DesertWars
{
    // The magnet car's aura, with the pull it shows while a pickup is being drawn in.
    public class MagnetAuraEffect : AuraEffect
    {
        [SerializeField] private GameObject _pull;

        public void SetPickableIsNear(bool isNear)
        {
            _pull.SetActive(isNear);
        }
    }
}

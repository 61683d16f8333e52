using UnityEngine;

namespace DesertWars
{
    // The glow around a car whose skill works in an area, shown while the skill is on.
    public class AuraEffect : MonoBehaviour
    {
        [SerializeField] private GameObject _aura;

        public void SetAuraEnabled(bool isEnabled)
        {
            _aura.SetActive(isEnabled);
        }
    }
}

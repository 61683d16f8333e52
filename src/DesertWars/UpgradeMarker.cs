using UnityEngine;

namespace DesertWars
{
    // The badge of an item card that can be unlocked or upgraded.
    public class UpgradeMarker : MonoBehaviour
    {
        [SerializeField] private GameObject _marker;

        public void ShowMarker(bool readyToUnlock, bool canUpgrade)
        {
            _marker.SetActive(readyToUnlock || canUpgrade);
        }
    }
}

using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace DesertWars
{
    // The HUD mark over an enemy car, listed by the car's view id once its AlignToWorldObject follows the car: shown while
    // the car can be seen, with a locked look while it is inside the target area and, for point crosshairs, the lock's fill.
    [RequireComponent(typeof(AlignToWorldObject))]
    public class TargetMarker : MonoBehaviour
    {
        public static readonly Dictionary<int, TargetMarker> TargetMarkers = new Dictionary<int, TargetMarker>();

        [SerializeField] private GameObject _locked;
        [SerializeField] private Image _lockAmount;

        private int _viewId;

        private void Start()
        {
            _viewId = GetComponent<AlignToWorldObject>().Target.GetComponentInParent<PhotonView>().viewID;
            TargetMarkers[_viewId] = this;
        }

        private void OnDestroy()
        {
            TargetMarkers.Remove(_viewId);
        }

        public void SetVisible(bool visible)
        {
            gameObject.SetActive(visible);
        }

        public void SetLocked(bool locked)
        {
            _locked.SetActive(locked);
        }

        public void SetLockAmount(float amount)
        {
            _lockAmount.fillAmount = amount;
        }
    }
}

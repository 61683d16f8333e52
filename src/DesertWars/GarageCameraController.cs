using UnityEngine;

namespace DesertWars
{
    // The garage camera's placement: a preset view per car in the car picker, a view of the weapon in the weapon picker, and back where the scene put it.
    public class GarageCameraController : MonoBehaviour
    {
        public static GarageCameraController instance;

        [SerializeField] private Transform[] _carPresets;
        [SerializeField] private Vector3 _weaponViewOffset;

        private Vector3 _startPosition;
        private Quaternion _startRotation;

        private void Awake()
        {
            instance = this;
            _startPosition = transform.position;
            _startRotation = transform.rotation;
        }

        public void SetCarSelectionPreset(CarType carType)
        {
            Transform preset = _carPresets[(int)carType];
            transform.position = preset.position;
            transform.rotation = preset.rotation;
        }

        public void SetWeaponSelectionCam(Transform weapon)
        {
            transform.position = weapon.position + weapon.TransformDirection(_weaponViewOffset);
            transform.LookAt(weapon);
        }

        public void ResetPosition()
        {
            transform.position = _startPosition;
            transform.rotation = _startRotation;
        }
    }
}

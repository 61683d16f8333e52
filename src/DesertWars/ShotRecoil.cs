/*
 * Gives a weapon's pitch pivot a visual kick and shoves its owner car each time the weapon fires,
 * then eases the pivot back. Start finds the weapon controller above this object and the car's
 * rigidbody, subscribes OnShot to the shot event and records the pivot's rest position. Update
 * runs only once that setup has succeeded, and OnDestroy unsubscribes.
 */
using AlteDex;
using UnityEngine;

namespace DesertWars
{
    public partial class ShotRecoil : MonoBehaviour
    {
        // The gun's kick back along its barrel and up, and the car's push back and jolt down, on each shot.
        [SerializeField] private float _gunRecoilHorizontal;
        [SerializeField] private float _gunRecoilVertical;
        [SerializeField] private float _carRecoilHorizontal;
        [SerializeField] private float _carRecoilVertical;

        private F3DFXController _weaponController;
        private Rigidbody _rigidbody;
        private Vector3 _defaultPosition;
        private bool _isInitialized;

        private void Start()
        {
            _weaponController = GetComponentInParent<F3DFXController>();

            // If either lookup fails, _isInitialized stays false, so Update stays idle and no
            // handler is subscribed.
            if (_weaponController== null)
            {
                return;
            }

            _rigidbody = _weaponController.OwnerCar.GetComponent<Rigidbody>();

            if (_rigidbody== null)
            {
                return;
            }

            _weaponController.WeaponShot += OnShot;
            
            _defaultPosition = _weaponController._view.Pitch.localPosition;

            _isInitialized = true;
             
        }

        private void OnShot()
        {

            // Snapping back to the rest position first keeps rapid shots from stacking their
            // backward offsets.
            _weaponController._view.Pitch.localPosition = _defaultPosition;
            var position =  _weaponController._view.Pitch.position;
            position -= _gunRecoilHorizontal * _weaponController._view.Pitch.forward;
            _weaponController._view.Pitch.position = position;
            var angle = _weaponController._view.Pitch.localRotation;
            // Subtracts the vertical recoil from the raw x component of the local rotation
            // quaternion.
            angle.x -= _gunRecoilVertical;
            _weaponController._view.Pitch.localRotation = angle;
            
            var recoilDirection = _rigidbody.gameObject.transform.forward *  -_carRecoilHorizontal;
            _rigidbody.AddForce(recoilDirection);
            // The vertical jolt moves the transform directly instead of adding a force, so it
            // takes effect within this call.
            var verticalRecoil = _rigidbody.gameObject.transform.up *  -_carRecoilVertical;
            var pos = _rigidbody.gameObject.transform.position;
            _rigidbody.gameObject.transform.position = pos + verticalRecoil;
        }

        private void Update()
        {
            if (!_isInitialized)
            {
                return;
            }

            var position =  _weaponController._view.Pitch.localPosition;
            // The Lerp factor is twice the frame's share of the shooting period. With a 0.5 s
            // period and 0.02 s frames, each frame closes 8% of the remaining gap; Lerp clamps
            // factors above 1.
            position = Vector3.Lerp(position, _defaultPosition, Time.deltaTime/_weaponController.WeaponUpgradeDef.ShootingPeriod * 2);
            _weaponController._view.Pitch.localPosition = position;
        }

        private void OnDestroy()
        {
            if (_weaponController!= null)
                _weaponController.WeaponShot -= OnShot;
        }
    }
}

using UnityEngine;

namespace DesertWars
{
    // On a pivot under the battle camera's rig: a collision of the player's car kicks the camera along the impact, by the
    // impact's speed, and the camera eases back to its place.
    public class CameraShake : MonoBehaviour
    {
        public static CameraShake instance;

        [SerializeField] private float _strength = 0.5f;
        [SerializeField] private float _returnSpeed = 5f;

        private Vector3 _restPosition;
        private Vector3 _offset;

        private void Awake()
        {
            instance = this;
            _restPosition = transform.localPosition;
        }

        public void ProcessCollision(Vector3 relativeVelocity, float normalizedSpeed)
        {
            _offset += transform.localRotation * transform.InverseTransformDirection(relativeVelocity.normalized) * normalizedSpeed * _strength;
        }

        private void LateUpdate()
        {
            _offset = Vector3.Lerp(_offset, Vector3.zero, _returnSpeed * Time.deltaTime);
            transform.localPosition = _restPosition + _offset;
        }
    }
}

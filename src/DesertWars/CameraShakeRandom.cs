using UnityEngine;

namespace DesertWars
{
    // On a pivot under the battle camera's rig: a hit on the player's car shakes the camera at random, by the hit's
    // strength, fading out.
    public class CameraShakeRandom : MonoBehaviour
    {
        public static CameraShakeRandom instance;

        [SerializeField] private float _strength = 0.05f;
        [SerializeField] private float _duration = 0.3f;

        private Vector3 _restPosition;
        private float _amplitude;
        private float _fadeSpeed;

        private void Awake()
        {
            instance = this;
            _restPosition = transform.localPosition;
        }

        public void Shake(int amount)
        {
            _amplitude = amount * _strength;
            _fadeSpeed = _amplitude / _duration;
        }

        private void LateUpdate()
        {
            _amplitude = Mathf.MoveTowards(_amplitude, 0f, _fadeSpeed * Time.deltaTime);
            transform.localPosition = _restPosition + Random.insideUnitSphere * _amplitude;
        }
    }
}

/*
 * Measures how far the camera moved since the last frame and eases the field of view toward a
 * target between the two serialized limits.
 */
using UnityEngine;

namespace DesertWars
{
    // On the battle camera: the view widens with the camera's speed, up to the player's car's top speed forward.
    public class CameraSpeedEffects : MonoBehaviour
    {
        /// <summary>
        /// Static, so every instance shares this value. A speed at or above it gives the maximum
        /// field of view.
        /// </summary>
        public static float maxSpeedForward = 25f;

        [SerializeField] private float _minFieldOfView = 60f;
        [SerializeField] private float _maxFieldOfView = 75f;
        [SerializeField] private float _smoothing = 2f;

        private Camera _camera;
        private Vector3 _lastPosition;

        private void Awake()
        {
            _camera = GetComponent<Camera>();
        }

        private void OnEnable()
        {
            // Resetting here stops the first frame after enabling from counting movement made
            // while the component was disabled.
            _lastPosition = transform.position;
        }

        private void LateUpdate()
        {
            var distance = (transform.position - _lastPosition).magnitude;
            _lastPosition = transform.position;
            // Compares the distance with how far top speed covers in this frame. With 25 and a
            // deltaTime of 0.02 the limit is 0.5, so a move of 0.25 gives a share of 0.5 and a
            // target of 67.5.
            var speedShare = Mathf.InverseLerp(0f, maxSpeedForward * Time.deltaTime, distance);
            var fieldOfView = Mathf.Lerp(_minFieldOfView, _maxFieldOfView, speedShare);
            // Each frame closes a fraction of the gap, for example 2 × 0.02 = 0.04 of it.
            _camera.fieldOfView = Mathf.Lerp(_camera.fieldOfView, fieldOfView, _smoothing * Time.deltaTime);
        }
    }
}

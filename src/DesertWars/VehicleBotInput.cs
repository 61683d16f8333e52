using EVP;
using UnityEngine;

namespace DesertWars
{
    // A bot's driver, in place of the player's input: while on, it steers the car's vehicle toward the last point it was
    // given and drives at full throttle, braking while the car would reach the point within a second.
    public class VehicleBotInput : MonoBehaviour
    {
        [SerializeField] private float _maxSteerAngle = 35f;

        private VehicleController _vehicle;
        private Vector3 _targetPoint;
        private float _distance;

        private void Awake()
        {
            _vehicle = GetComponent<VehicleController>();
        }

        public void SetTargetPoint(Vector3 point, float distance)
        {
            _targetPoint = point;
            _distance = distance;
        }

        private void FixedUpdate()
        {
            var local = transform.InverseTransformPoint(_targetPoint);
            _vehicle.steerInput = Mathf.Clamp(Mathf.Atan2(local.x, local.z) * Mathf.Rad2Deg / _maxSteerAngle, -1f, 1f);
            var braking = _vehicle.speed > _distance;
            _vehicle.throttleInput = braking ? 0f : 1f;
            _vehicle.brakeInput = braking ? 1f : 0f;
        }
    }
}

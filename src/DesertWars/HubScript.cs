/*
 * Keeps this object on the vehicle wheel nearest to it. Start finds the parent VehicleController
 * and picks the closest wheel transform once, and LateUpdate copies that wheel's position every
 * frame.
 */
using EVP;
using UnityEngine;

namespace DesertWars
{
    public partial class HubScript : MonoBehaviour
    {
        private VehicleController _vehicleController;
        private Transform _wheelTransform;

        private void Start()
        {
            _vehicleController = transform.GetComponentInParent<VehicleController>();
            _wheelTransform = GetClosestWheel();
        }

        private Transform GetClosestWheel()
        {
            var closestWheel = _vehicleController.wheels[0].wheelTransform;
            var minDistance = float.MaxValue;
            foreach (var wheel in _vehicleController.wheels)
            {
                // Squared distance ranks the wheels the same way as true distance, without taking
                // a square root.
                var distance = Vector3.SqrMagnitude(wheel.wheelTransform.position - transform.position);
                if (distance < minDistance)
                {
                    minDistance = distance;
                    closestWheel = wheel.wheelTransform;
                }
            }

            return closestWheel;
        }

        private void LateUpdate()
        {
            transform.position = _wheelTransform.position;
        }
    }
}

// Stand-in for Edy's Vehicle Physics' VehicleStandardInput: the player's axes drive the car's VehicleController.
using UnityEngine;

namespace EVP
{
    public class VehicleStandardInput : MonoBehaviour
    {
        VehicleController m_vehicle;

        private void OnEnable()
        {
            m_vehicle = GetComponent<VehicleController>();
        }

        private void FixedUpdate()
        {
            var forward = Input.GetAxis("Vertical");
            m_vehicle.steerInput = Input.GetAxis("Horizontal");
            m_vehicle.throttleInput = m_vehicle.speed < 0.1f || forward > 0 ? forward : 0f;
            m_vehicle.brakeInput = m_vehicle.speed > 0.1f && forward < 0 ? -forward : 0f;
        }

        private void OnDisable()
        {
            m_vehicle.steerInput = m_vehicle.throttleInput = m_vehicle.brakeInput = 0f;
        }
    }
}

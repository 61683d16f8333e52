/*
 * Freezes and resumes a rigidbody vehicle, toggled by a key or by setting pause. FixedUpdate acts
 * only when pause and m_pausedState differ. Pausing saves both velocities, makes the body
 * kinematic, and switches off the vehicle controller and every child wheel collider. Resuming
 * undoes these steps in reverse order and hands back the saved velocities.
 */
using UnityEngine;

namespace EVP
{
    [RequireComponent(typeof(Rigidbody))]
    public partial class RigidbodyPause : MonoBehaviour
    {
        public bool pause;
        [SerializeField] private KeyCode key = KeyCode.P;
        private Rigidbody m_rigidbody;
        private VehicleController m_vehicle;
        private bool m_pausedState;
        private Vector3 m_velocity, m_angularVelocity;

        private void OnEnable()
        {
            m_rigidbody = GetComponent<Rigidbody>();
            m_vehicle = GetComponent<VehicleController>();
        }

        private void FixedUpdate()
        {
            if (pause && !m_pausedState)
            {
                m_velocity = m_rigidbody.velocity;
                m_angularVelocity = m_rigidbody.angularVelocity;
                m_pausedState = true;
                m_rigidbody.isKinematic = true;

                // A body without a VehicleController pauses simply by becoming kinematic.
                if (m_vehicle)
                {
                    m_vehicle.enabled = false;
                    DisableWheelColliders();
                }
            }
            else if (!pause && m_pausedState)
            {
                m_rigidbody.isKinematic = false;

                if (m_vehicle)
                {
                    EnableWheelColliders();
                    m_vehicle.enabled = true;
                }

                // The saved velocities return as a velocity change, which does not depend on mass.
                m_rigidbody.AddForce(m_velocity, ForceMode.VelocityChange);
                m_rigidbody.AddTorque(m_angularVelocity, ForceMode.VelocityChange);
                m_pausedState = false;
            }
        }

        private void DisableWheelColliders() 
        {
            var wheelColliders = GetComponentsInChildren<WheelCollider>();

            foreach (var collider in wheelColliders)
            {
                collider.enabled = false;
            }
        }

        private void EnableWheelColliders()
        {
            var wheelColliders = GetComponentsInChildren<WheelCollider>();

            foreach (var collider in wheelColliders)
            {
                collider.enabled = true;
            }
        }

        private void Update()
        {
            // The toggle set here takes effect on the next physics step.
            if (Input.GetKeyDown(key))
                pause = !pause;
        }
    }
}

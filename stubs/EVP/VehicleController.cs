// Stand-in for Edy's Vehicle Physics' VehicleController with the studio's additions (speed limit koefficients, car state,
// brake hold): a plain car on its Rigidbody. Throttle drives and brake (or the handbrake, 0..1) slows it along its forward
// axis up to the speed limit, steering turns it, the wheels spin with the ground speed and their visuals follow the wheel
// colliders.
using System;
using System.Linq;
using LordaraLib.SharedLogic.Modules;
using UnityEngine;

namespace EVP
{
    [Serializable]
    public class Wheel
    {
        public WheelCollider wheelCollider;
        public Transform wheelTransform;
        public bool drive;
    }

    public class WheelData
    {
        public Wheel wheel;
        public float angularVelocity;
        public bool grounded;
    }

    // The studio's speed effects: the police slowdown takes its share off the limit, the start boost multiplies it by
    // BoostKoeff unless a boombox is near.
    public class VehicleSpeed
    {
        public float PoliceSlowdownKoeff;
        public bool BommBoxApplied;
        public bool BmwSpeedBoostApplied;
    }

    public class VehicleController : MonoBehaviour
    {
        const float Acceleration = 8f, Deceleration = 12f, TurnRate = 90f;

        public Wheel[] wheels = new Wheel[0];
        public WheelData[] wheelData = new WheelData[0];
        public float steerInput, throttleInput, brakeInput, handbrakeInput;
        public float MaxSpeedForward = 27.8f;
        public float BoostKoeff = 1f;
        public readonly VehicleSpeed VehicleSpeed = new VehicleSpeed();
        public bool Brake;
        public bool ApplyRotationToWheelVisuals = true;
        public float centerOfMassPosition;
        public bool disallowRuntimeChanges, disableWheelHitCorrection;
        Rigidbody m_rigidbody;

        public float speed { get; private set; }

        private void OnEnable()
        {
            m_rigidbody = GetComponent<Rigidbody>();
            wheelData = wheels.Select(w => new WheelData { wheel = w }).ToArray();
        }

        public void ApplyCarState(CarDef carDef, CarUpgradeDef upgradeDef)
        {
            MaxSpeedForward = upgradeDef.MaxSpeedForward;
            if (carDef.WheelRadiusOverride > 0)
                foreach (var wheel in wheels) wheel.wheelCollider.radius = carDef.WheelRadiusOverride;
        }

        private void FixedUpdate()
        {
            var dt = Time.fixedDeltaTime;
            var forward = transform.forward;
            speed = Vector3.Dot(m_rigidbody.velocity, forward);
            var boost = VehicleSpeed.BmwSpeedBoostApplied && !VehicleSpeed.BommBoxApplied ? BoostKoeff : 1f;
            var limit = MaxSpeedForward * boost * (1f - VehicleSpeed.PoliceSlowdownKoeff);
            var brake = Brake ? 1f : Mathf.Max(brakeInput, handbrakeInput);
            var change = brake > 0 ? -Mathf.Sign(speed) * Mathf.Min(Mathf.Abs(speed), brake * Deceleration * dt)
                : Mathf.Abs(speed + throttleInput * Acceleration * dt) <= limit ? throttleInput * Acceleration * dt : 0f;
            m_rigidbody.AddForce(forward * change, ForceMode.VelocityChange);
            transform.Rotate(0f, steerInput * TurnRate * Mathf.Clamp01(Mathf.Abs(speed)) * Mathf.Sign(speed) * dt, 0f);

            foreach (var data in wheelData)
            {
                var collider = data.wheel.wheelCollider;
                data.grounded = collider.enabled && collider.isGrounded;
                data.angularVelocity = speed / collider.radius;
                collider.spin += data.angularVelocity * Mathf.Rad2Deg * dt;
            }
        }

        private void Update()
        {
            foreach (var wheel in wheels)
            {
                wheel.wheelCollider.GetWorldPose(out var position, out var rotation);
                wheel.wheelTransform.position = position;
                if (ApplyRotationToWheelVisuals) wheel.wheelTransform.rotation = rotation;
            }
        }
    }
}

// Stand-in for UnityEngine.Rigidbody: keeps velocity and spin, and on each fixed step applies the forces added since,
// gravity and drag, then moves the body; there is no collision detection.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Rigidbody : Component
    {
        bool _isKinematic;
        readonly List<(Vector3 value, ForceMode mode, bool torque)> _pending = new List<(Vector3, ForceMode, bool)>();

        static Rigidbody() => Engine.FixedStepped += () =>
        {
            foreach (var body in FindObjectsOfType<Rigidbody>()) body.Simulate(Time.fixedDeltaTime);
        };

        public Vector3 velocity { get; set; }
        public Vector3 angularVelocity { get; set; }
        public float mass { get; set; } = 1f;
        public float drag { get; set; }
        public float angularDrag { get; set; } = 0.05f;
        public bool useGravity { get; set; } = true;
        // A body made kinematic loses its motion, as in Unity.
        public bool isKinematic
        {
            get => _isKinematic;
            set
            {
                _isKinematic = value;
                if (value) velocity = angularVelocity = Vector3.zero;
            }
        }
        public Vector3 centerOfMass { get; set; }
        /// <summary>
        /// Stored but never read here: bodies move only inside fixed steps, with none of Unity's
        /// interpolation.
        /// </summary>
        public RigidbodyInterpolation interpolation { get; set; }
        public Vector3 position { get => transform.position; set => transform.position = value; }
        public Quaternion rotation { get => transform.rotation; set => transform.rotation = value; }

        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force) => _pending.Add((force, mode, false));
        public void AddForce(float x, float y, float z, ForceMode mode = ForceMode.Force) => AddForce(new Vector3(x, y, z), mode);
        public void AddRelativeForce(Vector3 force, ForceMode mode = ForceMode.Force) => AddForce(transform.TransformDirection(force), mode);
        // A force off the centre of mass also turns the body.
        public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode = ForceMode.Force)
        {
            AddForce(force, mode);
            AddTorque(Vector3.Cross(position - transform.TransformPoint(centerOfMass), force), mode);
        }

        // A push away from the explosion, fading to nothing at its radius; the upwards modifier lifts the point it pushes from.
        public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius, float upwardsModifier, ForceMode mode)
        {
            var from = explosionPosition - Vector3.up * upwardsModifier;
            var away = position - from;
            var distance = Vector3.Distance(position, explosionPosition);
            // In Unity an explosion radius of 0 applies the full force at any distance; here any
            // distance is at least 0, so such a call adds nothing.
            if (distance >= explosionRadius) return;
            AddForce(away.normalized * explosionForce * (1f - distance / explosionRadius), mode);
        }

        public void AddTorque(Vector3 torque, ForceMode mode = ForceMode.Force) => _pending.Add((torque, mode, true));
        public void AddRelativeTorque(Vector3 torque, ForceMode mode = ForceMode.Force) => AddTorque(transform.TransformDirection(torque), mode);
        public void AddRelativeTorque(float x, float y, float z, ForceMode mode = ForceMode.Force) => AddRelativeTorque(new Vector3(x, y, z), mode);

        void Simulate(float dt)
        {
            if (isKinematic)
            {
                _pending.Clear();
                return;
            }
            foreach (var (value, mode, torque) in _pending)
            {
                var change = mode == ForceMode.Force ? value * dt / mass
                    : mode == ForceMode.Acceleration ? value * dt
                    : mode == ForceMode.Impulse ? value / mass
                    : value;
                if (torque) angularVelocity += change;
                else velocity += change;
            }
            _pending.Clear();
            if (useGravity) velocity += Physics.gravity * dt;
            velocity *= 1f / (1f + drag * dt);
            angularVelocity *= 1f / (1f + angularDrag * dt);
            transform.position += velocity * dt;
            // Unity caps spin at its default limit of 7 radians per second, but this stub applies
            // no cap.
            if (angularVelocity != Vector3.zero)
                transform.rotation = Quaternion.AngleAxis(angularVelocity.magnitude * dt * Mathf.Rad2Deg, angularVelocity.normalized) * transform.rotation;
        }
    }

    public enum RigidbodyInterpolation { None, Interpolate, Extrapolate }

    public enum ForceMode { Force = 0, Impulse = 1, VelocityChange = 2, Acceleration = 5 }
}

// Stand-in for UnityEngine.Collider and its shapes (box, wheel) and PhysicMaterial: a shape the host reports contacts for
// (SendMessage OnTriggerEnter/Stay/Exit); it detects nothing itself.
namespace UnityEngine
{
    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
    }

    // A wheel: its pose is its own, turned by its spin; the host reports ground contact.
    public class WheelCollider : Collider
    {
        internal float spin;

        public float radius { get; set; } = 0.5f;
        public bool isGrounded { get; internal set; }

        public void GetWorldPose(out Vector3 pos, out Quaternion quat)
        {
            pos = transform.position;
            quat = transform.rotation * Quaternion.AngleAxis(spin, Vector3.right);
        }
    }

    public class PhysicMaterial : Object
    {
    }
}

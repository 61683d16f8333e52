// Stand-in for UnityEngine.Collision and ContactPoint: a contact as the host reports it with SendMessage("OnCollisionEnter", ...).
namespace UnityEngine
{
    public class Collision
    {
        public ContactPoint[] contacts { get; set; }
        public Vector3 relativeVelocity { get; set; }
        public Rigidbody rigidbody { get; set; }
    }

    public struct ContactPoint
    {
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
    }
}

// Stand-in for UnityEngine.Physics and LayerMask: the world's gravity and layer masks.
namespace UnityEngine
{
    public static class Physics
    {
        static readonly Vector3 DefaultGravity = new Vector3(0f, -9.81f, 0f);

        static Physics() => Engine.Resetting += () => gravity = DefaultGravity;

        public static Vector3 gravity { get; set; } = DefaultGravity;
    }

    public struct LayerMask
    {
        [SerializeField] int m_Mask;
        public int value { get => m_Mask; set => m_Mask = value; }
        public static implicit operator int(LayerMask mask) => mask.m_Mask;
        public static implicit operator LayerMask(int intVal) => new LayerMask { m_Mask = intVal };
    }
}

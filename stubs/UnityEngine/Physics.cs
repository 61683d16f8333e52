// Stand-in for UnityEngine.Physics and LayerMask: the world's gravity, the collider pairs told to ignore each other, and layer masks.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Physics
    {
        static readonly Vector3 DefaultGravity = new Vector3(0f, -9.81f, 0f);

        static readonly HashSet<(Collider, Collider)> s_Ignored = new HashSet<(Collider, Collider)>();

        static Physics() => Engine.Resetting += () =>
        {
            gravity = DefaultGravity;
            s_Ignored.Clear();
        };

        public static Vector3 gravity { get; set; } = DefaultGravity;

        public static void IgnoreCollision(Collider collider1, Collider collider2, bool ignore = true)
        {
            if (ignore)
            {
                s_Ignored.Add((collider1, collider2));
                s_Ignored.Add((collider2, collider1));
            }
            else
            {
                s_Ignored.Remove((collider1, collider2));
                s_Ignored.Remove((collider2, collider1));
            }
        }

        public static bool GetIgnoreCollision(Collider collider1, Collider collider2) => s_Ignored.Contains((collider1, collider2));
    }

    public struct LayerMask
    {
        [SerializeField] int m_Mask;
        public int value { get => m_Mask; set => m_Mask = value; }
        public static implicit operator int(LayerMask mask) => mask.m_Mask;
        public static implicit operator LayerMask(int intVal) => new LayerMask { m_Mask = intVal };
    }
}

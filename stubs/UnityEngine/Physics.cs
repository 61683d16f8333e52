// Stand-in for UnityEngine.Physics and LayerMask: the world's gravity, the collider pairs told to ignore each other, and
// layer masks. The project's layer table is not here: the built-in layers keep their numbers and each other name takes
// the next user layer when first asked for.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Physics
    {
        static readonly Vector3 DefaultGravity = new Vector3(0f, -9.81f, 0f);

        internal static readonly HashSet<(Collider, Collider)> Ignored = new HashSet<(Collider, Collider)>();

        static Physics() => Engine.Resetting += () =>
        {
            gravity = DefaultGravity;
            Ignored.Clear();
        };

        public static Vector3 gravity { get; set; } = DefaultGravity;

        public static void IgnoreCollision(Collider collider1, Collider collider2, bool ignore = true)
        {
            if (ignore)
            {
                Ignored.Add((collider1, collider2));
                Ignored.Add((collider2, collider1));
            }
            else
            {
                Ignored.Remove((collider1, collider2));
                Ignored.Remove((collider2, collider1));
            }
        }
    }

    public struct LayerMask
    {
        [SerializeField] int m_Mask;
        public int value { get => m_Mask; set => m_Mask = value; }
        public static implicit operator int(LayerMask mask) => mask.m_Mask;
        public static implicit operator LayerMask(int intVal) => new LayerMask { m_Mask = intVal };

        static readonly List<string> Layers = new List<string> { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "" };

        public static int NameToLayer(string layerName)
        {
            if (!Layers.Contains(layerName)) Layers.Add(layerName);
            return Layers.IndexOf(layerName);
        }
    }
}

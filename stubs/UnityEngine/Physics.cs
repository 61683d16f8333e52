// Stand-in for UnityEngine.Physics and LayerMask: the world's gravity and layer masks. The project's layer table is not here:
// the built-in layers keep their numbers and each other name takes the next user layer when first asked for.
using System.Collections.Generic;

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

        static readonly List<string> Layers = new List<string> { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "" };

        public static int NameToLayer(string layerName)
        {
            if (!Layers.Contains(layerName)) Layers.Add(layerName);
            return Layers.IndexOf(layerName);
        }
    }
}

// Stand-in for UnityEngine.Renderer and its kinds (mesh, skinned, line, trail): they keep the values set on them and draw nothing.
using System;
using System.Linq;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public class Renderer : Component
    {
        [SerializeField] Material[] m_Materials = new Material[0];
        bool[] _instanced = new bool[0];
        bool _enabled = true;

        public bool enabled { get => _enabled; set => _enabled = value; }
        /// <summary>
        /// In Unity this is true only while some camera sees the renderer; this stub counts it
        /// visible whenever it is enabled and its object is active.
        /// </summary>
        public bool isVisible => _enabled && gameObject.activeInHierarchy;
        public ReflectionProbeUsage reflectionProbeUsage { get; set; } = ReflectionProbeUsage.BlendProbes;
        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
        public LightProbeUsage lightProbeUsage { get; set; } = LightProbeUsage.BlendProbes;
        public MotionVectorGenerationMode motionVectorGenerationMode { get; set; } = MotionVectorGenerationMode.Object;
        public bool receiveShadows { get; set; } = true;

        // The world box around the mesh it draws (its own for a skinned one, else its MeshFilter's); a point where it has none.
        public Bounds bounds
        {
            get
            {
                var mesh = (this as SkinnedMeshRenderer)?.sharedMesh ?? GetComponent<MeshFilter>()?.sharedMesh;
                var world = new Bounds(transform.TransformPoint(mesh == null ? Vector3.zero : mesh.bounds.min), Vector3.zero);
                if (mesh != null)
                    for (int corner = 1; corner < 8; corner++)
                        world.Encapsulate(transform.TransformPoint(Vector3.Scale(mesh.bounds.extents, new Vector3(corner & 1, (corner >> 1) & 1, corner >> 2) * 2f) + mesh.bounds.min));
                return world;
            }
        }

        public Material sharedMaterial
        {
            get => m_Materials.Length > 0 ? m_Materials[0] : null;
            set => sharedMaterials = new[] { value };
        }

        public Material[] sharedMaterials
        {
            get => (Material[])m_Materials.Clone();
            set
            {
                m_Materials = (Material[])value.Clone();
                _instanced = new bool[value.Length];
            }
        }

        /// <summary>The renderer's own copies of its materials, made on first access, as in Unity.</summary>
        public Material[] materials
        {
            get
            {
                if (_instanced.Length != m_Materials.Length) Array.Resize(ref _instanced, m_Materials.Length);
                for (int i = 0; i < m_Materials.Length; i++)
                {
                    if (_instanced[i] || m_Materials[i] == null) continue;
                    m_Materials[i] = new Material(m_Materials[i]) { name = m_Materials[i].name + " (Instance)" };
                    _instanced[i] = true;
                }
                return (Material[])m_Materials.Clone();
            }
            set => sharedMaterials = value;
        }

        public Material material
        {
            get => materials.FirstOrDefault();
            set => sharedMaterial = value;
        }
    }

    public class MeshRenderer : Renderer { }

    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh { get; set; }
        public SkinQuality quality { get; set; }
        // The box around its mesh in its own space.
        public Bounds localBounds => sharedMesh != null ? sharedMesh.bounds : new Bounds();
    }

    public sealed class ParticleSystemRenderer : Renderer { }

    public enum MotionVectorGenerationMode { Camera, Object, ForceNoMotion }

    public enum SkinQuality { Auto, Bone1, Bone2, Bone4 }

    public sealed class LineRenderer : Renderer
    {
        // A new line runs from its origin one unit ahead, as Unity's.
        Vector3[] m_Positions = { Vector3.zero, Vector3.forward };
        Gradient m_ColorGradient = new Gradient();

        public bool useWorldSpace { get; set; } = true;
        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;

        // A copy each way, as Unity's.
        public Gradient colorGradient
        {
            get => Copy(m_ColorGradient);
            set => m_ColorGradient = Copy(value);
        }

        static Gradient Copy(Gradient source)
        {
            var copy = new Gradient();
            copy.SetKeys(source.colorKeys, source.alphaKeys);
            return copy;
        }

        public int positionCount
        {
            get => m_Positions.Length;
            set => Array.Resize(ref m_Positions, value);
        }

        [Obsolete("Use positionCount instead.")]
        public void SetVertexCount(int count) => positionCount = count;
        public void SetPosition(int index, Vector3 position) => m_Positions[index] = position;
        public Vector3 GetPosition(int index) => m_Positions[index];
    }

    public sealed class TrailRenderer : Renderer
    {
        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;
    }
}

// Stand-in for UnityEngine.Mesh and MeshFilter: geometry is kept as set (the getters return copies, as in Unity); nothing is uploaded or drawn.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public sealed class Mesh : Object
    {
        Vector3[] _vertices = new Vector3[0], _normals = new Vector3[0];
        Vector4[] _tangents = new Vector4[0];
        Color[] _colors = new Color[0];
        Vector2[][] _uvs = new Vector2[8][];
        int[][] _indices = { new int[0] };

        public int vertexCount => _vertices.Length;
        public Bounds bounds { get; set; }
        public Vector3[] vertices { get => (Vector3[])_vertices.Clone(); set => _vertices = (Vector3[])value.Clone(); }
        public Vector3[] normals { get => (Vector3[])_normals.Clone(); set => _normals = (Vector3[])value.Clone(); }
        public Vector4[] tangents { get => (Vector4[])_tangents.Clone(); set => _tangents = (Vector4[])value.Clone(); }
        public Color[] colors { get => (Color[])_colors.Clone(); set => _colors = (Color[])value.Clone(); }
        public Vector2[] uv { get => GetUVs(0); set => SetUVs(0, value.ToList()); }
        public Vector2[] uv2 { get => GetUVs(1); set => SetUVs(1, value.ToList()); }
        public int[] triangles { get => GetTriangles(0); set => SetTriangles(value, 0); }

        public void MarkDynamic() { }
        /// <summary>
        /// Both methods are empty here, so the mesh stays readable after UploadMeshData(true).
        /// Unity rejects reads of the vertex data once the mesh is marked no longer readable.
        /// </summary>
        public void UploadMeshData(bool markNoLongerReadable) { }

        public void Clear()
        {
            _vertices = new Vector3[0];
            _normals = new Vector3[0];
            _tangents = new Vector4[0];
            _colors = new Color[0];
            _uvs = new Vector2[8][];
            _indices = new[] { new int[0] };
        }

        public void RecalculateBounds()
        {
            if (_vertices.Length == 0) { bounds = new Bounds(); return; }
            var b = new Bounds(_vertices[0], Vector3.zero);
            foreach (var v in _vertices) b.Encapsulate(v);
            bounds = b;
        }

        public void SetVertices(List<Vector3> inVertices) => _vertices = inVertices.ToArray();
        public void SetColors(List<Color> inColors) => _colors = inColors.ToArray();
        // The channel and submesh tables are replaced, never written into, so an instantiated copy stays apart.
        public void SetUVs(int channel, List<Vector2> uvs)
        {
            _uvs = (Vector2[][])_uvs.Clone();
            _uvs[channel] = uvs.ToArray();
        }
        public void GetUVs(int channel, List<Vector2> uvs) { uvs.Clear(); uvs.AddRange(GetUVs(channel)); }
        Vector2[] GetUVs(int channel) => (Vector2[])(_uvs[channel] ?? new Vector2[0]).Clone();

        /// <summary>
        /// This method ignores the topology argument, grows the submesh table for an index past its
        /// end, and never recalculates bounds. Unity keeps the topology, reports an error for a
        /// submesh beyond subMeshCount, and recalculates bounds by default.
        /// </summary>
        public void SetIndices(int[] indices, MeshTopology topology, int submesh)
        {
            _indices = (int[][])_indices.Clone();
            if (submesh >= _indices.Length) System.Array.Resize(ref _indices, submesh + 1);
            _indices[submesh] = (int[])indices.Clone();
        }
        public void SetTriangles(int[] triangles, int submesh) => SetIndices(triangles, MeshTopology.Triangles, submesh);
        public void SetTriangles(List<int> triangles, int submesh) => SetIndices(triangles.ToArray(), MeshTopology.Triangles, submesh);
        public int[] GetIndices(int submesh) => (int[])(_indices.ElementAtOrDefault(submesh) ?? new int[0]).Clone();
        public int[] GetTriangles(int submesh) => GetIndices(submesh);
        public void GetIndices(List<int> indices, int submesh) { indices.Clear(); indices.AddRange(GetIndices(submesh)); }
        public void GetTriangles(List<int> triangles, int submesh) => GetIndices(triangles, submesh);
    }

    public enum MeshTopology { Triangles = 0, Quads = 2, Lines = 3, LineStrip = 4, Points = 5 }

    public sealed class MeshFilter : Component
    {
        Mesh _mesh;
        bool _instanced;

        public Mesh sharedMesh { get => _mesh; set { _mesh = value; _instanced = false; } }

        /// <summary>The filter's own copy of its mesh, made on first access, as in Unity.</summary>
        public Mesh mesh
        {
            get
            {
                // The copy gets Instantiate's "(Clone)" suffix on its name. Unity names a filter's
                // mesh instance by appending " Instance" instead.
                if (!_instanced && _mesh != null) _mesh = Instantiate(_mesh);
                _instanced = _mesh != null;
                return _mesh;
            }
            set => sharedMesh = value;
        }
    }
}

using System.Collections.Generic;
using UnityEngine;

namespace AlteDex
{
    /// <summary>
    /// Combines the model's meshes on Start, to save draw calls. Meshes are combined only with their siblings, so parts
    /// that move (yaw, pitch) keep moving with their own meshes; each combined mesh goes on a new child of that parent and
    /// the source renderers are switched off.
    /// </summary>
    public class PestelMeshCombiner : MonoBehaviour
    {
        // Combine a mesh only with meshes of the same material; otherwise every sibling mesh takes the first one's.
        public bool UseOnlyMeshesWithSameMaterial;
        // The object's own mesh joins its children's.
        public bool IncludeThisTransformToCombine;

        private void Start()
        {
            var groups = new Dictionary<KeyValuePair<Transform, Material>, List<MeshFilter>>();
            foreach (var filter in GetComponentsInChildren<MeshFilter>())
            {
                var meshRenderer = filter.GetComponent<MeshRenderer>();
                if (filter.sharedMesh == null || meshRenderer == null || !meshRenderer.enabled)
                    continue;
                if (filter.transform == transform && !IncludeThisTransformToCombine)
                    continue;
                var owner = filter.transform == transform ? transform : filter.transform.parent;
                var key = new KeyValuePair<Transform, Material>(owner, UseOnlyMeshesWithSameMaterial ? meshRenderer.sharedMaterial : null);
                if (!groups.ContainsKey(key))
                    groups[key] = new List<MeshFilter>();
                groups[key].Add(filter);
            }

            foreach (var group in groups)
            {
                if (group.Value.Count > 1)
                    Combine(group.Key.Key, group.Value);
            }
        }

        private static void Combine(Transform owner, List<MeshFilter> filters)
        {
            var vertices = new List<Vector3>();
            var uvs = new List<Vector2>();
            var triangles = new List<int>();
            foreach (var filter in filters)
            {
                var mesh = filter.sharedMesh;
                var start = vertices.Count;
                foreach (var vertex in mesh.vertices)
                    vertices.Add(owner.InverseTransformPoint(filter.transform.TransformPoint(vertex)));
                var meshUvs = mesh.uv;
                for (int i = 0; i < mesh.vertexCount; i++)
                    uvs.Add(i < meshUvs.Length ? meshUvs[i] : Vector2.zero);
                foreach (var index in mesh.triangles)
                    triangles.Add(start + index);
                filter.GetComponent<MeshRenderer>().enabled = false;
            }

            var combined = new Mesh { name = "Combined" };
            combined.SetVertices(vertices);
            combined.SetUVs(0, uvs);
            combined.SetTriangles(triangles, 0);
            combined.RecalculateBounds();

            var holder = new GameObject("CombinedMesh");
            holder.transform.SetParent(owner, false);
            holder.AddComponent<MeshFilter>().sharedMesh = combined;
            holder.AddComponent<MeshRenderer>().sharedMaterial = filters[0].GetComponent<MeshRenderer>().sharedMaterial;
        }
    }
}

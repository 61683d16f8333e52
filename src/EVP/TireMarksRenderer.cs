/*
 * Builds tire-mark trails as one dynamic mesh in world space. Callers pass each new contact point
 * to AddMark together with the index it returned last time, which chains the points into trails.
 * Joining a point to the previous one writes a quad into a ring of maxMarks segments. Marks live
 * in a ring twice that size and are addressed by ever-growing indices taken modulo its length.
 * LateUpdate uploads the arrays when anything has changed and fades the oldest part of the segment
 * ring.
 */
using UnityEngine;

namespace EVP
{
	public partial class TireMarksRenderer : MonoBehaviour
	{
		public enum Mode { PressureAndSkid, PressureOnly }

		public Mode mode = Mode.PressureAndSkid;
		public float pressureBoost = 0.0f;
		public int maxMarks = 1024;
		public float minDistance = 0.1f;
		public float groundOffset = 0.02f;
		public float textureOffsetY = 0.05f;
		public float fadeOutRange = 0.5f;
		public Material material;
		[SerializeField] private float widthFactor = 1f;

		private MarkPoint[] m_markPoints;
		private int m_markCount, m_markArraySize, m_segmentCount, m_segmentArraySize;
		private bool m_segmentsUpdated;
		private readonly CommonTools.BiasLerpContext m_biasCtx = new CommonTools.BiasLerpContext();
		private Mesh m_mesh;
		private Vector3[] m_vertices, m_normals;
		private Vector4[] m_tangents;
		private Color[] m_colors;
		private Vector2[] m_uvs;
		private int[] m_triangles;
		private Vector2[] m_values;

		private void OnEnable()
		{
			// Need to clear transform because of big map origin shifting.
			transform.position = Vector3.zero;
			transform.rotation = Quaternion.identity;

			// Use only one MeshFilter for trail.
			var meshFilter = gameObject.GetComponent<MeshFilter>();

			if(meshFilter == null)
			{
				meshFilter = gameObject.AddComponent<MeshFilter>();
			}
				
			var meshRenderer = gameObject.GetComponent<MeshRenderer>();
		
			if(meshRenderer == null)
			{
				meshRenderer = gameObject.AddComponent<MeshRenderer>();
				meshRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
				// The material is assigned only to a renderer created here.
				meshRenderer.material = material;
			}

			// At least 10 marks.
			if(maxMarks < 10)
			{
				maxMarks = 10;
			}
	
			m_markPoints = new MarkPoint[maxMarks * 2];
			for(int i = 0, c = m_markPoints.Length; i<c; ++i)
			{
				m_markPoints[i] = new MarkPoint();
			}

			m_markCount = 0;
			m_markArraySize = m_markPoints.Length;

			m_vertices = new Vector3[maxMarks * 4];
			m_normals = new Vector3[maxMarks * 4];
			m_tangents = new Vector4[maxMarks * 4];
			m_colors = new Color[maxMarks * 4];
			m_uvs = new Vector2[maxMarks * 4];

			m_triangles = new int[maxMarks * 6];
			m_values = new Vector2[maxMarks];

			m_segmentCount = 0;
			m_segmentArraySize = maxMarks;
			m_segmentsUpdated = false;

			// Triangles and UVs never change after this. Each quad gets triangles (0,2,1) and
			// (2,3,1), u spans the width from 0 to 1, and v runs from textureOffsetY to 1 -
			// textureOffsetY.
			for(int i = 0; i < m_segmentArraySize; ++i)
			{
				m_uvs[i * 4] = new Vector2(0.0f, textureOffsetY); 
				m_uvs[i * 4 + 1] = new Vector2(1.0f, textureOffsetY); 
				m_uvs[i * 4 + 2] = new Vector2(0.0f, 1.0f - textureOffsetY); 
				m_uvs[i * 4 + 3] = new Vector2(1.0f, 1.0f - textureOffsetY); 

				m_triangles[i * 6] = i * 4;
				m_triangles[i * 6 + 2] = i * 4 + 1;
				m_triangles[i * 6 + 1] = i * 4 + 2;

				m_triangles[i * 6 + 3] = i * 4 + 2;
				m_triangles[i * 6 + 5] = i * 4 + 1;
				m_triangles[i * 6 + 4] = i * 4 + 3;
			}

			m_mesh = new Mesh();
			m_mesh.MarkDynamic();
			m_mesh.vertices = m_vertices;
			m_mesh.normals = m_normals;
			m_mesh.tangents = m_tangents;
			m_mesh.colors = m_colors;
			m_mesh.triangles = m_triangles;
			m_mesh.uv = m_uvs;
			m_mesh.RecalculateBounds();
			meshFilter.mesh = m_mesh;
		}

		private void OnValidate()
		{
			if(m_uvs != null)
			{
				for(int i = 0; i < m_uvs.Length / 4; ++i)
				{
					m_uvs[i * 4] = new Vector2(0.0f, textureOffsetY); 
					m_uvs[i * 4 + 1] = new Vector2(1.0f, textureOffsetY); 
					m_uvs[i * 4 + 2] = new Vector2(0.0f, 1.0f - textureOffsetY); 
					m_uvs[i * 4 + 3] = new Vector2(1.0f, 1.0f - textureOffsetY); 
				}
			}

			// Flags the mesh for re-upload in LateUpdate.
			m_segmentsUpdated = true;
		}

		public int AddMark(Vector3 pos, Vector3 normal, float pressureRatio, float skidRatio, float width, int lastIndex)
		{
			if(!isActiveAndEnabled || m_markArraySize == 0)
			{
				return -1;
			}

			width *= widthFactor;

			// Pressure is biased toward 0.5 + pressureBoost/2. Intensity then combines it with
			// skid, or uses it alone, clamped to 0..1. Zero intensity adds no mark and returns -1,
			// which ends the caller's trail.
			pressureRatio = CommonTools.BiasedLerp(pressureRatio, 0.5f + pressureBoost * 0.5f, m_biasCtx);
			var intensity = 0.0f;
			switch(mode)
			{
				case Mode.PressureAndSkid: { intensity = Mathf.Clamp01(pressureRatio * skidRatio); break; }
				case Mode.PressureOnly: { intensity = Mathf.Clamp01(pressureRatio); break; }
			}

			if(intensity <= 0.0f)
			{
				return -1;
			}

			if(intensity > 1.0f)
			{
				intensity = 1.0f;
			}

			var newPos = pos + normal * groundOffset;

			// A point closer than minDistance to the previous mark is dropped and the previous
			// index is returned, so the caller keeps chaining from that mark. With 0.1, the wheel
			// must move 0.1 units before a new mark is added.
			if(lastIndex >= 0 && Vector3.Distance(newPos, m_markPoints[lastIndex % m_markArraySize].pos) < minDistance)
			{
				return lastIndex;
			}

			var mark = m_markPoints[m_markCount % m_markArraySize];
			mark.pos = newPos;
			mark.normal = normal;
			mark.intensity = intensity;
			mark.lastIndex = lastIndex;
			// Links only to a previous mark still in the ring. With 2048 slots and 3000 marks
			// written, lastIndex must exceed 952; otherwise this mark starts a new trail.
			if(lastIndex >= 0 && lastIndex > m_markCount - m_markArraySize)
			{
				var lastMark = m_markPoints[lastIndex % m_markArraySize];
				var dir = mark.pos - lastMark.pos;
				// The tangent lies across the direction of travel on the ground, and each edge
				// sits half the width away: a width of 0.3 gives 0.15 on either side.
				var tangent = Vector3.Cross(dir, normal).normalized;
		
				var delta = 0.5f * width * tangent;

				mark.posl = mark.pos + delta; 
				mark.posr = mark.pos - delta; 
				mark.tangent = new Vector4(tangent.x, tangent.y, tangent.z, 1.0f);

				// A trail's first mark has no edges yet, so it takes the new mark's tangent and
				// edge points.
				if(lastMark.lastIndex < 0)
				{
					lastMark.tangent = mark.tangent;
					lastMark.posl = mark.pos + delta; 
					lastMark.posr = mark.pos - delta; 
				}

				AddSegment(lastMark, mark);
			}
				
			m_markCount++;
			return m_markCount - 1;
		}

		public void Clear()
		{
			if(isActiveAndEnabled)
			{
				m_markCount = 0;
				m_segmentCount = 0;

				// Zeroing the vertices collapses every quad, so nothing shows.
				for(int i = 0, c = m_vertices.Length; i < c; ++i)
				{
					m_vertices[i] = Vector3.zero;
				}

				m_mesh.vertices = m_vertices;
				m_segmentsUpdated = true;
			}
		}

		private void AddSegment(MarkPoint first, MarkPoint second)
		{
			// Segments wrap around the ring, overwriting the oldest quad.
			var index = (m_segmentCount % m_segmentArraySize) * 4;

			m_vertices[index] = first.posl;
			m_vertices[index + 1] = first.posr;
			m_vertices[index + 2] = second.posl;
			m_vertices[index + 3] = second.posr;

			m_normals[index] = first.normal;
			m_normals[index + 1] = first.normal;
			m_normals[index + 2] = second.normal;
			m_normals[index + 3] = second.normal;

			m_tangents[index] = first.tangent;
			m_tangents[index + 1] = first.tangent;
			m_tangents[index + 2] = second.tangent;
			m_tangents[index + 3] = second.tangent;

			m_colors[index].a = first.intensity;
			m_colors[index + 1].a = first.intensity;
			m_colors[index + 2].a = second.intensity; 
			m_colors[index + 3].a = second.intensity; 

			// The raw intensities are kept so LateUpdate can re-fade this quad from them.
			m_values[index / 4] = new Vector2(first.intensity, second.intensity);

			// On the first segment after OnEnable or Clear, all other vertices collapse onto its
			// first vertex, so unused zero quads do not stretch the recalculated bounds out to the
			// origin.
			if(m_segmentCount == 0)
			{
				var firstVertex = m_vertices[0];
				for(int i = 4, c = m_vertices.Length; i < c; ++i)
				{
					m_vertices[i] = firstVertex;
				}
			}

			m_segmentCount++;
			m_segmentsUpdated = true;
		}

        private void LateUpdate()
		{
			if(!m_segmentsUpdated)
			{
				return;
			}
	
			m_segmentsUpdated = false;

			// Sets how many of the oldest segments fade: 1024 slots with a fadeOutRange of 0.5
			// give 512.
			var count = (int)(m_segmentArraySize * fadeOutRange);
			if(count > 0)
			{
				var segmentIndex = m_segmentCount - m_segmentArraySize;
				var segmentIndexOffset = 0;
				// Before the ring fills, the fade keeps its place as if the ring were full. With
				// 600 of 1024 segments written, the start is -424, so segments 0 to 87 fade using
				// steps 424 to 511.
				if(segmentIndex < 0)
				{
					segmentIndexOffset = -segmentIndex;
					segmentIndex = 0;
				}	

				var step = 1.0f / count;

				for(int i = segmentIndexOffset; i < count; ++i)
				{
					var cindex = segmentIndex % m_segmentArraySize;
					var index = cindex * 4;
	
					var delta = i * step;

					// The quad's alpha ramps from step i to step i+1 of the fade. At i = 0 of 512,
					// the near edge is 0 and the far edge is 1/512 of its intensity.
					var firstValue = Mathf.Lerp(0.0f, m_values[cindex].x, delta);
					var secondValue = m_values[cindex].y * (delta + step);

					m_colors[index].a = firstValue;
					m_colors[index + 1].a = firstValue;
					m_colors[index + 2].a = secondValue; 
					m_colors[index + 3].a = secondValue; 
				
					segmentIndex++;
				}
			}

			m_mesh.MarkDynamic();
			m_mesh.vertices = m_vertices;
			m_mesh.normals = m_normals;
			m_mesh.tangents = m_tangents;
			m_mesh.colors = m_colors;
			m_mesh.RecalculateBounds();
		}
	}
}

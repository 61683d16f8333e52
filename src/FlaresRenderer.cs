/*
 * Post-process that draws every FlareProxy as a camera-facing copy of one flare mesh into an
 * intensity buffer, blurs that buffer at low resolution and adds the result onto the camera image.
 * RebuildMesh merges all flares into one dynamic mesh each frame, and rebuilds indices and UVs
 * only when FlareProxy's instance list timestamp changes. OnRenderImage uses that mesh for the
 * intensity draw, and DoBlur uses it again for the blur passes.
 */
using UnityEngine;
using System.Collections.Generic;


public partial class FlaresRenderer : MonoBehaviour
{
	[SerializeField] private Mesh _flareMesh;
	[SerializeField] private Texture _flareTexture;
	[SerializeField] private Material _material;
	[SerializeField] private bool _drawOcclusionBuffer;

	private Mesh _mesh;
	private Material _flareIntensityMaterial;
	private Material _blitAddMaterial;
	/// <summary>
	/// Compared with FlareProxy.InstanceListTimestamp to detect a changed flare list.
	/// </summary>
	private int _instanceListTimestamp = -1;
	private readonly List<Vector3> _vertices = new List<Vector3>();
	private readonly List<Color> _colors = new List<Color>();
	private readonly List<int> _indices = new List<int>();
	private readonly List<int> _triangles = new List<int>();

	void Start ()
	{
		_mesh = new Mesh();
		_mesh.MarkDynamic();

		_flareIntensityMaterial = new Material( Shader.Find("Unlit/FlareBuffer") );

		_blitAddMaterial = new Material( Shader.Find ("Hidden/AdditiveBlit") );
	}

	void OnDestroy()
	{
		Destroy( _flareIntensityMaterial );
		Destroy( _blitAddMaterial );
	}

	void OnRenderImage( RenderTexture src, RenderTexture dest )
	{
		RebuildMesh();
		RenderTexture flareIntensityBuffer = RenderTexture.GetTemporary( src.width, src.height, src.depth, src.format );
		// A fresh colour target is paired with the source depth buffer, and only colour is
		// cleared, so the flare draw can depth-test against the rendered scene.
		Graphics.SetRenderTarget( flareIntensityBuffer.colorBuffer, src.depthBuffer );
		GL.Clear( false, true, new Color( 0f, 0f, 0f, 1f ) );
		_flareIntensityMaterial.SetTexture( "_MainTex", _flareTexture );

		// If the intensity pass can't be set, the frame passes through unchanged and the temporary
		// buffer is still released.
		if(!_flareIntensityMaterial.SetPass(0))
		{
			Graphics.Blit(src, dest);
			RenderTexture.ReleaseTemporary( flareIntensityBuffer );
			return;
		}

		Graphics.DrawMeshNow( _mesh, Matrix4x4.identity );

		//Create Quater Scale copy of source to reduce blur count
		RenderTexture blurSurfaceSrc = RenderTexture.GetTemporary( flareIntensityBuffer.width/4, flareIntensityBuffer.height/4, src.depth, src.format );
		// Example at 1920x1080: the blur source is 480x270 and the blur target 240x135. The two
		// DoBlur calls ping-pong, so the result ends in blurSurfaceSrc.
		RenderTexture blurSurfaceDst = RenderTexture.GetTemporary( blurSurfaceSrc.width/2, blurSurfaceSrc.height/2, src.depth, src.format );

		Graphics.Blit( flareIntensityBuffer, blurSurfaceSrc );

		DoBlur( blurSurfaceSrc, blurSurfaceDst );
		DoBlur( blurSurfaceDst, blurSurfaceSrc );

		// The blurred flares are added into src, which is then copied to dest. The debug option
		// overwrites dest with the blur buffer.
		Graphics.Blit( blurSurfaceSrc, src, _blitAddMaterial );

		Graphics.Blit( src, dest );

		if(_drawOcclusionBuffer)
			Graphics.Blit( blurSurfaceSrc, dest );

		RenderTexture.ReleaseTemporary( flareIntensityBuffer );
		RenderTexture.ReleaseTemporary( blurSurfaceSrc );
		RenderTexture.ReleaseTemporary( blurSurfaceDst );
	}

	/// <summary>
	/// Clears the target and redraws the flare mesh into it with _material, which reads the
	/// previous buffer as _FlareBuffer.
	/// </summary>
	void DoBlur( RenderTexture from, RenderTexture to )
	{
		Graphics.SetRenderTarget( to );

		GL.Clear( true, true, new Color( 0f, 0f, 0f, 1f ) );

		_material.SetTexture( "_FlareBuffer", from );

		_material.SetPass( 0 );

		Graphics.DrawMeshNow( _mesh, Matrix4x4.identity );
	}


	void RebuildMesh()
	{
		List<FlareProxy> flares = FlareProxy.Instances;

		Quaternion cameraRotation = this.transform.rotation;
		Vector3 camForward = -this.transform.forward;

		if(FlareProxy.InstanceListTimestamp != _instanceListTimestamp)
		{
			// Clearing on a list change drops the old indices before SetVertices, so a shorter
			// vertex list never meets indices of removed flares. With no flares the mesh stays
			// empty and the stored timestamp is left unchanged.
			_mesh.Clear();
			if(flares.Count == 0)
				return;
		}

		_vertices.Clear();
		_colors.Clear();

		Vector3[] meshVertices = _flareMesh.vertices;

		for (int j = 0; j < flares.Count; j++)
		{
			float cosc = Mathf.Clamp01( Vector3.Dot( camForward, flares[j].transform.forward ) );
			// Brightness is the square root of the facing cosine: a dot of 0.25 gives 0.5, which
			// halves the colour. Flares facing away clamp to 0.
			cosc = Mathf.Sqrt(cosc);

			for(int i = 0; i < meshVertices.Length; i++)
			{
				_colors.Add( flares[j].GetColor() * cosc );
			}

			if(cosc == 0f)
			{
				// Optimization: If this flare is not seen from current camera position then just create veretexes with 0 intensity to make vertex shader skip them
				for(int i = 0; i < meshVertices.Length; i++)
				{
					_vertices.Add(Vector3.zero);	
				}
				continue;
			}
			Transform flareTransform = flares[j].transform;
			// Each copy sits at the flare's position with the camera's rotation and the flare's
			// local scale, so it faces the camera.
			Matrix4x4 flareMatrix = Matrix4x4.TRS(flareTransform.position, cameraRotation, flareTransform.localScale);
			for(int i = 0; i < meshVertices.Length; i++)
			{
				_vertices.Add(flareMatrix.MultiplyPoint3x4(meshVertices[i]));	
			}
		}
		_mesh.SetVertices(_vertices);
		_mesh.SetColors(_colors);

		if(FlareProxy.InstanceListTimestamp != _instanceListTimestamp)
		{
			_indices.Clear();
			_triangles.Clear();

			_instanceListTimestamp = FlareProxy.InstanceListTimestamp;

			_flareMesh.GetIndices(_indices, 0);

			int indexVertexCount = _indices.Count;

			_flareMesh.GetTriangles(_triangles, 0);

			int trianglesVertexCount = _triangles.Count;


			var uvs = new List<Vector2>();
			_flareMesh.GetUVs(0, uvs);
			
			// The loop starts at 1 because GetIndices and GetTriangles already hold flare 0.
			// Example: a 4-vertex, 6-index quad for three flares adds offsets 4 and 8, giving 18
			// indices and 12 UVs.
			for(int i = 1; i < flares.Count; i++)
			{
				int startIndex = i*_flareMesh.vertexCount;
				for(int j = 0; j < indexVertexCount; j++)
				{
					_indices.Add( _indices[j] + startIndex );
				}

				for(int j = 0; j < trianglesVertexCount; j++)
				{
					_triangles.Add( _triangles[j] + startIndex );
				}

				for(int j = 0; j < _flareMesh.vertexCount; j++)
				{
					uvs.Add(uvs[j]);
				}
			}


			_mesh.SetIndices(_indices.ToArray(), MeshTopology.Triangles, 0);
			_mesh.SetTriangles(_triangles, 0);
			_mesh.SetUVs(0, uvs);
		}

		// Passing false keeps the mesh readable on the CPU for the next frame's rebuild.
		_mesh.UploadMeshData(false);
	}
}

/*
 * Renders registered casters into a depth texture from an orthographic camera on this object, fits
 * that camera each frame to cover the main camera's view, and publishes the texture and matrices
 * as shader globals. The work runs from Camera.onPreRender, only for the camera Update last read
 * from Camera.main. The first such call creates the RG16 target. A flag set by AddRenderer and
 * RemoveRenderer triggers a command buffer rebuild, then the light camera is repositioned and
 * rendered by hand. The nested ShadowOrthoMatrix fits the projection around the main frustum,
 * clipped to the configured near and far distances.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

[ExecuteInEditMode]
public partial class PlanarShadowRenderer : MonoBehaviour
{
	[SerializeField] private int _shadowResolutionX;
	[SerializeField] private int _shadowResolutionY;
	[SerializeField] private float _shadowNearClipPlane;
	[SerializeField] private float _shadowFarClipPlane;

	private readonly List<Renderer> _renderers = new List<Renderer>();
	private readonly ShadowOrthoMatrix _shadowOrthoMatrix = new ShadowOrthoMatrix();
	private Color _farClipPlaneDepth;
	private Material _shadowcasterMaterial;
	private Camera _camera;
	private Camera _targetCamera;
	private RenderTexture _shadowTexture;
	private UnityEngine.Rendering.CommandBuffer _commandBuffer;
	private bool _shouldUpdateCommandBuffer;

	public static PlanarShadowRenderer Instance { get; private set; }

	void Start()
	{
		// 0.999 is encoded into red and green as the clear colour, so texels no caster covers read
		// as nearly the far plane.
		Vector2 farClipDepthConverted = EncodeFloatRG( 0.999f );
		_farClipPlaneDepth = new Color( farClipDepthConverted.x, farClipDepthConverted.y, 0f, 0f );

		_shadowcasterMaterial = new Material(Shader.Find("Unlit/Shadowcaster"));
	}

	void OnEnable()
	{
		PlanarShadowRenderer.Instance = this;

		// Neutral white textures and a zero-scale matrix give shaders defined globals before the
		// first shadow render.
		Shader.SetGlobalTexture("_PlanarShadowTexture", Texture2D.whiteTexture);
		Shader.SetGlobalTexture("_PlanarShadowNoise", Texture2D.whiteTexture);
		Shader.SetGlobalMatrix("_PlanarShadowVPMatrix", Matrix4x4.Scale(Vector3.zero));
		Shader.EnableKeyword("ENABLE_PLANAR_SHADOWS");

		Camera.onPreRender += this.OnCameraPreRender;
	}

	void OnDisable()
	{
		// Clearing _camera makes the next pre-render recreate the texture that is destroyed below.
		if(_camera != null)
			_camera.targetTexture = null;

		_camera = null;

		GameObject.DestroyImmediate(_shadowTexture);

		Shader.SetGlobalTexture("_PlanarShadowTexture", Texture2D.whiteTexture);
		Shader.SetGlobalTexture("_PlanarShadowNoise", Texture2D.whiteTexture);
		Shader.SetGlobalMatrix("_PlanarShadowVPMatrix", Matrix4x4.Scale(Vector3.zero));
		Shader.DisableKeyword("ENABLE_PLANAR_SHADOWS");

		Camera.onPreRender -= this.OnCameraPreRender;
	}

	void OnDestroy()
	{
		GameObject.DestroyImmediate(_shadowcasterMaterial);
		_renderers.Clear();
		Instance = null;
	}

	void Update()
	{
		_targetCamera = Camera.main;
	}

	public void AddRenderer(Renderer renderer)
	{
		_renderers.Add(renderer);

		// The rebuild waits for the next pre-render, so several changes in one frame cost one
		// rebuild. Add allows duplicates; Remove drops only the first match.
		_shouldUpdateCommandBuffer = true;
	}

	public void RemoveRenderer(Renderer renderer)
	{
		_renderers.Remove(renderer);

		_shouldUpdateCommandBuffer = true;
	}

	void OnCameraPreRender( Camera cam )
	{
		if(cam != _targetCamera)
			return;

		if(_camera == null)
		{
			_camera = GetComponent<Camera>();

			// A Camera is needed on this object. Point filtering keeps each texel's two encoded
			// channels from blending with neighbours.
			_shadowTexture = new RenderTexture(_shadowResolutionX, _shadowResolutionY, 16, RenderTextureFormat.RG16 );
			_shadowTexture.hideFlags = HideFlags.DontSave;
			_shadowTexture.filterMode = FilterMode.Point;
			_camera.backgroundColor = _farClipPlaneDepth;
			_camera.targetTexture = _shadowTexture;
			Shader.SetGlobalTexture("_PlanarShadowTexture", _shadowTexture);
		}

		if(_shouldUpdateCommandBuffer)
		{
			_shouldUpdateCommandBuffer = false;

			if(_commandBuffer != null)
			{
				// Every command buffer on the light camera is removed before the new one is
				// attached before forward opaque geometry.
				_camera.RemoveAllCommandBuffers();
				_commandBuffer.Dispose();
			}

			_commandBuffer = GenerateCommandBuffer();
			_camera.AddCommandBuffer(UnityEngine.Rendering.CameraEvent.BeforeForwardOpaque, _commandBuffer);
			Shader.SetGlobalTexture("_PlanarShadowTexture", _shadowTexture);
		}

		_camera.transform.position = _targetCamera.transform.position;

		SetupShadowOrthoMatrix();

		Matrix4x4 orthoProjectMatrix = _shadowOrthoMatrix.CalculateOrthoShadowMatrix();
		// The light camera starts at the main camera's position and then moves by the offset from
		// the fitted box. Its far clip equals the box depth.
		_camera.transform.position += _shadowOrthoMatrix.Offset;

		_camera.farClipPlane = _shadowOrthoMatrix.FarClipPlane;
		_camera.projectionMatrix = orthoProjectMatrix;

		Matrix4x4 gpuProj = GL.GetGPUProjectionMatrix( orthoProjectMatrix, true );
		Matrix4x4 mvp = gpuProj * _camera.transform.worldToLocalMatrix;

		Vector3 projectedPos = mvp.MultiplyPoint( _targetCamera.transform.position );
		projectedPos.z = 0f;

		Matrix4x4 rotateMatrix = Matrix4x4.Rotate(Quaternion.FromToRotation(projectedPos.normalized, Vector3.left));
		// The main camera's projected position is rotated to point along -x and moved to x =
		// -0.95. Example: (0.3, 0.4) has length 0.5 and rotates to (-0.5, 0), and the translation
		// -1 + 0.5 + 0.05 = -0.45 puts it at -0.95.
		Matrix4x4 translateMatrix = Matrix4x4.Translate(new Vector3( -1f - rotateMatrix.MultiplyPoint(projectedPos).x + 0.05f,0f,0f));

		mvp = translateMatrix * rotateMatrix * mvp;

		Shader.SetGlobalMatrix("_PlanarShadowMatrix_VP", mvp);
		Shader.SetGlobalMatrix("_PlanarShadowMatrix_PI", (translateMatrix*rotateMatrix*gpuProj).inverse);
		Shader.SetGlobalMatrix("_PlanarShadowMatrix_V", _camera.transform.worldToLocalMatrix);

		Shader.SetGlobalFloat("_PlanarShadowFarClipPlane", _shadowOrthoMatrix.FarClipPlane);

		// The camera renders here, after the matrices are set, so the shadow texture matches this
		// frame's camera position.
		_camera.Render();
	}

	UnityEngine.Rendering.CommandBuffer GenerateCommandBuffer()
	{
		UnityEngine.Rendering.CommandBuffer result = new UnityEngine.Rendering.CommandBuffer();

		foreach (var r in _renderers)
		{
			result.DrawRenderer(r, _shadowcasterMaterial);
		}

		return result;
	}

	/// <summary>
	/// Splits v into a coarse red part and a 1/255 green part, and x + y/255 gives back v for 0
	/// &lt;= v &lt; 1. Example: 0.5 gives (0.5, 127.5), whose fractions are (0.5, 0.5), so x = 0.5
	/// - 0.5/255 ≈ 0.498.
	/// </summary>
	static Vector2 EncodeFloatRG( float v )
	{
		Vector2 kEncodeMul = new Vector2( 1.0f, 255.0f );
		float kEncodeBit = 1.0f / 255.0f;
		Vector2 enc = kEncodeMul * v;
		enc.x = Frac(enc.x);
		enc.y = Frac(enc.y);
		enc.x -= enc.y * kEncodeBit;
		return enc;
	}

	static float Frac( float value )
	{
		// Truncation keeps the sign: -1.25 gives -0.25.
		return value - (float)Math.Truncate(value);
	}

	void SetupShadowOrthoMatrix()
	{
		_shadowOrthoMatrix.MainCamera = _targetCamera;
		_shadowOrthoMatrix.LightCamera = _camera;
		_shadowOrthoMatrix.ShadowNearClipPlane = _shadowNearClipPlane;
		_shadowOrthoMatrix.ShadowFarClipPlane = _shadowFarClipPlane;
	}

	partial class ShadowOrthoMatrix
	{
		static readonly Vector3[] FrustumPoints;

		public Camera MainCamera;
		public Camera LightCamera;
		public float ShadowNearClipPlane;
		public float ShadowFarClipPlane;
		public float FarClipPlane;
		public Vector3 Offset;

		readonly List<Vector3> _transformedFrustumPoints;

		public ShadowOrthoMatrix()
		{
			_transformedFrustumPoints = new List<Vector3>(8);
		}

		/// <summary>
		/// Maps the ±1 cube corners back to world space through the inverse perspective
		/// view-projection, then into light view space, and takes their bounding box. The ortho x
		/// and y come from the box, and depth spans ±FarClipPlane.
		/// </summary>
		public Matrix4x4 CalculateOrthoShadowMatrix()
		{
			Matrix4x4 frustumMatrix = CalculateFrustumMatrix();

			_transformedFrustumPoints.Clear();

			for( int i = 0; i < FrustumPoints.Length; i++ )
			{
				_transformedFrustumPoints.Add( frustumMatrix.MultiplyPoint( FrustumPoints[i] ) );
			}

			Bounds frustumBounds = this.CalculateFrustumBounds( _transformedFrustumPoints );

			Vector3 frustumBoxMax = frustumBounds.center + frustumBounds.extents;
			Vector3 frustumBoxMin = frustumBounds.center - frustumBounds.extents;

			FarClipPlane = frustumBounds.size.z;
			Offset = LightCamera.transform.forward * -frustumBoxMax.z;

			return Matrix4x4.Ortho( frustumBoxMin.x, frustumBoxMax.x, frustumBoxMin.y, frustumBoxMax.y, -FarClipPlane, FarClipPlane );
		}

		public Matrix4x4 CalculateViewProjectInverse()
		{
			Matrix4x4 projectMatrix = Matrix4x4.Perspective( MainCamera.fieldOfView, MainCamera.aspect, ShadowNearClipPlane, ShadowFarClipPlane );

			return ( projectMatrix * MainCamera.worldToCameraMatrix ).inverse;
		}

		static ShadowOrthoMatrix()
		{
			FrustumPoints = new Vector3[]
			{
				new Vector3(  1,  1,  1 ), new Vector3(  1, -1,  1 ),
				new Vector3(  1,  1, -1 ), new Vector3(  1, -1, -1 ),
				new Vector3( -1,  1,  1 ), new Vector3( -1, -1,  1 ),
				new Vector3( -1,  1, -1 ), new Vector3( -1, -1, -1 ),
			};
		}

		Matrix4x4 CalculateFrustumMatrix()
		{
			Matrix4x4 lightMatrix = LightCamera.worldToCameraMatrix;

			return lightMatrix * CalculateViewProjectInverse();
		}

		Bounds CalculateFrustumBounds( List<Vector3> frustumPoints )
		{
			// A default Bounds starts at the origin with zero size, so the box also contains the
			// light-space origin, where the light camera sits.
			Bounds frustumBounds = new Bounds();

			for( int i = 0; i < frustumPoints.Count; i++ )
			{
				frustumBounds.Encapsulate( frustumPoints[i] );
			}

			return frustumBounds;
		}
	}
}

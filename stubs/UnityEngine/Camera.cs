// Stand-in for UnityEngine.Camera: the real projection math, the main camera by tag, command buffers kept, and a render that
// draws nothing but sends the camera's render messages. The engine renders the enabled cameras by depth after LateUpdate.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public sealed class Camera : Behaviour
    {
        public delegate void CameraCallback(Camera cam);
        public static CameraCallback onPreRender, onPostRender;

        readonly List<(CameraEvent evt, CommandBuffer buffer)> _commandBuffers = new List<(CameraEvent, CommandBuffer)>();
        Matrix4x4? _projection;
        float? _aspect;

        static Camera()
        {
            Engine.Rendering += () =>
            {
                foreach (var cam in allCameras.OrderBy(c => c.depth)) cam.Render();
            };
            Engine.Resetting += () => onPreRender = onPostRender = null;
        }

        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public float depth { get; set; }
        public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);
        public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f, 0f);
        public RenderTexture targetTexture { get; set; }

        public static Camera main => allCameras.FirstOrDefault(c => c.CompareTag("MainCamera"));
        public static Camera current { get; private set; }
        public static Camera[] allCameras => FindObjectsOfType<Camera>().Where(c => c.isActiveAndEnabled).ToArray();

        public Rect pixelRect
        {
            get
            {
                float w = targetTexture != null ? targetTexture.width : Screen.width, h = targetTexture != null ? targetTexture.height : Screen.height;
                return new Rect(rect.x * w, rect.y * h, rect.width * w, rect.height * h);
            }
        }
        public int pixelWidth => (int)pixelRect.width;
        public int pixelHeight => (int)pixelRect.height;

        public float aspect
        {
            get => _aspect ?? (pixelHeight > 0 ? pixelRect.width / pixelRect.height : 1f);
            set => _aspect = value;
        }

        /// <summary>World to camera space: Unity's camera looks down its local −Z, so the view flips z.</summary>
        public Matrix4x4 worldToCameraMatrix =>
            Matrix4x4.Scale(new Vector3(1f, 1f, -1f)) * Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one).inverse;

        public Matrix4x4 projectionMatrix
        {
            get => _projection ?? (orthographic
                ? Matrix4x4.Ortho(-orthographicSize * aspect, orthographicSize * aspect, -orthographicSize, orthographicSize, nearClipPlane, farClipPlane)
                : Matrix4x4.Perspective(fieldOfView, aspect, nearClipPlane, farClipPlane));
            set => _projection = value;
        }
        public void ResetProjectionMatrix() => _projection = null;

        /// <summary>Viewport coordinates (0..1 across the camera's rect) and, in z, the distance in front of the camera.</summary>
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 view = worldToCameraMatrix.MultiplyPoint3x4(position);
            Vector4 clip = projectionMatrix * new Vector4(view.x, view.y, view.z, 1f);
            return new Vector3((clip.x / clip.w + 1f) * 0.5f, (clip.y / clip.w + 1f) * 0.5f, -view.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 v = WorldToViewportPoint(position);
            Rect pixels = pixelRect;
            return new Vector3(pixels.x + v.x * pixels.width, pixels.y + v.y * pixels.height, v.z);
        }

        /// <summary>
        /// The buffer is only stored and listed here, and Render never executes it; Unity runs each
        /// command buffer at its camera event.
        /// </summary>
        public void AddCommandBuffer(CameraEvent evt, CommandBuffer buffer) => _commandBuffers.Add((evt, buffer));
        public void RemoveAllCommandBuffers() => _commandBuffers.Clear();
        public CommandBuffer[] GetCommandBuffers(CameraEvent evt) => _commandBuffers.Where(c => c.evt == evt).Select(c => c.buffer).ToArray();
        public int commandBufferCount => _commandBuffers.Count;

        /// <summary>Renders the camera: OnPreRender and onPreRender, OnPostRender and onPostRender, then the image effects'
        /// OnRenderImage chain into the target texture (null: the screen). Nothing is drawn.</summary>
        public void Render()
        {
            var previous = current;
            current = this;
            var scripts = GetComponents<MonoBehaviour>().Where(b => b.isActiveAndEnabled).ToArray();
            onPreRender?.Invoke(this);
            // Unity also sends OnPreCull ahead of OnPreRender, but this stub sends only
            // OnPreRender and OnPostRender.
            foreach (var b in scripts) Engine.Call(b, "OnPreRender");
            foreach (var b in scripts) Engine.Call(b, "OnPostRender");
            onPostRender?.Invoke(this);
            var effects = scripts.Select(b => b.GetType().GetMethod("OnRenderImage", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                ?.CreateDelegate(typeof(Action<RenderTexture, RenderTexture>), b)).OfType<Action<RenderTexture, RenderTexture>>().ToArray();
            if (effects.Length > 0)
            {
                var source = RenderTexture.GetTemporary(pixelWidth, pixelHeight, 24);
                for (int i = 0; i < effects.Length; i++)
                {
                    var destination = i == effects.Length - 1 ? targetTexture : RenderTexture.GetTemporary(pixelWidth, pixelHeight, 24);
                    effects[i](source, destination);
                    RenderTexture.ReleaseTemporary(source);
                    source = destination;
                }
            }
            current = previous;
        }
    }
}

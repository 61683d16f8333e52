// Stand-in for UnityEngine.Texture, Texture2D and RenderTexture: sizes and settings are kept; nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; }
    }

    public class Texture2D : Texture
    {
        static Texture2D _white;

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        // Nothing is drawn, so the pixels go nowhere.
        public void SetPixels(Color[] colors) { }
        /// <summary>
        /// Does nothing in this stub; Unity uploads the changed pixels to the GPU here.
        /// </summary>
        public void Apply() { }

        public static Texture2D whiteTexture => _white ?? (_white = new Texture2D(4, 4) { name = "UnityWhite" });
    }

    public class RenderTexture : Texture
    {
        static readonly List<RenderTexture> FreeTemporaries = new List<RenderTexture>();

        static RenderTexture() => Engine.Resetting += () => { FreeTemporaries.Clear(); active = null; };

        public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default) { }
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            this.width = width;
            this.height = height;
            this.depth = depth;
            this.format = format;
        }

        public static RenderTexture active { get; set; }
        public int depth { get; set; }
        public RenderTextureFormat format { get; set; }
        public RenderBuffer colorBuffer => new RenderBuffer(this, false);
        public RenderBuffer depthBuffer => new RenderBuffer(this, true);

        /// <summary>A texture from the pool of released temporaries of that description, or a new one.</summary>
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer = 0, RenderTextureFormat format = RenderTextureFormat.Default)
        {
            // A released temporary stays pooled until the engine resets, unlike Unity, which frees
            // temporaries left unused for a few frames.
            var free = FreeTemporaries.Find(t => t.width == width && t.height == height && t.depth == depthBuffer && t.format == format);
            if (free == null) return new RenderTexture(width, height, depthBuffer, format) { name = "TempBuffer" };
            FreeTemporaries.Remove(free);
            return free;
        }

        public static void ReleaseTemporary(RenderTexture temp)
        {
            if (temp != null && !FreeTemporaries.Contains(temp)) FreeTemporaries.Add(temp);
        }
    }

    /// <summary>The colour or depth buffer of a render texture (none for the screen).</summary>
    public struct RenderBuffer
    {
        internal RenderBuffer(RenderTexture texture, bool depth) { this.texture = texture; this.depth = depth; }
        internal readonly RenderTexture texture;
        internal readonly bool depth;
    }

    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum TextureWrapMode { Repeat, Clamp, Mirror, MirrorOnce }
    public enum RenderTextureFormat { ARGB32 = 0, Depth = 1, ARGBHalf = 2, Shadowmap = 3, RGB565 = 4, Default = 7, RGHalf = 13, RG16 = 25 }
}

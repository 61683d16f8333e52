// Stand-in for UnityEngine.Graphics and GL: render targets and blit sources are set as Unity sets them; nothing is drawn.
namespace UnityEngine
{
    public static class Graphics
    {
        public static void SetRenderTarget(RenderTexture rt) => RenderTexture.active = rt;
        public static void SetRenderTarget(RenderBuffer colorBuffer, RenderBuffer depthBuffer) => RenderTexture.active = colorBuffer.texture;

        public static void Blit(Texture source, RenderTexture dest) => RenderTexture.active = dest;

        /// <summary>The material draws the source: Blit passes it in as _MainTex.</summary>
        public static void Blit(Texture source, RenderTexture dest, Material mat)
        {
            mat.mainTexture = source;
            RenderTexture.active = dest;
        }

        public static void DrawMeshNow(Mesh mesh, Matrix4x4 matrix) { }
    }

    public static class GL
    {
        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor) { }

        /// <summary>The platform's form of a projection; this stand-in's device is OpenGL-like, where it is unchanged.</summary>
        public static Matrix4x4 GetGPUProjectionMatrix(Matrix4x4 proj, bool renderIntoTexture) => proj;
    }
}

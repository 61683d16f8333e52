// Stand-in for UnityEngine.Rendering: CommandBuffer keeps the draws recorded into it (nothing is drawn), and the rendering enums.
using System;
using System.Collections.Generic;

namespace UnityEngine.Rendering
{
    public class CommandBuffer : IDisposable
    {
        internal readonly List<(Renderer renderer, Material material)> draws = new List<(Renderer, Material)>();

        /// <summary>
        /// Unity's DrawRenderer also accepts optional submesh index and shader pass arguments; this
        /// stub has no such overload and only records the pair.
        /// </summary>
        public void DrawRenderer(Renderer renderer, Material material) => draws.Add((renderer, material));
        public void Clear() => draws.Clear();
        public void Dispose() => draws.Clear();
    }

    public enum CameraEvent { BeforeDepthTexture, AfterDepthTexture, BeforeDepthNormalsTexture, AfterDepthNormalsTexture, BeforeGBuffer, AfterGBuffer, BeforeLighting, AfterLighting, BeforeFinalPass, AfterFinalPass, BeforeForwardOpaque, AfterForwardOpaque, BeforeImageEffectsOpaque, AfterImageEffectsOpaque, BeforeSkybox, AfterSkybox, BeforeForwardAlpha, AfterForwardAlpha, BeforeImageEffects, AfterImageEffects, AfterEverything }
    public enum ReflectionProbeUsage { Off, BlendProbes, BlendProbesAndSkybox, Simple }
    public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
    public enum LightProbeUsage { Off, BlendProbes, UseProxyVolume, CustomProvided }
    public enum BlendMode { Zero, One, DstColor, SrcColor, OneMinusDstColor, SrcAlpha, OneMinusSrcColor, DstAlpha, OneMinusDstAlpha, SrcAlphaSaturate, OneMinusSrcAlpha }
}

// Stand-in for Edy's Vehicle Physics' CommonTools and MarkPoint: the biased lerp (a bias of 0.5 leaves the value as it
// is, more pulls it up, less down) and a tire mark's point.
using UnityEngine;

namespace EVP
{
    public static class CommonTools
    {
        public class BiasLerpContext
        {
            public float lastBias = -1f;
            public float lastExponent;
        }

        public static float BiasedLerp(float x, float bias, BiasLerpContext context)
        {
            if (bias != context.lastBias)
            {
                context.lastBias = bias;
                context.lastExponent = Mathf.Log(bias) / Mathf.Log(0.5f);
            }
            return Mathf.Pow(x, context.lastExponent);
        }
    }

    public class MarkPoint
    {
        public Vector3 pos, normal, posl, posr;
        public Vector4 tangent;
        public float intensity;
        public int lastIndex;
    }
}

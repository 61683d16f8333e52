namespace LordaraLib.Utils
{
    public static class LayerUtils
    {
        // True when the mask has the layer's bit set; a LayerMask converts to its int mask.
        public static bool IsIntersect(int mask, int layer)
        {
            return (mask & (1 << layer)) != 0;
        }
    }
}

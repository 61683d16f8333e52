using UnityEngine;

namespace LordaraLib.Utils
{
    // SKELETON
    public static class TagRegistry
    {
        public static GameObject GetObjectByTag(string tag) => throw new System.NotImplementedException("SKELETON");
    }
}

// Stand-in for UnityEngine.ScriptableObject: a data asset, which copies of the objects that refer to it share.
namespace UnityEngine
{
    public class ScriptableObject : Object
    {
    }
}

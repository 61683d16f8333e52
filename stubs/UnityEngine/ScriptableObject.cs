// Stand-in for UnityEngine.ScriptableObject: a data asset; an object copied from a prefab keeps the asset it holds.
namespace UnityEngine
{
    public class ScriptableObject : Object
    {
    }
}

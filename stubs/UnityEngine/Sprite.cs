// Stand-in for UnityEngine.Sprite: an image asset; missing art is a blank placeholder.
namespace UnityEngine
{
    public sealed class Sprite : Object
    {
    }
}

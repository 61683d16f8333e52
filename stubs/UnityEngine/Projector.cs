// Stand-in for UnityEngine.Projector: switched on or off, projects nothing.
namespace UnityEngine
{
    public sealed class Projector : Behaviour
    {
    }
}

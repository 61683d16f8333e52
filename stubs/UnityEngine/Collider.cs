// Stand-in for UnityEngine.Collider: a shape the host reports contacts for (SendMessage OnTriggerEnter/Stay/Exit); it detects nothing itself.
namespace UnityEngine
{
    public class Collider : Component
    {
    }
}

// Stand-in for UnityEngine.ISerializationCallbackReceiver: the scene loader, and Instantiate for a copy, calls OnAfterDeserialize
// once it has set an object's serialized fields.
namespace UnityEngine
{
    public interface ISerializationCallbackReceiver
    {
        void OnBeforeSerialize();
        void OnAfterDeserialize();
    }
}

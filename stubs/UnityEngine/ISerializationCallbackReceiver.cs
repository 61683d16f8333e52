// Stand-in for UnityEngine.ISerializationCallbackReceiver: the scene loader calls OnAfterDeserialize once it has set
// an object's serialized fields.
namespace UnityEngine
{
    public interface ISerializationCallbackReceiver
    {
        void OnBeforeSerialize();
        void OnAfterDeserialize();
    }
}

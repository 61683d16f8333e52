/*
 * On start, broadcasts OnSpawned to this object and its children, without needing a receiver.
 */
using UnityEngine;

namespace AlteDex
{
    public class F3DDummyEvent : MonoBehaviour
    {
        void Start()
        {
            BroadcastMessage("OnSpawned", SendMessageOptions.DontRequireReceiver);
        }
    }
}

using UnityEngine;

namespace LordaraLib.SharedLogic.Modules
{
    // The boot's object that runs coroutines for objects that may be hidden or destroyed before they end.
    public class UpdateProvider : MonoBehaviour
    {
    }
}

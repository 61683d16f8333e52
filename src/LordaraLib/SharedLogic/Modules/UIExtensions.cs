/*
 * Static wrapper over SetActiveFast, which skips the call when the state already matches.
 */
using UnityEngine;

namespace LordaraLib.SharedLogic.Modules
{
    public static class UIExtensions
    {
        public static void SetActive(GameObject gameObject, bool active)
        {
            gameObject.SetActiveFast(active);
        }
    }
}

using UnityEngine;

namespace LordaraLib.SharedLogic.Modules
{
    // PlayerPrefs for a type Unity lacks: a bool is kept as the int 1 or 0.
    public static class PlayerPrefsExtended
    {
        public static void SetBool(string key, bool value)
        {
            PlayerPrefs.SetInt(key, value ? 1 : 0);
        }

        public static bool GetBool(string key)
        {
            return PlayerPrefs.GetInt(key, 0) == 1;
        }
    }
}

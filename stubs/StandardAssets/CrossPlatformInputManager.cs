// Stand-in for Unity Standard Assets' CrossPlatformInputManager: the standalone input, its buttons read from Input.
namespace UnityStandardAssets.CrossPlatformInput
{
    public static class CrossPlatformInputManager
    {
        public static bool GetButtonDown(string name) => UnityEngine.Input.GetButtonDown(name);
    }

    // SKELETON
    public class AxisTouchButton
    {
        public static System.Collections.Generic.IDictionary<string, bool> ButtonStates = new System.Collections.Generic.Dictionary<string, bool>();
    }
}

// Stand-in for Unity Standard Assets' CrossPlatformInputManager: the standalone input, its buttons read from Input.
namespace UnityStandardAssets.CrossPlatformInput
{
    public static class CrossPlatformInputManager
    {
        public static bool GetButtonDown(string name) => UnityEngine.Input.GetButtonDown(name);
    }
}

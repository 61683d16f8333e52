// Stand-in for Unity's on-screen keyboard: this device has none, so none is ever open; a test's own keyboard is done when it says so.
namespace UnityEngine
{
    public class TouchScreenKeyboard
    {
        public bool done { get; set; }
    }
}

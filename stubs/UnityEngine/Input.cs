// Stand-in for UnityEngine.Input: a keyboard, mouse, axes and touches that the host feeds with SetKey, SetMousePosition,
// SetAxis and SetTouchCount, and the input manager's buttons on their keys.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class Input
    {
        static readonly HashSet<KeyCode> Held = new HashSet<KeyCode>(), Before = new HashSet<KeyCode>();
        static readonly Dictionary<string, float> Axes = new Dictionary<string, float>();
        // The project's input manager, as Unity's default has it.
        static readonly Dictionary<string, KeyCode[]> Buttons = new Dictionary<string, KeyCode[]> { ["Fire2"] = new[] { KeyCode.LeftAlt, KeyCode.Mouse1 } };

        public static Vector3 mousePosition { get; private set; }
        public static int touchCount { get; private set; }
        public static bool anyKey => Held.Count > 0;
        public static bool anyKeyDown => Held.Any(k => !Before.Contains(k));

        public static bool GetKey(KeyCode key) => Held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => Held.Contains(key) && !Before.Contains(key);
        public static bool GetKeyUp(KeyCode key) => !Held.Contains(key) && Before.Contains(key);
        public static bool GetButtonDown(string buttonName) => Buttons[buttonName].Any(GetKeyDown);
        public static float GetAxis(string axisName) => Axes.TryGetValue(axisName, out var value) ? value : 0f;
        public static bool GetMouseButton(int button) => GetKey(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonDown(int button) => GetKeyDown(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonUp(int button) => GetKeyUp(KeyCode.Mouse0 + button);

        /// <summary>The host presses (true) or releases (false) a key; it reads as down in the next frame.</summary>
        public static void SetKey(KeyCode key, bool pressed)
        {
            if (pressed) Held.Add(key);
            else Held.Remove(key);
        }

        public static void SetMousePosition(Vector3 position) => mousePosition = position;
        public static void SetAxis(string axisName, float value) => Axes[axisName] = value;
        /// <summary>The host puts fingers on the screen (0 by default).</summary>
        public static void SetTouchCount(int count) => touchCount = count;

        internal static void EndFrame()
        {
            Before.Clear();
            Before.UnionWith(Held);
        }

        internal static void Reset()
        {
            Held.Clear();
            Before.Clear();
            Axes.Clear();
            mousePosition = Vector3.zero;
            touchCount = 0;
        }
    }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
        Mouse0 = 323, Mouse1, Mouse2, Mouse3, Mouse4, Mouse5, Mouse6
    }
}

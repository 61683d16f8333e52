// Stand-in for Unity's immediate-mode GUI (GUI, GUILayout, GUISkin, GUIStyle): the engine calls OnGUI once a frame, and the labels
// drawn in that pass are kept, each with its rectangle (a layout label with its area's), in place of the screen. A layout button
// is drawn as its label, and is clicked in the pass after the host names it in Clicked.
using System.Collections.Generic;

namespace UnityEngine
{
    public class GUIStyleState
    {
        public Texture2D background { get; set; }
    }

    public class GUIStyle
    {
        public GUIStyle() { }
        public GUIStyle(string styleName) { }

        public GUIStyleState normal { get; } = new GUIStyleState();
        public int fontSize { get; set; }
    }

    public class GUISkin : Object
    {
        public GUIStyle box { get; set; } = new GUIStyle();
        public GUIStyle[] customStyles { get; set; } = new GUIStyle[0];
    }

    public class GUILayoutOption { }

    public static class GUI
    {
        static GUISkin _skin;

        static GUI() => Engine.Resetting += () =>
        {
            _skin = null;
            color = Color.white;
            GUILayout.Clicked = null;
        };

        internal static readonly List<(Rect position, string text)> Labels = new List<(Rect, string)>();

        public static GUISkin skin { get => _skin ?? (_skin = new GUISkin()); set => _skin = value; }
        public static Color color { get; set; } = Color.white;

        public static void Label(Rect position, string text) => Labels.Add((position, text));
    }

    public static class GUILayout
    {
        static Rect _area;

        public static void BeginArea(Rect screenRect, GUIStyle style) => _area = screenRect;
        public static void EndArea() => _area = new Rect(0, 0, Screen.width, Screen.height);
        public static void Label(string text, params GUILayoutOption[] options) => GUI.Labels.Add((_area, text));
        public static void Label(string text, GUIStyle style, params GUILayoutOption[] options) => GUI.Labels.Add((_area, text));
        public static void BeginHorizontal(params GUILayoutOption[] options) { }
        public static void BeginHorizontal(GUIStyle style, params GUILayoutOption[] options) { }
        public static void EndHorizontal() { }
        public static void Space(float pixels) { }

        // The button the user clicks next.
        internal static string Clicked;

        public static bool Button(string text, params GUILayoutOption[] options)
        {
            GUI.Labels.Add((_area, text));
            if (Clicked != text) return false;
            Clicked = null;
            return true;
        }
    }
}

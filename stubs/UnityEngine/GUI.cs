// Stand-in for Unity's immediate-mode GUI (GUI, GUILayout, GUISkin, GUIStyle): the engine calls OnGUI once a frame, and the labels
// drawn in that pass are kept, each with its rectangle (a layout label with its area's), in place of the screen.
using System.Collections.Generic;

namespace UnityEngine
{
    public class GUIStyle { }

    public class GUISkin : Object
    {
        public GUIStyle box { get; set; } = new GUIStyle();
        public GUIStyle[] customStyles { get; set; } = new GUIStyle[0];
    }

    public class GUILayoutOption { }

    public static class GUI
    {
        static GUISkin _skin;

        static GUI() => Engine.Resetting += () => _skin = null;

        internal static readonly List<(Rect position, string text)> Labels = new List<(Rect, string)>();

        public static GUISkin skin { get => _skin ?? (_skin = new GUISkin()); set => _skin = value; }

        public static void Label(Rect position, string text) => Labels.Add((position, text));
    }

    public static class GUILayout
    {
        static Rect _area;

        public static void BeginArea(Rect screenRect, GUIStyle style) => _area = screenRect;
        public static void EndArea() => _area = new Rect(0, 0, Screen.width, Screen.height);
        public static void Label(string text, params GUILayoutOption[] options) => GUI.Labels.Add((_area, text));
        public static void Label(string text, GUIStyle style, params GUILayoutOption[] options) => GUI.Labels.Add((_area, text));
    }
}

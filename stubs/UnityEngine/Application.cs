// Stand-in for UnityEngine.Application: the player's platform, paths and Quit.
using System;
using System.IO;

namespace UnityEngine
{
    public static class Application
    {
        public static event Action quitting;

        /// <summary>The device the player runs on; the host sets it (a stand-in device is fed, not detected).</summary>
        public static RuntimePlatform platform { get; set; }
        public static bool isEditor => false;
        public static bool isPlaying => true;
        public static string dataPath => Path.Combine(AppContext.BaseDirectory, "Data");
        public static string persistentDataPath => Path.Combine(Path.GetTempPath(), "player-data");
        public static SystemLanguage systemLanguage { get; set; }
        public static int targetFrameRate { get; set; } = -1;

        public static void Quit() => quitting?.Invoke();

        /// <summary>The last address the player asked the device to open; the stand-in device opens nothing.</summary>
        public static string openedURL { get; private set; }
        public static void OpenURL(string url)
        {
            openedURL = url;
            Debug.Log("Application.OpenURL: " + url);
        }

        internal static void Reset()
        {
            platform = RuntimePlatform.LinuxPlayer;
            systemLanguage = SystemLanguage.English;
            targetFrameRate = -1;
            quitting = null;
            openedURL = null;
        }
    }

    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17 }

    public enum SystemLanguage { Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian, Faroese, Finnish, French, German, Greek, Hebrew, Hungarian, Icelandic, Indonesian, Italian, Japanese, Korean, Latvian, Lithuanian, Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian, Spanish, Swedish, Thai, Turkish, Ukrainian, Vietnamese, ChineseSimplified, ChineseTraditional, Unknown }
}

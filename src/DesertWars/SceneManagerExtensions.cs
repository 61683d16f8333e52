using UnityEngine.SceneManagement;

namespace DesertWars
{
    // The loaded scene as the scripts ask about it.
    public static class SceneManagerExtensions
    {
        public static bool IsInMainMenu => SceneManager.GetActiveScene().name == "Main";
        public static string CurrentSceneName => SceneManager.GetActiveScene().name;
    }
}

namespace LordaraLib.SharedLogic.Modules
{
    // The version of this build of the game: "major.minor.build".
    public static class BuildVersionHelper
    {
        public static string GetBuildVersion()
        {
            return typeof(BuildVersionHelper).Assembly.GetName().Version.ToString(3);
        }
    }
}

namespace DesertWars
{
    // Whether this build is the genuine package, which alone may play with others. Nothing on this machine can prove it, so it
    // answers no; only a test's own call may say the package is genuine.
    public static class APKIntegrityChecker
    {
        internal static bool IsGenuine;

        public static bool CanPlayWithOthers() => IsGenuine;
    }
}

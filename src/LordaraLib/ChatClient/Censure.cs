namespace LordaraLib.ChatClient
{
    // SKELETON (P17 chat lane fills it)
    public static class Censure
    {
        public static bool IsMatches(string text) => throw new System.NotImplementedException();
    }
}

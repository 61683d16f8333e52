namespace DesertWars
{
    // The battle's rules: team deathmatch, grab points, survival against bot waves, the tutorial and the debug scene.
    public enum GameMode
    {
        TeamDeathmatch,
        GrabPoints,
        Survival,
        TutorialMission,
        DebugScene
    }
}

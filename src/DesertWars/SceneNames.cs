namespace DesertWars
{
    // The battle levels: Scenes rotate for every player by the clock, NoobScenes by a new player's wins.
    public static class SceneNames
    {
        public static readonly string[] Scenes = { "Desert_Cosmodrome" };
        public static readonly string[] NoobScenes = { "Desert_Cosmodrome" };
    }
}

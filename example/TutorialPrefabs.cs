// The tutorial mission as the battle level and the canvas hold it: its hints' and victory screens' prefabs, and the tutorial's own
// object, off until the game mode picker turns it on, with its connection, its rings, slopes, spawn points and the bot's entrance.
using System.Linq;
using DesertWars;
using UnityEngine;
using static BootScene;

public static class TutorialPrefabs
{
    // One hint panel per step (seven: accelerate, steer left, drive on, the enemy, its entrance, the target, the kill), hidden,
    // and the pointer at the taught button.
    public static GameObject TutorialMissionHud()
    {
        var prefab = ScreenPrefab<TutorialMissionHud>("_pointer", typeof(RectTransform));
        Set(prefab.GetComponent<TutorialMissionHud>(), "_steps", Enumerable.Range(0, 7).Select(i => Child("Step" + i, prefab.transform)).ToArray());
        foreach (Transform part in prefab.transform) part.gameObject.SetActive(false);
        return prefab;
    }

    public static GameObject VictoryScreen() => ScreenPrefab<VictoryScreen>();

    // Three rings ahead of the player's start, each over its slope's trigger area, two bubbles, and the bot 30 m ahead facing the
    // player, with its entrance (a clip of 2 s).
    public static TutorialGameMode Tutorial()
    {
        var go = new GameObject("TutorialMission");
        go.SetActive(false);
        go.AddComponent<ConnectAndJoinTutorial>();
        var tutorial = go.AddComponent<TutorialGameMode>();
        Set(tutorial, "bubbles", new[] { Child("Bubble0", go.transform), Child("Bubble1", go.transform) });
        Set(tutorial, "waypointsPath", Path("Waypoints", go.transform, new Vector3(4f, 4f, 1f)));
        Set(tutorial, "inclinationPath", Path("Inclinations", go.transform, new Vector3(20f, 10f, 20f)));
        Set(tutorial, "playerStawnPoint", Point("PlayerSpawn", go.transform, Vector3.zero, 0f));
        Set(tutorial, "botStawnPoint", Point("BotSpawn", go.transform, new Vector3(0f, 0f, 30f), 180f));
        var clip = new AnimationClip();
        Set(clip, "m_Length", 2f);
        Set(tutorial, "botCubePickup", clip);
        return tutorial;
    }

    static Transform Path(string name, Transform parent, Vector3 size)
    {
        var path = Child(name, parent).transform;
        for (int i = 0; i < 3; i++)
        {
            var box = Point(name + i, path, new Vector3(-10f * i, 0f, 20f + 20f * i), 0f).gameObject.AddComponent<BoxCollider>();
            box.isTrigger = true;
            box.size = size;
            box.gameObject.AddComponent<Trigger>();
        }
        return path;
    }

    static Transform Point(string name, Transform parent, Vector3 position, float yaw)
    {
        var point = Child(name, parent).transform;
        point.position = position;
        point.rotation = Quaternion.Euler(0f, yaw, 0f);
        return point;
    }
}

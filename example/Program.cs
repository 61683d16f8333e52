// The start: plays Unity's part for the boot scene. It creates the scene's objects as the scene file holds them,
// loads it as build scene 0, steps frames and prints the log; Escape quits, as on the device.
using DesertWars;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

public static class BootScene
{
    public const string Name = "Boot";

    public static void Build()
    {
        new GameObject("Initializer", typeof(Initializer));
        new GameObject("ScatterRoot", typeof(ScatterRoot));
        new GameObject("QuitOnEscapeOrBack", typeof(QuitOnEscapeOrBack));
        new GameObject("EventSystem", typeof(EventSystem));
    }

    public static void Load()
    {
        Engine.RegisterScene(Name, Build);
        SceneManager.LoadScene(0);
        Engine.Step(0f);
    }
}

public static class Program
{
    public static void Main()
    {
        bool quit = false;
        Application.quitting += () => quit = true;
        BootScene.Load();
        Debug.Log("Scene loaded: " + SceneManager.GetActiveScene().name + ", " + Object.FindObjectsOfType<MonoBehaviour>().Length + " scripts running");
        for (int frame = 1; frame <= 120 && !quit; frame++)
        {
            Input.SetKey(KeyCode.Escape, frame == 120);
            Engine.Step(1f / 60f);
        }
        Debug.Log("Quit after " + Time.frameCount + " frames, " + Time.time.ToString("0.00") + " s");
    }
}

/*
 * Checks small scene helpers by simulating keys with Input.SetKey and scenes with
 * Engine.RegisterScene, running frames with Engine.Step and then reading transforms,
 * Time.timeScale, the active scene or what remains in the hierarchy. The tests cover movement that
 * wraps around, a rotation about local axes, static lists reset on load, key-driven quitting,
 * reloads and time scaling, and the objects the boot scene creates.
 */
using AlteDex;
using DesertWars;
using EVP;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class FoundationTests : SceneTest
{
    [Fact]
    public void NebulaDriftsTowardMinusZAndWrapsPastTheEnd()
    {
        var nebula = Make<F3DNebula>("Nebula");
        Engine.Step(0.01f);
        // One 0.01 s frame moves the nebula 40 m, which is 4000 m/s toward -z.
        Assert.Equal(-40f, nebula.transform.position.z, 3);

        nebula.transform.position = new Vector3(0, 0, -9140);
        Engine.Step(0.01f);
        // Past the end, at -9140 less 40, the nebula is moved to 9150 and given a fresh uniform
        // scale between 200 and 799 on x and z.
        Assert.Equal(9150f, nebula.transform.position.z);
        Assert.InRange(nebula.transform.localScale.x, 200f, 799f);
        Assert.Equal(nebula.transform.localScale.x, nebula.transform.localScale.z);
    }

    [Fact]
    public void TurnTableSpinsAboutLocalYAtSpeed()
    {
        var table = Make<F3DTurnTable>("TurnTable", "speed", 90f);
        table.transform.rotation = Quaternion.Euler(90, 0, 0);
        Engine.Step(0.5f);
        // The spin is about local y: 90°/s over 0.5 s gives 45°, applied after the 90° tilt.
        Assert.True(Quaternion.Angle(Quaternion.Euler(90, 0, 0) * Quaternion.Euler(0, 45, 0), table.transform.rotation) < 0.01f);
    }

    [Fact]
    public void ScatterRootEmptiesTheScatteredListOnLoad()
    {
        ScatterRoot.scatteredObjects.Add(new GameObject("Rock"));
        Make<ScatterRoot>("ScatterRoot");
        Assert.Empty(ScatterRoot.scatteredObjects);
    }

    [Fact]
    public void EscapeQuits()
    {
        int quits = 0;
        Application.quitting += () => quits++;
        Make<QuitOnEscapeOrBack>("Quit");
        Engine.Step(0.1f);
        Assert.Equal(0, quits);
        Input.SetKey(KeyCode.Escape, true);
        // The quit event fires once, two frames after the key is held.
        Engine.Step(0.1f);
        Engine.Step(0.1f);
        Assert.Equal(1, quits);
    }

    [Fact]
    public void SceneToolsResetKeyReloadsSceneZero()
    {
        int builds = 0;
        Engine.RegisterScene("Demo", () => builds++);
        Make<SceneTools>("Tools");
        Input.SetKey(KeyCode.R, true);
        Engine.Step(0.1f);
        // The reset rebuilds the registered scene once, and the tools vanish with the old scene.
        Assert.Equal(("Demo", 1), (SceneManager.GetActiveScene().name, builds));
        Assert.Null(Object.FindObjectOfType<SceneTools>());
    }

    [Fact]
    public void SceneToolsTimeKeyTogglesSlowTimeEveryFrame()
    {
        Make<SceneTools>("Tools");
        Input.SetKey(KeyCode.T, true);
        Engine.Step(0.1f);
        Assert.Equal(0.3f, Time.timeScale);

        Time.timeScale = 2f;
        Engine.Step(0.1f);
        // While T is held, the scale is forced to 0.3 every frame, even after it has been set to
        // 2.
        Assert.Equal(0.3f, Time.timeScale);

        Input.SetKey(KeyCode.T, false);
        Engine.Step(0.1f);
        Input.SetKey(KeyCode.T, true);
        Engine.Step(0.1f);
        // Releasing T and pressing it again toggles the scale back to 1.
        Assert.Equal(1f, Time.timeScale);
    }

    [Fact]
    public void RemoveChildrenOnAwakeDestroysEveryChildAtTheEndOfTheFrame()
    {
        var parent = new GameObject("Placeholder");
        // The parent stays inactive while its children are added, so the component's Awake runs
        // only on activation.
        parent.SetActive(false);
        for (int i = 0; i < 3; i++) new GameObject("Child" + i).transform.SetParent(parent.transform);
        parent.AddComponent<RemoveChildrenOnAwake>();
        parent.SetActive(true);
        // The children are still present right after Awake and are gone once the frame ends.
        Assert.Equal(3, parent.transform.childCount);
        Engine.Step(0.1f);
        Assert.Equal(0, parent.transform.childCount);
    }

    [Fact]
    public void BootSceneStartsTheInitializer()
    {
        BootScene.Load();
        Assert.NotNull(Initializer.Instance);
        Assert.Equal(BootScene.Name, SceneManager.GetActiveScene().name);
        Assert.NotNull(Object.FindObjectOfType<QuitOnEscapeOrBack>());
    }
}

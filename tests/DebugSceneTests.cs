/*
 * Drives the debug scene on top of the boot scene and its injected services, then checks it by
 * stepping the engine and reading the log, the network state, the top dialog and the GUI labels.
 * Every test starts with LoadDebugScene, which zeroes gravity and runs four frames before any
 * check. Bots picks a preset by setting GUILayout.Clicked and runs three zero-length frames so the
 * spawned bots exist and can be read. The dialog helpers act on whichever dialog is on top of Gui
 * at the moment they are called.
 */
using System.Linq;
using DesertWars;
using LordaraLib.UI;
using TestPlugins.DesertWars.Protobuff;
using UnityDI;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The debug scene a developer plays: its connection to a room of one, the player's car, the bot presets and the weapon switch,
// and the time the player takes to destroy the bots.
public class DebugSceneTests : SceneTest
{
    /// <summary>
    /// Looks services up in the container that the boot scene fills, so it is only usable after
    /// BootScene.Load.
    /// </summary>
    static T Resolve<T>() => ContainerHolder.Container.Resolve<T>();
    static Gui Gui => Resolve<Gui>();
    /// <summary>
    /// Reads the description text of the dialog currently on top; it fails if no dialog is open.
    /// </summary>
    static string Box => Gui.TopDialog.transform.Find("description").GetComponent<TMPro.TextMeshProUGUI>().text;
    static void Press() => Gui.TopDialog.transform.Find("buttonA").GetComponent<Button>().onClick.Invoke();

    // The debug scene over the boot, with no ground under the cars and so no gravity.
    static ConnectAndJoinDebugScene LoadDebugScene()
    {
        Physics.gravity = Vector3.zero;
        BootScene.Load();
        Resolve<LevelInitializer>().LoadLevel(DebugScene.Name);
        // Four 0.1 s frames let the scene connect and join before its connection component is
        // looked up.
        for (var i = 0; i < 4; i++) Engine.Step(0.1f);
        return Object.FindObjectOfType<ConnectAndJoinDebugScene>();
    }

    // The bots of the preset's button, once their minds are in.
    static CarScript[] Bots(string button)
    {
        GUILayout.Clicked = button;
        // Zero-length frames advance the frame loop without advancing time, so the bots appear
        // without moving.
        for (var i = 0; i < 3; i++) Engine.Step(0f);
        // The bots are sorted by x, which gives indexes 0 and 1 a fixed meaning in the checks.
        return Object.FindObjectsOfType<BotBrain>().Select(brain => brain.GetComponent<CarScript>()).OrderBy(bot => bot.transform.position.x).ToArray();
    }

    [Fact]
    public void DebugSceneConnectsOnceIntoARoomOfOne()
    {
        ConnectAndJoinDebugScene connection = null;
        var log = Log(() => connection = LoadDebugScene());
        // Splitting the log on the connect line and subtracting one counts how often that line
        // appears, so 1 means exactly one connection attempt.
        Assert.Equal((1, "tutorial", (byte)1, true), (log.Split("Let's connect").Length - 1, PhotonNetwork.LastConnection.Value.gameVersion, PhotonNetwork.room.Options.MaxPlayers, connection.started));
    }

    [Fact]
    public void DebugSceneErrorsReconnectOrReloadAndAPauseDropsTheConnection()
    {
        var connection = LoadDebugScene();
        // The client disconnects before the error is raised, so the dialog's button has to
        // reconnect from scratch and end in a room.
        PhotonNetwork.Disconnect();
        connection.OnFailedToConnectToPhoton(DisconnectCause.DisconnectByServerLogic);
        Assert.Equal("Check your internet connection. DisconnectByServerLogic", Box);
        Press();
        Assert.True(PhotonNetwork.inRoom);
        // On iPhone a pause keeps the connection and shows no loading screen, while on Android the
        // same pause drops it.
        Application.platform = RuntimePlatform.IPhonePlayer;
        connection.SendMessage("OnApplicationPause", true);
        Assert.Equal((true, false), (PhotonNetwork.connected, Gui.IsLoading));
        Application.platform = RuntimePlatform.Android;
        connection.SendMessage("OnApplicationPause", true);
        Assert.False(PhotonNetwork.connected);
        // Once the connection has dropped, the button reloads the scene instead of reconnecting.
        Press();
        Assert.True(Gui.IsLoading);
    }


    [Fact]
    public void DebugModeSpawnsThePlayersCarAtItsPointWithTheHudTrimmed()
    {
        LoadDebugScene();
        var car = CarScript.Player;
        var hud = Resolve<HUD>().transform;
        Assert.Equal((GameMode.DebugScene, "Buggy_1", "Vulcan_1", Team.Alpha, new Vector3(0f, 0f, -20f), false), (GameModePicker.GameMode, car._upgradeDef.Id,
            car.WeaponController.WeaponUpgradeDef.Id, car.Team, car.transform.position, car.GetComponent<CarRestoreScript>().enabled));
        Assert.DoesNotContain(new[] { "SkirmishPanel", "GrabPointsPanel", "StatisticButton" }, part => hud.Find(part).gameObject.activeSelf);
    }

    [Fact]
    public void DebugModePresetsRespawnThePlayerAndPlaceStillBotsAndTheWeaponSwitches()
    {
        LoadDebugScene();
        // The player is moved away first so that the preset's respawn back to (0, 0, -20) can be
        // seen.
        CarScript.Player.transform.position = Vector3.zero;
        var bots = Bots("Two bots sideways");
        Assert.Equal((new Vector3(0f, 0f, -20f), 2, 90f, 90f), (CarScript.Player.transform.position, bots.Length, Mathf.Round(bots[0].transform.eulerAngles.y), Mathf.Round(bots[1].transform.eulerAngles.y)));
        Assert.Equal((0.5f * bots[1].damageable.maxHitpoints, "Enemy"), (bots[1].damageable.hitpoints, Resolve<NamesHolderRegistry>().GetUnitName(bots[1].UnitId)));
        Assert.DoesNotContain(bots, bot => bot.GetComponent<VehicleBotInput>().enabled || bot.GetComponent<VehiclePath>().enabled || bot.GetComponentInChildren<TargetSelector>().enabled);
        // A second preset still yields two bots, so the bots from the first preset do not stay
        // alongside the new ones.
        Assert.Equal(2, Bots("Two bots").Length);

        var weapon = CarScript.Player.WeaponController;
        // Shooting is switched on first to show that turning the weapon off also stops the shot.
        weapon.IsShooting = true;
        GUILayout.Clicked = "Weapon: On";
        Engine.Step(0f);
        Assert.Equal((false, false), (weapon.enabled, weapon.IsShooting));
        // The label shows the new state only on the next frame's GUI pass.
        Engine.Step(0f);
        Assert.Contains(GUI.Labels, label => label.text == "Weapon: Off");
    }

    [Fact]
    public void DebugModeTimesTheDestructionFromTheFirstShotWhileABotLives()
    {
        LoadDebugScene();
        var bots = Bots("Two bots");
        // The bot is given a velocity to show that the mode holds bots still: after the frames its
        // velocity is zero again.
        bots[0].GetComponent<Rigidbody>().velocity = Vector3.forward;
        CarScript.Player.WeaponController.IsShooting = true;
        // Three 0.5 s frames with the gun firing bring the timer to 1.50.
        for (var i = 0; i < 3; i++) Engine.Step(0.5f);
        Assert.Equal((Vector3.zero, "1.50"), (bots[0].GetComponent<Rigidbody>().velocity, GUI.Labels.Last().text));
        // Once every bot is dead the timer stops, so a further 0.5 s leaves it at 1.50.
        foreach (var bot in bots) bot.damageable.isAlive = false;
        Engine.Step(0.5f);
        Assert.Equal("1.50", GUI.Labels.Last().text);
    }
}

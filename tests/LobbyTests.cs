/*
 * Loads the battle level or shows the lobby on the boot scene's services. The tests check how
 * GameModePicker activates each mode's objects, how GameModeDependent objects follow the mode, how
 * the lobby lists servers and locks modes by level, and how battle results and upgrades become
 * experience. LoadBattle sets the static mode before loading, so the picker finds it at start.
 * Lobby waits up to five seconds for the server pings and then steps two frames so the lobby shows
 * them. Win registers victories through the shared logic commands, which both the experience
 * module and the lobby's lock read.
 */
using System.Linq;
using System.Threading;
using DesertWars;
using LordaraLib.ClientConfig;
using LordaraLib.SharedLogic.Modules;
using LordaraLib.UI;
using S;
using TMPro;
using UnityDI;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using Command = LordaraLib.SharedLogicClient.SharedLogicCommand;

// The game modes of the battle level, the lobby and the player's experience.
public class LobbyTests : SceneTest
{
    static T Resolve<T>() => ContainerHolder.Container.Resolve<T>();

    static void LoadBattle(GameMode mode)
    {
        GameModePicker.GameMode = mode;
        BootScene.Load();
        // Loaded additively, so the boot scene's services stay. Two zero-length steps let the
        // level start and the picker apply the mode.
        SceneManager.LoadScene(BattleScene.Name, LoadSceneMode.Additive);
        Engine.Step(0f);
        Engine.Step(0f);
    }

    static bool Active(string name) => GameObject.Find(name) != null;

    static LobbyScreen Lobby()
    {
        BootScene.Load();
        Engine.Step(0f);
        var lobby = Resolve<Gui>().Show<LobbyScreen>();
        // SpinUntil gives false after 5000 ms, which fails the test instead of leaving it waiting.
        Assert.True(SpinWait.SpinUntil(() => Resolve<PingServers>().IsResultsReady, 5000));
        Engine.Step(0f);
        Engine.Step(0f);
        return lobby;
    }

    static T Part<T>(LobbyScreen lobby, string name) => lobby.transform.Find(name).GetComponent<T>();

    static void Win(int victories)
    {
        for (int i = 0; i < victories; i++) Command.BattleResultsModule.RegisterResult(new BattleResult { Victory = true }, false);
    }

    [Fact]
    public void PickerActivatesTheSelectedModeAtStartAndOnChange()
    {
        LoadBattle(GameMode.GrabPoints);
        Assert.Equal((true, false, true), (Active("GrabPoints"), Active("TeamDeathmatch"), GameModePicker.IsGameModeSwitched));
        Assert.Equal(GameMode.GrabPoints, GameModePicker.GameModeController.Mode);
        Assert.True(GameModePicker.GameModeController.IsDropItemsAllowed);

        // Setting the static mode only marks a switch as pending. The picker applies it on the
        // next step, turning the old mode's object off and the new one on.
        GameModePicker.GameMode = GameMode.TeamDeathmatch;
        Assert.False(GameModePicker.IsGameModeSwitched);
        Engine.Step(0f);
        Assert.Equal((false, true, true), (Active("GrabPoints"), Active("TeamDeathmatch"), GameModePicker.IsGameModeSwitched));
        GameModePicker.GameMode = GameMode.TutorialMission;
        Engine.Step(0f);
        Assert.Equal((false, true), (Active("TeamDeathmatch"), Active("TutorialMission")));
    }

    [Fact]
    public void PickerWithoutTheModesObjectLeavesNoController()
    {
        LoadBattle(GameMode.DebugScene);
        // DebugScene has no modes object, so the switch completes with no controller.
        Assert.Equal((true, null), (GameModePicker.IsGameModeSwitched, GameModePicker.GameModeController));
    }

    [Fact]
    public void ModeDependentObjectIsShownOnlyInItsModes()
    {
        LoadBattle(GameMode.TeamDeathmatch);
        var deathmatchOnly = BootScene.Add<GameModeDependent>("Barrels", "EnabledInGameModes", new[] { GameMode.TeamDeathmatch });
        var grabPointsOnly = BootScene.Add<GameModeDependent>("Boxes", "EnabledInGameModes", new[] { GameMode.GrabPoints });
        // Objects added after the level started initialize only on the second step after the mode
        // change. They are then shown or hidden by their enabled modes.
        GameModePicker.GameMode = GameMode.GrabPoints;
        Engine.Step(0f);
        Assert.False(grabPointsOnly.Initialized);
        Engine.Step(0f);
        Assert.Equal((false, true, true, true), (deathmatchOnly.gameObject.activeSelf, deathmatchOnly.Initialized, grabPointsOnly.gameObject.activeSelf, grabPointsOnly.Initialized));
    }

    [Fact]
    public void LobbyListsTheServersWithTheirPingsAndPicksOne()
    {
        var lobby = Lobby();
        var server = Resolve<Config>().PhotonServers.Single();
        var ping = Resolve<PingServers>().GetServerResponseTime(server);
        // The label joins the server name, a ping sprite tag and the measured response time. With
        // one configured server it is chosen at once and the server button stays hidden.
        var label = "Local <sprite name=pings_0> " + ping;
        var button = Part<Transform>(lobby, "serversContainer").GetChild(0);
        Assert.Equal(("Local", label, label), (button.name, button.GetComponentInChildren<TextMeshProUGUI>(true).text, Part<TextMeshProUGUI>(lobby, "currentServer").text));
        Assert.Equal((server, false), (PingServers.PhotonServerDescription, Part<Button>(lobby, "serverButton").gameObject.activeSelf));

        // Clearing the choice, opening the list and clicking its only entry chooses the server
        // again and closes the list.
        PingServers.PhotonServerDescription = null;
        Part<Button>(lobby, "chooseServerButton").onClick.Invoke();
        Assert.True(Part<Transform>(lobby, "serversContainer").gameObject.activeSelf);
        button.GetComponent<Button>().onClick.Invoke();
        Assert.Equal((server, false), (PingServers.PhotonServerDescription, Part<Transform>(lobby, "serversContainer").gameObject.activeSelf));
    }

    [Fact]
    public void GrabPointsIsLockedBelowLevel3()
    {
        var lobby = Lobby();
        Assert.Equal((true, false), (Part<Transform>(lobby, "locker").gameObject.activeSelf, Part<Button>(lobby, "grabPointsButton").interactable));
        Assert.Equal(Resolve<LocalizationData>().Format("QuestLevelLock", 3), Part<TextMeshProUGUI>(lobby, "lockerText").text);
        // Four wins reach level 2, which is still locked. The fifth reaches level 3 and unlocks
        // GrabPoints, and the shown lobby updates without being opened again.
        Win(4);
        Assert.Equal(2, Resolve<ExperienceModule>().Level);
        Assert.True(Part<Transform>(lobby, "locker").gameObject.activeSelf);
        Win(1);
        Assert.Equal((false, true), (Part<Transform>(lobby, "locker").gameObject.activeSelf, Part<Button>(lobby, "grabPointsButton").interactable));
    }

    [Fact]
    public void ModeButtonsLoadTheLevelHighlightAndClose()
    {
        var lobby = Lobby();
        // Highlighting GrabPoints and Survival leaves the team deathmatch highlight off.
        lobby.HighLight(GameMode.GrabPoints, true);
        lobby.HighLight(GameMode.Survival, true);
        Assert.Equal((false, true, true), (Part<Transform>(lobby, "highlight_Tdm").gameObject.activeSelf, Part<Transform>(lobby, "highlight_Gp").gameObject.activeSelf,
            Part<Transform>(lobby, "highlight_Surv").gameObject.activeSelf));

        // Each mode's button calls its method on the lobby shown, a copy of the prefab made anew each time.
        foreach (var (button, mode) in new[] { ("survivalButton", GameMode.Survival), ("tdmButton", GameMode.TeamDeathmatch), ("grabPointsButton", GameMode.GrabPoints) })
        {
            lobby = Resolve<Gui>().Show<LobbyScreen>();
            Part<Button>(lobby, button).onClick.Invoke();
            Engine.Step(0f);
            // The comparison with null uses Unity's overloaded equality, which is true once the
            // clicked lobby has been destroyed by the step.
            Assert.Equal((mode, true, true), (GameModePicker.GameMode, Resolve<Gui>().IsLoading, lobby == null));
        }
    }

    [Fact]
    public void ExperienceComesFromBattlesAndUpgradesAndLevelsUp()
    {
        BootScene.Load();
        var experience = Resolve<ExperienceModule>();
        var levels = new System.Collections.Generic.List<int>();
        experience.OnLevelUp.Subscribe(levels.Add);
        Command.BattleResultsModule.RegisterResult(new BattleResult(), false);
        // A lost battle gives 10 experience and leaves the player at level 1 as a noob.
        Assert.Equal((1, 10, 0, true), (experience.Level, experience.Exp, experience.MatchesWon, experience.IsNoob));

        Resolve<MoneyModule>().AddTokens("Buggy", 15);
        Command.UpgradesModule.BuyUpgrade("Buggy_1");
        // Speeding up the upgrade finishes it and adds 20 more, for 30 in all.
        Command.UpgradesModule.SpeedUpUpgrade();
        Assert.Equal(30, experience.Exp);
        Win(4);
        // Four wins give two level-ups, to 3 with experience back at 0, and end the noob state.
        // OnLevelUp reports each new level once, in order.
        Assert.Equal((3, 0, 4, false), (experience.Level, experience.Exp, experience.MatchesWon, experience.IsNoob));
        Assert.Equal(new[] { 2, 3 }, levels);
        Assert.Equal((1130, 2, 130), (experience.TotalCurrentCarRating, experience.Tier, experience.CurrentCarRatingOffset));
    }
}

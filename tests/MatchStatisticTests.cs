/*
 * Enters a battle through EnterBattle, spawns cars and sends scoreboards, then reads the statistic
 * screen's rows by child path. Each side's container, GreenTeam or RedTeam, is searched by row
 * index, and a row's parts by name. Steps of 0.1 s let the screen take in spawns and scoreboard
 * messages before anything is read. A row's contents depend on both the scoreboard and whether
 * that unit's car has spawned.
 */
using System.Linq;
using DesertWars;
using LordaraLib.UI;
using TestPlugins.DesertWars.Protobuff;
using TMPro;
using UnityDI;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The match statistics the HUD's stats button shows: three rows for each side, in a battle on the offline Photon stand-in.
public class MatchStatisticTests : SceneTest
{
    /// <summary>
    /// Resolved on every access, from the container that the battle filled.
    /// </summary>
    static Gui Gui => ContainerHolder.Container.Resolve<Gui>();

    // A battle in the mode, the HUD shown and its stats button pressed.
    static MatchStatisticScreen Stats(GameMode mode = GameMode.TeamDeathmatch)
    {
        // The mode is set before EnterBattle, so the battle is built for that mode.
        GameModePicker.GameMode = mode;
        EnterBattle();
        Gui.Show<HUD>().ShowStats();
        return Gui.Get<MatchStatisticScreen>();
    }

    /// <summary>
    /// Slot 0 is the top row of the team's container.
    /// </summary>
    static Transform Row(Component screen, string team, int slot) => screen.transform.Find(team).GetChild(slot);

    static string Text(Component owner, string part) => owner.transform.Find(part).GetComponent<TextMeshProUGUI>().text;

    static bool Active(Component owner, string part) => owner.transform.Find(part).gameObject.activeSelf;

    [Fact]
    public void RowsAreBuiltAndTheScoreboardViewFillsThemBySide()
    {
        var screen = Stats();
        SpawnCar("Buggy", Team.Alpha);
        // The bot flag on the Jeep makes its row show BOT instead of a nickname.
        var bot = SpawnCar("Jeep", Team.Beta, 0, true);
        Engine.Step(0.1f);
        // No cube marker out of Grab Points, and no menu button before the first battle is over.
        Assert.Equal((3, 3, false, false, false), (screen.transform.Find("GreenTeam").childCount, screen.transform.Find("RedTeam").childCount, Active(screen, "Row"),
            Active(Row(screen, "GreenTeam", 0), "isCubeMode"), Active(screen, "menuButton")));

        // The bot gets 2 kills, and each side fills only its first row, so the other four rows
        // stay waiting.
        SendScoreboard(new ScoreboardPlayerState { UnitId = bot.UnitId, Team = Team.Beta, Kills = 2 }, new ScoreboardPlayerState { UnitId = 1, Team = Team.Alpha });
        Engine.Step(0.1f);
        var waiting = new[] { "GreenTeam", "RedTeam" }.SelectMany(team => new[] { 0, 1, 2 }.Select(slot => Active(Row(screen, team, slot), "waiting")));
        Assert.Equal(new[] { false, true, true, false, true, true }, waiting);
        Assert.Equal(("Player", "BOT", "2", false), (Text(Row(screen, "GreenTeam", 0), "nicknameText"), Text(Row(screen, "RedTeam", 0), "nicknameText"),
            Text(Row(screen, "RedTeam", 0), "fragsText"), Active(Row(screen, "RedTeam", 0), "selected")));
    }

    [Fact]
    public void ContinueGoesBackToTheHudAndMenuAsksUntilTheMatchHasEnded()
    {
        GameModePicker.GameMode = GameMode.TeamDeathmatch;
        EnterBattle();
        // With the first battle marked as finished, the menu button shows.
        TutorialState().FirstBattleFinished = true;
        SpawnCar("Buggy", Team.Alpha);
        Engine.Step(0.1f);
        var hud = Gui.Show<HUD>();
        hud.ShowStats();
        var screen = Gui.Get<MatchStatisticScreen>();
        var menu = screen.transform.Find("menuButton").GetComponent<Button>();
        Assert.True(menu.gameObject.activeSelf);
        // In the middle of a match the menu button asks first, with a message box, and GoBack
        // dismisses it.
        menu.onClick.Invoke();
        Assert.IsType<GenericMessageBoxScreen>(Gui.TopDialog);
        Gui.GoBack();
        // Continue hides the statistics and leaves the HUD as the top screen.
        screen.transform.Find("continueButton").GetComponent<Button>().onClick.Invoke();
        Assert.Equal((false, true), (screen.gameObject.activeSelf, hud.gameObject.activeSelf));
        Assert.Same(hud, Gui.TopScreen);

        var mode = GameModePicker.GameModeController;
        // A respawn followed by leaving with reason Death ends the match for the mode controller.
        mode.OnPlayerRespawn();
        mode.OnLeaveBattle("Death");
        // An ended match leaves for the menu at once, with no dialog.
        menu.onClick.Invoke();
        Assert.Equal((null, true), (Gui.TopDialog, Gui.IsLoading));
    }

    [Fact]
    public void RowMarksGrabPointsTakesItsSideColourAndWaitsForAPlayer()
    {
        var screen = Stats(GameMode.GrabPoints);
        var red = Row(screen, "RedTeam", 0);
        // Grab Points turns the cube marker on in every row.
        Assert.True(Active(red, "isCubeMode"));
        // Each row's band takes its side's colour: green for GreenTeam and red for RedTeam.
        Assert.Equal((Color.green, Color.red), (Row(screen, "GreenTeam", 1).Find("teamBand").GetComponent<Image>().color, red.Find("teamBand").GetComponent<Image>().color));
        // A row with no player shows the waiting text and hides its icon and its stats.
        Assert.Equal((true, false, false, "Waiting for players"), (Active(red, "waiting"), Active(red, "icon"), Active(red, "stats"), Text(red, "nicknameText")));
    }

    [Fact]
    public void RowShowsThePlayerWithZerosThenHisStatsAndCarOnceTheCarIsThere()
    {
        PhotonNetwork.playerName = "Neo";
        var row = Row(Stats(), "GreenTeam", 0);
        // Before any scoreboard: the local player's active car from the profile (Vulcan), with zero stats.
        Assert.Equal(("Neo", "0", "Vulcan_name", true, true), (Text(row, "nicknameText"), Text(row, "fragsText"), Text(row, "weaponName"), Active(row, "selected"), Active(row, "stats")));

        SendScoreboard(new ScoreboardPlayerState { UnitId = 1, Team = Team.Alpha, Kills = 3, Deaths = 1, Items = { 5, 6, 7, 8 } });
        Engine.Step(0.1f);
        // The scoreboard alone does not fill the row: frags stay at 0 until that unit's car has
        // spawned.
        Assert.Equal("0", Text(row, "fragsText"));
        SpawnCar("Buggy", Team.Alpha, weaponId: "RailGun");
        Engine.Step(0.1f);
        // Barrels reads 4, which matches the four entries in Items.
        Assert.Equal(("Player", "3", "1", "4"), (Text(row, "nicknameText"), Text(row, "fragsText"), Text(row, "deathsText"), Text(row, "barrelsText")));
        var rarity = ContainerHolder.Container.Resolve<Rarity>();
        var weaponName = row.Find("weaponName").GetComponent<TextMeshProUGUI>();
        // The weapon name takes the colour of rarity 1, read from the same Rarity service.
        Assert.Equal(("Buggy_name", "1", "RailGun_name", "1", rarity.GetRarity(1).Color), (Text(row, "carName"), Text(row, "carUpgrade"), weaponName.text, Text(row, "weaponUpgrade"), weaponName.color));
        Assert.Equal("car_buggy", row.Find("icon").GetComponent<Image>().sprite.name);
    }
}

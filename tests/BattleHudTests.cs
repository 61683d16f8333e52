/*
 * Drives the battle HUD, the health bars over each car and the respawn screen through a battle
 * scene, advancing it with Engine.Step by fixed amounts of time. The tests read texts, sprites,
 * fill amounts, alphas and active flags directly from named child objects. Each test starts with
 * Battle, adds parked bots, and then pushes scoreboards, server messages or direct HUD calls. The
 * expected numbers come from adding up those steps, so a check made after five 0.1 s steps sees
 * half a second of game time. Every lookup goes by path through Transform.Find, so renaming a
 * child in the HUD's hierarchy turns these asserts into NullReferenceExceptions.
 */
using System.Linq;
using DesertWars;
using LordaraLib.SharedLogic.Modules;
using LordaraLib.UI;
using TestPlugins.DesertWars.Protobuff;
using TMPro;
using UnityDI;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The battle HUD, the cars' health bars and the respawn screen, in a battle on the offline Photon stand-in.
public class BattleHudTests : SceneTest
{
    // A battle with the HUD shown, as the game mode shows it, and the player's Buggy on Alpha (unit 1).
    static HUD Battle(out CarScript player, GameMode mode = GameMode.TeamDeathmatch)
    {
        // The mode is set before EnterBattle. The GrabPoints and Survival tests depend on it: in
        // GrabPoints the player's Cubes0 counts items instead of kills, and in Survival the bar's
        // name stays empty.
        GameModePicker.GameMode = mode;
        EnterBattle();
        var hud = Gui.Show<HUD>();
        player = SpawnCar("Buggy", Team.Alpha);
        // After these two steps, 0.2 s of game time have passed before any test's own steps begin.
        Engine.Step(0.1f);
        Engine.Step(0.1f);
        return hud;
    }

    // A car held still where the test puts it.
    static CarScript Park(CarScript car, Vector3 at)
    {
        // A kinematic rigidbody is not moved by physics, so the distances and directions the tests
        // derive from these positions still hold after later steps.
        car.damageable._rigidbody.isKinematic = true;
        car.transform.position = at;
        return car;
    }

    // A Jeep bot, an enemy unless told, held where the test puts it.
    static CarScript Bot(Vector3 at, Team team = Team.Beta)
    {
        var bot = SpawnCar("Jeep", team, 0, true);
        // Every Bot call also advances game time by 0.1 s, before the bot is parked.
        Engine.Step(0.1f);
        return Park(bot, at);
    }

    /// <summary>
    /// Single throws unless exactly one bar's AlignToWorldObject target sits under the car's
    /// transform, so a car with no bar, or with two, fails here.
    /// </summary>
    static HealthBar BarOf(HUD hud, CarScript car) => hud.healthbars.GetComponentsInChildren<HealthBar>().Single(bar => bar.GetComponent<AlignToWorldObject>().Target.IsChildOf(car.transform));

    /// <summary>
    /// Enumerating a Transform yields only its direct children, and activeSelf counts a child that
    /// is switched on even when a parent is off.
    /// </summary>
    static int ActiveChildren(Component owner, string path) => owner.transform.Find(path).Cast<Transform>().Count(child => child.gameObject.activeSelf);

    /// <summary>
    /// This is resolved on every access, so it returns whatever ContainerHolder.Container holds at
    /// that moment.
    /// </summary>
    static Gui Gui => ContainerHolder.Container.Resolve<Gui>();

    /// <summary>
    /// The path is slash-separated and relative to owner. A missing path gives null and then a
    /// NullReferenceException.
    /// </summary>
    static T Part<T>(Component owner, string path) => owner.transform.Find(path).GetComponent<T>();

    static string Text(Component owner, string path) => Part<TextMeshProUGUI>(owner, path).text;

    static bool Active(Component owner, string path) => owner.transform.Find(path).gameObject.activeSelf;

    [Fact]
    public void TeamPanelsRespawnMarksKillFeedAndScoresFollowTheScoreboard()
    {
        var hud = Battle(out var player);
        var bot = Bot(new Vector3(0, 0, 40));
        // The player's three items are what the barrel counter shows as 3. In a deathmatch, Cubes0
        // shows the kill count, 2.
        var players = new[] { new ScoreboardPlayerState { UnitId = 1, Team = Team.Alpha, Kills = 2, Items = { 7, 8, 9 } }, new ScoreboardPlayerState { UnitId = bot.UnitId, Team = Team.Beta } };
        SendScoreboard(players);
        Engine.Step(0.1f);
        // Kills in a deathmatch; the barrel counter shows the player's cubes.
        Assert.Equal(("hud_car_buggy", "2", "hud_car_jeep", "3"), (Part<Image>(hud, "playerTeam/Icon0").sprite.name, Text(hud, "playerTeam/Cubes0"),
            Part<Image>(hud, "enemyTeam/Icon0").sprite.name, Text(hud, "barrelCounterText")));
        Assert.False(Active(hud, "enemyTeam/OnRespawn0"));

        // The killer's view id comes first and the victim's second, so the feed shows the Buggy
        // killing the Jeep on a blue line.
        bot.damageable.RegisterDeath(player.ViewId, bot.ViewId);
        var line = hud.transform.Find("KillFeed/Line0");
        Assert.Equal(("killfeed_car_buggy", "killfeed_car_jeep", Color.blue), (Part<Image>(line, "Killer").sprite.name, Part<Image>(line, "Victim").sprite.name, line.GetComponent<Image>().color));
        // The same array is changed and sent again. The new kill count and the bot's respawn mark
        // only appear after the following step.
        players[0].Kills = 3;
        SendScoreboard(players);
        Engine.Step(0.1f);
        Assert.Equal((true, "3"), (Active(hud, "enemyTeam/OnRespawn0"), Text(hud, "playerTeam/Cubes0")));
        for (int i = 0; i < 12; i++) Engine.Step(1f);
        // The bot is back after its 10 s, and its reset clears the mark.
        Assert.True(bot.damageable.isAlive);
        Assert.False(Active(hud, "enemyTeam/OnRespawn0"));

        // SetPoints writes the team point texts at once, with no step.
        hud.SetPoints(Team.Alpha, 4);
        hud.SetPoints(Team.Beta, 2);
        Assert.Equal(("4", "2"), (Text(hud, "playerTeam/points"), Text(hud, "enemyTeam/points")));
    }

    [Fact]
    public void HealthBarrierAmmoAndReloadBarsFollowThePlayersCar()
    {
        var hud = Battle(out var player);
        // At full health the bar's width offset is 0, the 1000 points make ten segments, and the
        // ammo image is full.
        Assert.Equal(("/ 1000", "1000", 10, 0f, 1f), (Text(hud, "maxHealth"), Text(hud, "currentHealth"), ActiveChildren(hud, "Bars"),
            Part<Image>(hud, "HealthFrame/healthBar").rectTransform.sizeDelta.x, Part<Image>(hud, "ammo").fillAmount));

        // The frame is 200 wide and the segments' row 400, a segment for 100 points.
        player.damageable.hitpoints = 500;
        player.damageable.barierPoints = 250;
        Engine.Step(0.1f);
        Engine.Step(0.1f);
        // 500 of 1000 leaves the bar half of the 200 frame short, which is −100. The barrier image
        // covers hitpoints plus barrier, 750 of 1000, which is −50.
        Assert.Equal((-100f, -50f, 1f), (Part<Image>(hud, "HealthFrame/healthBar").rectTransform.sizeDelta.x, Part<Image>(hud, "HealthFrame/barrier").rectTransform.sizeDelta.x,
            Part<Image>(hud, "HealthFrame/barrier").color.a));
        // The maximum shown adds the barrier, 1000 + 250 = 1250, and 1250 / 100 = 12.5 rounds up
        // to 13 segments.
        Assert.Equal(("/ 1250", "500", 13), (Text(hud, "maxHealth"), Text(hud, "currentHealth"), ActiveChildren(hud, "Bars")));
        // The spacing is half of one segment's share of the 400 row: 400 / 13 × 0.5 ≈ 15.385,
        // compared to 3 decimals.
        Assert.Equal(400f / 13 * 0.5f, Part<HorizontalLayoutGroup>(hud, "Bars").spacing, 3);
        player.damageable.barierPoints = 0;
        Engine.Step(0.1f);
        Engine.Step(0.1f);
        // With no barrier left, the barrier image becomes fully transparent rather than zero
        // width.
        Assert.Equal(0f, Part<Image>(hud, "HealthFrame/barrier").color.a);

        // With a maximum of 3, slots 0 to 2 are on and slot 3 is off. The reload fill takes the
        // percent as it is given.
        hud.SetMaxAmmo(3);
        hud.ReloadPercent = 0.4f;
        Assert.Equal(new[] { true, true, true, false }, Enumerable.Range(0, 4).Select(i => Active(hud, "AmmoBar" + i)));
        Assert.Equal(0.4f, Part<Image>(hud, "reload").fillAmount);
    }

    [Fact]
    public void TimerTextsHintsAndAfkWarning()
    {
        var hud = Battle(out _);
        // 75 s reads as 1:15, minutes followed by two-digit seconds.
        hud.SetTime(75);
        Assert.Equal("1:15", Text(hud, "timer"));
        var background = Part<Image>(hud, "bigTextBG");
        // A 1 s warm-up shows in both the big text and the timer, and turns the background on.
        hud.StartWarmingTimer(1);
        Assert.Equal(("TimeUntilMatch 0:01", "0:01", true), (Text(hud, "bigText"), Text(hud, "timer"), background.enabled));
        Engine.Step(1f);
        // At zero the big text stays at 0:00 while the timer empties. The background only goes off
        // one second later.
        Assert.Equal(("TimeUntilMatch 0:00", ""), (Text(hud, "bigText"), Text(hud, "timer")));
        Engine.Step(1f);
        Assert.False(background.enabled);

        // The hint is still shown after 2 s and is gone by 6 s, which also clears the text and
        // turns the background off.
        hud.ShowHint("Grab the cubes");
        Engine.Step(2f);
        Assert.Equal(("Grab the cubes", true), (Text(hud, "bigText"), background.enabled));
        Engine.Step(4f);
        Assert.Equal(("", false), (Text(hud, "bigText"), background.enabled));

        ServerSend(new DesertWarsServerMessage { AfkWarning = true });
        Engine.Step(0.2f);
        Assert.True(Active(hud, "inactivityLine"));
        // −0.1 + 0.4 × PingPong(t, 0.5) moves the face dilation between −0.1 and 0.1 on unscaled
        // time, compared to 4 decimals.
        Assert.Equal(-0.1f + 0.4f * Mathf.PingPong(Time.unscaledTime, 0.5f), Part<TextMeshProUGUI>(hud, "inactivityText").fontSharedMaterial.GetFloat("_FaceDilate"), 4);
        ServerSend(new DesertWarsServerMessage { AfkWarning = false });
        // Turning the warning off hides the line at once, with no step.
        Assert.False(Active(hud, "inactivityLine"));
    }

    [Fact]
    public void EffectDisplayBarrierBlinkAndDamageArrows()
    {
        var hud = Battle(out var player);
        // A progress of 0.3 shows as 30 in the main effect display, with the percent sign at size
        // 25 and the bar's group fully visible.
        var boost = player.AddEffect(EffectType.FastStart, true);
        boost.progress = 0.3f;
        Engine.Step(0.1f);
        Assert.Equal(("ability_Sedan", 1f, 0.3f, "30<size=25>%"), (Part<Image>(hud, "mainEffectIcon").sprite.name, Part<CanvasGroup>(hud, "statusProgressBarBG").alpha,
            Part<Image>(hud, "statusProgressBar").fillAmount, Text(hud, "progressText")));
        // Once the boost is used, the status text reads TURBO!!! and the progress bar turns red.
        boost.isUsed = true;
        Engine.Step(0.1f);
        Assert.Equal(("TURBO!!!", Color.red), (Text(hud, "carStatusText"), Part<Image>(hud, "statusProgressBar").color));

        var fire = player.AddEffect(EffectType.Fire);
        // Each effect gets its own EffectIcon under Effects. Removing the effect switches that
        // icon off with no step.
        var icon = hud.transform.Find("Effects").GetComponentsInChildren<EffectIcon>().Single(i => i.effect == fire);
        Assert.Equal("effect_Fire", Part<Image>(icon, "icon").sprite.name);
        player.RemoveEffect(fire);
        Assert.False(icon.gameObject.activeSelf);

        var barrier = Part<Image>(hud, "HealthFrame/barrier");
        hud.BlinkBarrierBar(true);
        Engine.Step(0.05f);
        // 10 × PingPong(t, 0.1) runs from 0 to 1, so the barrier's colour swings between
        // orange-red and white.
        Assert.Equal(Color.Lerp(new Color(1, 0.25f, 0), Color.white, 10f * Mathf.PingPong(Time.unscaledTime, 0.1f)), barrier.color);
        hud.BlinkBarrierBar(false);
        // Stopping the blink restores white at once.
        Assert.Equal(Color.white, barrier.color);

        // A new player takes half of a bot's 100: 50 of 1000 points is 0.5 of recent damage, from the right of the view.
        var bot = Bot(new Vector3(40, 0, 40));
        player.damageable.RemoteApplyDamage(bot.ViewId, player.ViewId, 100, false);
        Engine.Step(0.1f);
        Engine.Step(0.1f);
        var arrow = Part<Image>(hud, "DamageDir0");
        Assert.Equal((270f, 0.5f), (arrow.transform.eulerAngles.z, arrow.color.a));
    }

    [Fact]
    public void ControlsLayoutButtonsAndRaycasterSwitching()
    {
        var hud = Battle(out var player);
        // The raycasters on both canvases are read: they are off while the HUD is shown and come
        // back on when it is hidden or a message box opens.
        var raycasters = new[] { Gui.Canvas, Gui.PopUpCanvas }.Select(canvas => canvas.GetComponent<GraphicRaycaster>()).ToArray();
        Assert.Equal((true, false, false), (Active(hud, "movementButtons"), Active(hud, "movementJoystick"), raycasters.Any(r => r.enabled)));
        Gui.Hide<HUD>();
        Assert.True(raycasters.All(r => r.enabled));
        // An Input value of 1 makes the next Show choose the joystick over the movement buttons.
        PlayerPrefs.SetInt("Input", 1);
        Gui.Show<HUD>();
        Engine.Step(0.1f);
        Assert.Equal((false, true, false), (Active(hud, "movementButtons"), Active(hud, "movementJoystick"), raycasters.Any(r => r.enabled)));

        hud.GotoMainMenu();
        Engine.Step(0.1f);
        Assert.Equal("Exit", Text(Gui.Get<GenericMessageBoxScreen>(), "caption"));
        Assert.True(raycasters.All(r => r.enabled));

        // While Respawning is true, the controls group is invisible and not interactable.
        hud.Respawning = true;
        var controls = Part<CanvasGroup>(hud, "controlsGroup");
        Assert.Equal((0f, false), (controls.alpha, controls.interactable));
        // ResetCar moves the car to the stored position raised 1.6 on y, so (5, 0, 5) becomes (5,
        // 1.6, 5).
        player.GetComponent<CarRestoreScript>().StorePosition(new Vector3(5, 0, 5), Quaternion.identity);
        hud.ResetCar();
        Assert.Equal(new Vector3(5, 1.6f, 5), player.transform.position);
    }

    [Fact]
    public void HealthBarSetupDistanceLabelAndOwnerName()
    {
        var hud = Battle(out var player);
        Park(player, Vector3.zero);
        // The player is at the origin and the bot 47 m ahead. The distance label is empty until a
        // 1 s step, and then reads 40m.
        var bar = BarOf(hud, Bot(new Vector3(0, 0, 47)));
        Assert.Equal((5, "BOT", ""), (hud.damageNumbers.childCount, Text(bar, "targetName"), Text(bar, "distanceLabel")));
        Engine.Step(1f);
        Assert.Equal("40m", Text(bar, "distanceLabel"));
        // With one bot there are five damage-number labels, and a second bot brings the count to
        // six.
        Bot(new Vector3(0, 0, 60));
        Assert.Equal(6, hud.damageNumbers.childCount);
    }

    [Fact]
    public void HealthBarBarsSegmentsAndScore()
    {
        var hud = Battle(out _, GameMode.GrabPoints);
        var bot = Bot(new Vector3(0, 0, 40));
        var bar = BarOf(hud, bot);
        // The Jeep's 1600 points are 16 segments; an ally's bar is green.
        Assert.Equal((Color.red, 16), (Part<Image>(bar, "health").color, ActiveChildren(bar, "Bars")));
        Assert.Equal(Color.green, Part<Image>(BarOf(hud, Bot(new Vector3(5, 0, 40), Team.Alpha)), "health").color);

        // 800 of 1600 fills half. The barrier fill covers hitpoints plus barrier, 1050 / 1600. The
        // segments count the 1850 total, where 18.5 rounds up to 19.
        bot.damageable.hitpoints = 800;
        bot.damageable.barierPoints = 250;
        Engine.Step(0.1f);
        Assert.Equal((0.5f, 1050f / 1600, 19), (Part<Image>(bar, "health").fillAmount, Part<Image>(bar, "barrier").fillAmount, ActiveChildren(bar, "Bars")));
        // The spacing is 400 / 19 × 0.5, the same rule as the HUD's own bar.
        Assert.Equal(400f / 19 * 0.5f, Part<HorizontalLayoutGroup>(bar, "Bars").spacing, 3);

        // Two items read as the cubes sprite followed by 2. Clearing the list and resending it
        // blanks the text, rather than showing 0.
        var cubes = new ScoreboardPlayerState { UnitId = bot.UnitId, Team = Team.Beta, Items = { 4, 5 } };
        SendScoreboard(cubes);
        Assert.Equal("<sprite name=cubes>2", Text(bar, "scores"));
        cubes.Items.Clear();
        SendScoreboard(cubes);
        Assert.Equal("", Text(bar, "scores"));
    }

    [Fact]
    public void HealthBarFloatingDamageNumbersWithTheirPoolAndTargetNameVisibility()
    {
        var hud = Battle(out var player);
        Park(player, Vector3.zero);
        // At 200 m the bot's name is hidden, with its alpha at 0.
        var bot = Bot(new Vector3(0, 0, 200));
        var bar = BarOf(hud, bot);
        // The player's hits count in full: 320 of the Jeep's 1600 is severity 1, 160 is 0.5.
        bot.damageable.RemoteApplyDamage(player.ViewId, bot.ViewId, 320, false);
        // Exactly one label is enabled after the hit; Single fails when none or several are.
        var number = hud.damageNumbers.GetComponentsInChildren<TextMeshProUGUI>().Single(label => label.enabled);
        Assert.Equal(("320", 0, Color.HSVToRGB(0.02f, 0.9f, 1)), (number.text, number.transform.GetSiblingIndex(), number.color));
        // 1.6 s later the number has run its course and is switched off.
        for (int i = 0; i < 16; i++) Engine.Step(0.1f);
        Assert.False(number.enabled);

        // The same label is reused, now at sibling index 1, and severity 0.5 gives a green of
        // 0.505.
        bot.damageable.RemoteApplyDamage(player.ViewId, bot.ViewId, 160, false);
        Assert.Equal((true, 1), (number.enabled, number.transform.GetSiblingIndex()));
        Assert.Equal(0.505f, number.color.g, 3);
        // MoveNumbersToPool hides the label through alpha 0.
        bar.MoveNumbersToPool();
        Assert.Equal(0f, number.alpha);

        Assert.Equal(0f, Part<TextMeshProUGUI>(bar, "targetName").alpha);
        // Once the bot is at 20 m, 0.5 s of steps makes it the player's target, and its name shows
        // at full alpha.
        bot.transform.position = new Vector3(0, 0, 20);
        for (int i = 0; i < 5; i++) Engine.Step(0.1f);
        Assert.Equal((bot, 1f), (player.TargetSelector.targetCar, Part<TextMeshProUGUI>(bar, "targetName").alpha));
        // Deactivated mid-flight, the bar gives its numbers back to the pool.
        bot.damageable.RemoteApplyDamage(player.ViewId, bot.ViewId, 160, false);
        bar.gameObject.SetActive(false);
        Assert.DoesNotContain(hud.damageNumbers.GetComponentsInChildren<TextMeshProUGUI>(), label => label.enabled);
    }

    [Fact]
    public void RespawnCountdownAndPaidRespawn()
    {
        var hud = Battle(out var player);
        var bot = Bot(new Vector3(0, 0, 40));
        // Calling OnPlayerRespawn first is what lets the respawn screen offer paid respawn;
        // PaidRespawnIsOfferedOnceTheMatchStartedAndNeedsPremiumMoney shows it hidden without this
        // call.
        GameModePicker.instance.GameModeObject.OnPlayerRespawn();
        Engine.Step(0.1f);
        // The bot kills the player. The respawn screen opens with the paid button and hides the
        // HUD's controls.
        player.damageable.RegisterDeath(bot.ViewId, player.ViewId);
        var screen = Gui.Get<RespawnScreen>();
        var controls = Part<CanvasGroup>(hud, "controlsGroup");
        Assert.Equal((true, "Respawning", true, 0f), (screen.gameObject.activeSelf, Text(screen, "text"), Active(screen, "paidRespawnButton"), controls.alpha));
        Engine.Step(5f);
        // Half of the 10 s wait fills half of the progress bar.
        Assert.Equal(0.5f, Part<Image>(screen, "progressbar").fillAmount, 3);
        Engine.Step(5f);
        Engine.Step(0.1f);
        // After the full 10 s the text turns to Get ready! and the paid button goes away. About 1
        // s later the screen closes and the car is alive again.
        Assert.Equal(("Get ready!", false), (Text(screen, "text"), Active(screen, "paidRespawnButton")));
        Engine.Step(1f);
        Engine.Step(0.1f);
        Assert.Equal((false, 1f, true), (screen.gameObject.activeSelf, controls.alpha, player.damageable.isAlive));

        player.damageable.RegisterDeath(bot.ViewId, player.ViewId);
        // A second death offers paid respawn for 1 money_hard. Paying brings MoneyModule.Real to
        // 19 and revives the car after a single step.
        Assert.Equal(("RespawnNow  1 <sprite name=money_hard>", true), (Text(screen, "respawnButtonText"), Part<Button>(screen, "paidRespawnButton").interactable));
        screen.OnPaidRespawnClick();
        Engine.Step(0.1f);
        Assert.Equal((19, false, 1f, true), (ContainerHolder.Container.Resolve<MoneyModule>().Real, screen.gameObject.activeSelf, controls.alpha, player.damageable.isAlive));
    }

    // The game server's wait for opponents on the respawn screen with the statistics, its cut, and the start countdown, which
    // releases the waiting player when it runs out.
    [Fact]
    public void TheServersWaitForOpponentsItsCutAndTheStartCountdownReleaseThePlayer()
    {
        Battle(out _);
        var mode = GameModePicker.instance.GameModeObject;
        // While waiting, the screen shows the statistics and the skirmish button but no paid
        // respawn, and moving is not allowed.
        ServerSend(new DesertWarsServerMessage { WaitForOpponents = 15 });
        var screen = Gui.Get<RespawnScreen>();
        Assert.Equal((true, true, true, false, "TimeUntilMatch: 0:15", false), (screen.gameObject.activeSelf, Active(screen, "statistics"), Active(screen, "skirmishButton"),
            Active(screen, "paidRespawnButton"), Text(screen, "bigText"), mode.IsMovingAllowed()));
        Engine.Step(1f);
        ServerSend(new DesertWarsServerMessage { DecreaseWaiting = 5 });
        Engine.Step(1f);
        // 15 − 1 s − 5 cut − 1 s leaves 0:08.
        Assert.Equal("TimeUntilMatch: 0:08", Text(screen, "bigText"));

        // The big text is read once before each 1 s step and once after the last, giving 3, 2, 1
        // and then Go!.
        ServerSend(new DesertWarsServerMessage { StartCountdown = 3 });
        var shown = new System.Collections.Generic.List<string> { Text(screen, "bigText") };
        for (int i = 0; i < 3; i++)
        {
            Engine.Step(1f);
            shown.Add(Text(screen, "bigText"));
        }
        Assert.Equal(new[] { "3", "2", "1", "Go!" }, shown);
        Assert.Equal(("Get ready!", false, false), (Text(screen, "text"), Active(screen, "skirmishButton"), mode.IsMovingAllowed()));
        // The last second's message stays a second.
        Engine.Step(1f);
        Engine.Step(1f);
        Assert.Equal((false, true, true), (screen.gameObject.activeSelf, mode.IsMovingAllowed(), mode.MatchStarted));
    }

    // A waiting player who starts a skirmish plays at once under the HUD's warming timer, which the start countdown stops.
    [Fact]
    public void ASkirmishWhileWaitingPlaysUntilTheStartCountdown()
    {
        var hud = Battle(out _);
        ServerSend(new DesertWarsServerMessage { WaitForOpponents = 10 });
        var screen = Gui.Get<RespawnScreen>();
        Engine.Step(1f);
        // Starting a skirmish one second into a 10 s wait closes the screen and starts the match
        // at once, with the HUD's warming text and its background shown.
        Part<Button>(screen, "skirmishButton").onClick.Invoke();
        var background = Part<Image>(hud, "bigTextBG");
        Assert.Equal((false, "TimeUntilMatch 0:08", true, true), (screen.gameObject.activeSelf, Text(hud, "bigText"), background.enabled,
            GameModePicker.instance.GameModeObject.MatchStarted));
        ServerSend(new DesertWarsServerMessage { StartCountdown = 3 });
        Engine.Step(1f);
        // After one second of countdown the warming background is off and its text stays at 0:08,
        // so the timer no longer counts down.
        Assert.Equal((false, false, "TimeUntilMatch 0:08"), (background.enabled, screen.gameObject.activeSelf, Text(hud, "bigText")));
    }

    [Fact]
    public void StatusBarPositionGameEndAndClose()
    {
        Battle(out _);
        GameModePicker.instance.GameModeObject.OnPlayerRespawn();
        var screen = Gui.Show<RespawnScreen>(GuiScreenType.Blocking);
        var bar = Part<RectTransform>(screen, "respawnStatusContainer");
        // The status bar starts 300 below its anchor, and MoveRespawnStatusBar(false) brings it to
        // zero.
        Assert.Equal(new Vector2(0, -300), bar.anchoredPosition);
        screen.MoveRespawnStatusBar(false);
        Assert.Equal(Vector2.zero, bar.anchoredPosition);
        screen.MoveRespawnStatusBar(true);

        var respawns = 0;
        // With preJoin set and the match started, paid respawn is offered, and leaving the battle
        // withdraws it.
        screen.Setup("Respawning", "Go", 10, () => respawns++, preJoin: true);
        Assert.True(Active(screen, "paidRespawnButton"));
        GameModePicker.instance.GameModeObject.OnLeaveBattle("Quit");
        Assert.False(Active(screen, "paidRespawnButton"));
        screen.Close();
        // Twelve seconds pass the 10 s wait, yet the closed screen never calls its callback, so
        // respawns stays 0 and the bar ends at zero.
        for (int i = 0; i < 12; i++) Engine.Step(1f);
        Assert.Equal((false, Vector2.zero, 0), (screen.gameObject.activeSelf, bar.anchoredPosition, respawns));
    }

    [Fact]
    public void ClearHudBlanksPanelsTimerAndEffectsThenRedrawsThePanels()
    {
        var hud = Battle(out var player, GameMode.GrabPoints);
        var bot = Bot(new Vector3(0, 0, 40));
        SendScoreboard(new ScoreboardPlayerState { UnitId = 1, Team = Team.Alpha, Kills = 2, Items = { 7, 8, 9 } }, new ScoreboardPlayerState { UnitId = bot.UnitId, Team = Team.Beta });
        Engine.Step(0.1f);
        // In GrabPoints, Cubes0 counts the three items rather than the two kills, and the kill
        // feed stays empty after a kill.
        Assert.Equal("3", Text(hud, "playerTeam/Cubes0"));
        bot.damageable.RegisterDeath(player.ViewId, bot.ViewId);
        Assert.False(Active(hud, "KillFeed/Line0"));

        hud.SetTime(30);
        hud.SetBigText("Go!");
        var fire = player.AddEffect(EffectType.Fire);
        // ClearHud blanks the icons, counts, respawn marks, timer, big-text background and effect
        // icons, all without a step.
        hud.ClearHud();
        Assert.Equal(("hud_car_noicon", "0", false, ""), (Part<Image>(hud, "playerTeam/Icon0").sprite.name, Text(hud, "playerTeam/Cubes0"), Active(hud, "enemyTeam/OnRespawn0"), Text(hud, "timer")));
        Assert.Equal((false, 0), (Part<Image>(hud, "bigTextBG").enabled, ActiveChildren(hud, "Effects")));
        // A single step draws the panels again from the last scoreboard, including the respawn
        // mark of the dead bot.
        Engine.Step(0.1f);
        Assert.Equal(("hud_car_buggy", "3", true), (Part<Image>(hud, "playerTeam/Icon0").sprite.name, Text(hud, "playerTeam/Cubes0"), Active(hud, "enemyTeam/OnRespawn0")));
    }

    [Fact]
    public void ScoreBackgroundBlinksAtNineAndLightsFromTenAndSkirmishWaitsForPlayers()
    {
        var hud = Battle(out _);
        // The skirmish panel waits for players and hides the barrel counter. The first points that
        // arrive hide the panel.
        hud.SetSkirmishPlayers();
        Assert.Equal(("Waiting for players", true, false), (Text(hud, "skirmishDescription"), Active(hud, "SkirmishPanel"), Active(hud, "barrelCounter")));
        // At 9 the enemy's background blinks with PingPong(Time.time, 1). From 10 the player's
        // background is fully lit, and dropping back to 8 turns it off.
        hud.SetPoints(Team.Beta, 9);
        hud.SetPoints(Team.Alpha, 10);
        Assert.False(Active(hud, "SkirmishPanel"));
        Engine.Step(0.3f);
        Assert.Equal((Mathf.PingPong(Time.time, 1), 1f), (Part<Image>(hud, "enemyScoreBackground").color.a, Part<Image>(hud, "playerScoreBackground").color.a));
        hud.SetPoints(Team.Alpha, 8);
        Engine.Step(0.1f);
        Assert.Equal(0f, Part<Image>(hud, "playerScoreBackground").color.a);
    }

    [Fact]
    public void DamageArrowsDimForDamagersCloseAheadOrBehind()
    {
        var hud = Battle(out var player);
        Park(player, Vector3.zero);
        var bot = Bot(new Vector3(0, 0, 20));
        player.damageable.RemoteApplyDamage(bot.ViewId, player.ViewId, 100, false);
        Engine.Step(0.1f);
        Engine.Step(0.1f);
        var arrow = Part<Image>(hud, "DamageDir0");
        // 20 m straight ahead: a third of it; 5 m behind: 0.4 of it.
        Assert.Equal(0.5f / 3, arrow.color.a, 3);
        bot.transform.position = new Vector3(0, 0, -5);
        Engine.Step(0.1f);
        Assert.Equal(0.5f * 0.4f, arrow.color.a, 3);
        // A dead damager's arrow drops to alpha 0 on the next step.
        bot.damageable.isAlive = false;
        Engine.Step(0.1f);
        Assert.Equal(0f, arrow.color.a);
    }

    [Fact]
    public void MainEffectBarFadesWhenTheEffectIsDoneAndHidesAtOnceOtherwise()
    {
        var hud = Battle(out var player);
        var bar = Part<CanvasGroup>(hud, "statusProgressBarBG");
        var boost = player.AddEffect(EffectType.FastStart, true);
        // Removing an effect that is not done hides the bar at once, with no step.
        player.RemoveEffect(boost);
        Assert.Equal(0f, bar.alpha);
        boost = player.AddEffect(EffectType.FastStart, true);
        boost.isDone = true;
        player.RemoveEffect(boost);
        Engine.Step(0.1f);
        // 4 a second, from the frame it is removed in.
        Assert.Equal(1f - 4 * 0.1f - 4 * 0.1f, bar.alpha, 3);
    }

    [Fact]
    public void TextsPopOnlyWhenTheyChangeAndTheCountdownTakesTheTeamsMaterial()
    {
        var hud = Battle(out _);
        var status = hud.transform.Find("statusLine");
        // A new text pops to 1.5 scale and then settles. Setting the same text again leaves the
        // scale at 1.
        hud.SetStatusText("Capture!");
        Engine.Step(0.05f);
        Assert.Equal(1.5f, status.localScale.x, 3);
        Engine.Step(0.3f);
        hud.SetStatusText("Capture!");
        Engine.Step(0.05f);
        Assert.Equal(1f, status.localScale.x, 3);

        // Two separate materials go into the HUD's team fields so the countdown's choice can be
        // told apart: false takes the enemy's material, true the player's.
        var (mine, theirs) = (new Material((Shader)null), new Material((Shader)null));
        Set(hud, "_myTeamMaterial", mine);
        Set(hud, "_enemyTeamMaterial", theirs);
        hud.SetCountdownTick("3", false);
        Assert.Equal(("3", theirs), (Text(hud, "countdownText"), Part<TextMeshProUGUI>(hud, "countdownText").fontSharedMaterial));
        hud.SetCountdownTick("2", true);
        Assert.Equal(mine, Part<TextMeshProUGUI>(hud, "countdownText").fontSharedMaterial);
    }

    [Fact]
    public void HealthBarLeavesTheNameEmptyInSurvival()
    {
        var hud = Battle(out _, GameMode.Survival);
        // In Survival the bar's name text stays empty even for a bot.
        Assert.Equal("", Text(BarOf(hud, Bot(new Vector3(0, 0, 40))), "targetName"));
    }

    [Fact]
    public void DamageNumbersAddALabelToThePoolWhenAllAreFlying()
    {
        var hud = Battle(out var player);
        var bot = Bot(new Vector3(0, 0, 200));
        // Six hits in a row on a HUD with five labels add a sixth label, and all six are showing
        // together.
        for (int i = 0; i < 6; i++) bot.damageable.RemoteApplyDamage(player.ViewId, bot.ViewId, 10, false);
        Assert.Equal((6, 6), (hud.damageNumbers.childCount, hud.damageNumbers.GetComponentsInChildren<TextMeshProUGUI>().Count(label => label.enabled)));
    }

    [Fact]
    public void PaidRespawnIsOfferedOnceTheMatchStartedAndNeedsPremiumMoney()
    {
        Battle(out _);
        // Before OnPlayerRespawn, no paid respawn is offered, even with preJoin.
        var screen = Gui.Show<RespawnScreen>(GuiScreenType.Blocking);
        screen.Setup("Respawning", "Go", 10, () => { }, preJoin: true);
        Assert.False(Active(screen, "paidRespawnButton"));
        GameModePicker.instance.GameModeObject.OnPlayerRespawn();
        // After TryToSpend(0, 20) the button is shown but reads NotEnough and cannot be pressed,
        // and clicking it leaves the screen open.
        ContainerHolder.Container.Resolve<MoneyModule>().TryToSpend(0, 20);
        screen.Setup("Respawning", "Go", 10, () => { }, preJoin: true);
        Assert.Equal((true, false, "NotEnough <sprite name=money_hard>"), (Active(screen, "paidRespawnButton"), Part<Button>(screen, "paidRespawnButton").interactable, Text(screen, "respawnButtonText")));
        screen.OnPaidRespawnClick();
        Assert.True(screen.gameObject.activeSelf);
    }

    [Fact]
    public void PaidRespawnStopsTheCountdownSoTheNextDeathWaitsItsTime()
    {
        Battle(out var player);
        var bot = Bot(new Vector3(0, 0, 40));
        GameModePicker.instance.GameModeObject.OnPlayerRespawn();
        Engine.Step(0.1f);
        player.damageable.RegisterDeath(bot.ViewId, player.ViewId);
        var screen = Gui.Get<RespawnScreen>();
        // Paying revives the car. After 10.5 s of half-second steps it is killed again.
        screen.OnPaidRespawnClick();
        for (int i = 0; i < 21; i++) Engine.Step(0.5f);
        player.damageable.RegisterDeath(bot.ViewId, player.ViewId);
        // Two seconds into the new wait the screen is still up and the car is dead, so the earlier
        // countdown does not end this wait early.
        Engine.Step(1f);
        Engine.Step(1f);
        Assert.Equal((true, false), (screen.gameObject.activeSelf, player.damageable.isAlive));
    }
}

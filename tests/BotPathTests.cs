using System;
using System.Collections.Generic;
using DesertWars;
using EVP;
using LordaraLib.UI;
using Pathfinding;
using TestPlugins.DesertWars.Protobuff;
using UnityDI;
using UnityEngine;
using Xunit;

// The bot's path follower: the paths it asks the seeker for toward the car its mind chases, and the point it steers at.
public class BotPathTests : SceneTest
{
    // The started match with no gravity at 0.04 s: a bot at (0,0,40) facing -z, the player's car to its left at (40,0,40).
    // The paths the bot's seeker delivers are kept with their time.
    static (CarScript player, CarScript bot) Battle(List<(float time, Path path)> paths)
    {
        EnterBattle();
        Physics.gravity = Vector3.zero;
        var player = SpawnCar("Buggy", Team.Alpha);
        var bot = SpawnCar("Jeep", Team.Beta, 0, true);
        Engine.Step(0.02f);
        ContainerHolder.Container.Resolve<Gui>().Show<HUD>();
        GameModePicker.instance.GameModeObject.OnPlayerRespawn();
        Engine.Step(0.02f);
        player.transform.position = new Vector3(40, 0, 40);
        player.WeaponController.enabled = bot.WeaponController.enabled = false; // no shot pushes the cars
        bot.GetComponent<Seeker>().pathCallback += p => paths.Add((Time.time, p));
        return (player, bot);
    }

    [Fact]
    public void PeriodicPathRequestAndResult()
    {
        var paths = new List<(float time, Path path)>();
        var (_, bot) = Battle(paths);
        for (var i = 0; i < 10; i++) Engine.Step(0.1f);
        // Each half second a path from the bot to the player replaces the last, which is released; the bot turns left.
        Assert.Equal((2, 0.5f, 0), (paths.Count, MathF.Round(paths[1].time - paths[0].time, 3), paths[0].path.vectorPath.Count));
        Assert.Equal(new Vector3(40, 0, 40), paths[1].path.vectorPath[1]);
        Assert.True(bot.GetComponent<VehicleController>().steerInput < -0.5f);
    }

    [Fact]
    public void SteeringTargetAndCleanup()
    {
        var paths = new List<(float time, Path path)>();
        var (player, bot) = Battle(paths);
        var ally = SpawnCar("Jeep", Team.Alpha, 1, true);
        Engine.Step(0.1f);
        ally.transform.position = new Vector3(-40, 0, 40);
        Engine.Step(0.1f);
        Engine.Step(0.1f);
        var vehicle = bot.GetComponent<VehicleController>();
        var alongPath = vehicle.steerInput;
        // Past 30, a target the car's selector has locked is steered at directly, here to the right.
        var selector = bot.TargetSelector;
        selector.enabled = false;
        (selector.targetCar, selector.lockValue, selector.DistanceToCar[ally]) = (ally, 1, 40);
        Engine.Step(0.1f);
        Assert.Equal((-1f, 1f), (alongPath, vehicle.steerInput));
        // The car the bot's mind chases comes before it within 30, here to the left.
        player.transform.position = new Vector3(20, 0, 40);
        Engine.Step(0.1f);
        Assert.Equal(-1f, vehicle.steerInput);
        // Switched off with a request in flight: the request is dropped, the path released and the handler removed.
        var follower = bot.GetComponent<VehiclePath>();
        follower.SearchPath();
        follower.enabled = false;
        Engine.Step(0.5f);
        Assert.Equal((1, 0), (paths.Count, paths[0].path.vectorPath.Count));
        Assert.Single(bot.GetComponent<Seeker>().pathCallback.GetInvocationList());
        // Switched on again it asks for a path; switched off and on after steering at the player on its right, with the player
        // gone far off, it steers along no old path.
        player.transform.position = new Vector3(40, 0, 40);
        follower.enabled = true;
        Engine.Step(0.1f);
        player.transform.position = new Vector3(-20, 0, 40);
        Engine.Step(0.04f);
        follower.enabled = false;
        (follower.enabled, player.transform.position) = (true, new Vector3(-20, 0, 100));
        Engine.Step(0.04f);
        Assert.Equal((3, 1f), (paths.Count, vehicle.steerInput));
    }

    [Fact]
    public void PathResultTakesOnlyABPathsKeepsTheOldOneOnAnErrorAndDoublesASinglePoint()
    {
        var (_, bot) = Battle(new List<(float, Path)>());
        Engine.Step(0.1f);
        Engine.Step(0.1f);
        var follower = bot.GetComponent<VehiclePath>();
        var vehicle = bot.GetComponent<VehicleController>();
        Assert.Throws<Exception>(() => follower.OnPathComplete(new Path()));
        var failed = new ABPath { error = true, vectorPath = { Vector3.zero } };
        follower.OnPathComplete(failed);
        Engine.Step(0.1f);
        var afterError = vehicle.steerInput;
        var point = new ABPath { vectorPath = { new Vector3(-40, 0, 40) }, path = { new GraphNode(LevelGraph.Level) } };
        follower.OnPathComplete(point);
        Engine.Step(0.1f);
        Assert.Equal((0, -1f, 2, 1f), (failed.vectorPath.Count, afterError, point.vectorPath.Count, vehicle.steerInput));
    }

    [Fact]
    public void PathRequestWaitsOutTheRepathRateAndNeedsATarget()
    {
        var paths = new List<(float time, Path path)>();
        var (player, bot) = Battle(paths);
        var follower = bot.GetComponent<VehiclePath>();
        follower.SearchPath();
        Engine.Step(0.2f);
        Assert.Equal(0.3f, follower.TrySearchPath(), 3);
        Assert.Single(paths);
        Assert.Throws<InvalidOperationException>(() => player.GetComponent<VehiclePath>().SearchPath());
    }
}

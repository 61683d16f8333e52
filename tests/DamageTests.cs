/*
 * Drives cars through damage, death, healing, forces and damage over time, and checks what the
 * battle-results collector counts, what the events feed shows, what is sent to the game server and
 * how pickups behave. Battle boots a match with the player's Buggy; Bot, Remote and Pickup add a
 * still bot, another player's car and a hand-built health pack. Hit applies damage and then steps
 * two frames so the accumulated damage is flushed. Sent decodes the last MessagePack event raised,
 * so an assertion on it must come right after the action that sent it. Static registries (the
 * recently damaged cars, the pickup lists) outlive a test, so Battle clears the recently damaged
 * list first.
 */
using System.Collections.Generic;
using System.Linq;
using DarkTonic.MasterAudio;
using DesertWars;
using LordaraLib.SharedLogic.Modules;
using LordaraLib.SharedLogicClient;
using LordaraLib.UI;
using MessagePack;
using S;
using TestPlugins.DesertWars.Protobuff;
using TMPro;
using UnityDI;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Cars' health and damage, the battle's results and the pickups, in a battle on the offline Photon stand-in.
public class DamageTests : SceneTest
{
    static T Resolve<T>() => ContainerHolder.Container.Resolve<T>();

    static BattleResultsCollector Results => Resolve<BattleResultsCollector>();

    // The player (`victories` battles won, on Alpha) starts a match at once in his Buggy (1000 hit points), the HUD shown.
    // No ground holds the cars here, so the level has no gravity; the static list of cars hit lately outlives a test.
    static CarScript Battle(int victories = 6, GameMode mode = GameMode.TeamDeathmatch)
    {
        GameModePicker.GameMode = mode;
        // Cleared before the level loads, so that cars hit in an earlier test cannot count here.
        CarScript.RecentlyDamagedPlayers.Clear();
        EnterBattle();
        Physics.gravity = Vector3.zero;
        // Victories are registered before the car spawns, because the new-player damage rules and
        // the pickup refusals read them.
        for (int i = 0; i < victories; i++) Results.RegisterBattleResult(new BattleResult { Victory = true });
        var player = SpawnCar("Buggy", Team.Alpha);
        Engine.Step(0f);
        Resolve<Gui>().Show<HUD>();
        GameModePicker.instance.GameModeObject.OnPlayerRespawn();
        Engine.Step(0f);
        return player;
    }

    static CarScript Bot(Team team = Team.Beta, int spawnPoint = 0)
    {
        var bot = SpawnCar("Buggy", team, spawnPoint, true);
        Engine.Step(0f);
        bot.GetComponent<VehicleBotInput>().enabled = false; // a still target, as the debug mode holds it
        return bot;
    }

    // Another player's car.
    static CarScript Remote(Team team = Team.Beta, int spawnPoint = 1)
    {
        var car = SpawnCar("Buggy", team, spawnPoint);
        car.photonView.ownerId = 2;
        Engine.Step(0f);
        return car;
    }

    // A hit that the target's damageable sends on its second frame.
    static void Hit(CarScript target, CarScript by, float amount, bool isRam = false)
    {
        // Damage is not delivered at once; the two 0.05 s frames let it be flushed, as the
        // accumulation test shows.
        target.damageable.ApplyDamage(by.ViewId, amount, isRam);
        Engine.Step(0.05f);
        Engine.Step(0.05f);
    }

    // The events feed's text and the background naming its counter.
    static (string text, string counter) Feed()
    {
        var feed = Resolve<HUD>().EventsFeed.transform;
        return (feed.Find("eventText").GetComponent<TextMeshProUGUI>().text, feed.Find("eventBg").GetComponent<Image>().sprite?.name);
    }

    // The last message this client sent the game server.
    static DesertWarsClientMessage Sent() => MessagePackSerializer.Deserialize<DesertWarsClientMessage>((byte[])PhotonNetwork.Raised.Last().content);

    [Fact]
    public void HealthComesFromTheUpgradeRegeneratesAfterAHitAndIsResetAfterDeath()
    {
        var player = Battle();
        var enemy = Bot();
        var d = player.damageable;
        Assert.Equal((1000f, 1000f, 300f, 1f), (d.hitpoints, d.maxHitpoints, d.maxBarrier, d.Health));
        var regenerated = 0;
        d.OnRegenerate += () => regenerated++;
        // A hit of 15 leaves 985, and for the next four seconds nothing is regenerated.
        Hit(player, enemy, 15);
        for (int i = 0; i < 4; i++) Engine.Step(1f);
        Assert.Equal((985f, 0), (d.hitpoints, regenerated));
        Engine.Step(1f);
        Engine.Step(0.5f);
        // About five seconds after the hit one regeneration event has fired, and 985 has climbed
        // to 995.
        Assert.Equal((995f, 0.005f, 1), (d.hitpoints, d.HealthRegenAmount, regenerated));
        Engine.Step(0.5f);
        Engine.Step(1f);
        Assert.Equal((1000f, 2), (d.hitpoints, regenerated));

        var births = 0;
        d.OnBirth += () => births++;
        // A blow of 5000 kills the car at once and counts one death in the battle result.
        Hit(player, enemy, 5000);
        Assert.Equal((false, 1), (d.isAlive, Results.BattleResult.Deaths));
        for (int i = 0; i < 12; i++) Engine.Step(1f);
        // Twelve seconds later the car is alive again with full hit points, and OnBirth has fired
        // once.
        Assert.Equal((true, 1000f, 1), (d.isAlive, d.hitpoints, births));
    }

    [Fact]
    public void DamageIsAccumulatedAndSentThenTakenFromTheBarrierAndHitPoints()
    {
        var player = Battle();
        var enemy = Bot();
        var hits = new List<(int, float, bool)>();
        enemy.damageable.OnDamage += (id, amount, isRam) => hits.Add((id, amount, isRam));
        enemy.damageable.barierPoints = 20;
        // The 4 points are held back; even after 0.1 s no OnDamage event has fired.
        enemy.damageable.ApplyDamage(player.ViewId, 4);
        Engine.Step(0.1f);
        Assert.Empty(hits);
        // The ram hit is flushed at once together with the held 4: 60 in all, of which the barrier
        // of 20 takes 20, so 40 is reported and 960 hit points remain.
        enemy.damageable.ApplyDamage(player.ViewId, 56, true);
        Assert.Equal((player.ViewId, 40f, true), Assert.Single(hits));
        Assert.Equal((0f, 960f, 40), (enemy.damageable.barierPoints, enemy.damageable.hitpoints, Results.BattleResult.Damage));
        var recent = Assert.Single(CarScript.RecentlyDamagedPlayers);
        // The rammed car is recorded as recently damaged, with a time value of 5.
        Assert.Equal((enemy.ViewId, true, 5f), (recent.ViewId, recent.IsRam, recent.Time));
        // A non-ram hit waits: after one 0.05 s frame nothing has been reported, and after the
        // second it is.
        enemy.damageable.ApplyDamage(player.ViewId, 60);
        Engine.Step(0.05f);
        Assert.Single(hits);
        Engine.Step(0.05f);
        Assert.Equal((player.ViewId, 60f, false), hits[1]);
    }

    [Fact]
    public void DeathIsRegisteredWithTheServerAndTheWreckIsClearedAfterItsEffect()
    {
        var player = Battle();
        var bot = Bot();
        var killers = new List<int>();
        bot.damageable.OnDeath += killers.Add;
        var cleared = 0;
        bot.damageable.OnDestroyObject += () => cleared++;
        Engine.Step(4f); // no kill in the last 4 s
        Hit(bot, player, 2000);
        Assert.Equal((false, player.ViewId), (bot.damageable.isAlive, Assert.Single(killers)));
        Assert.Equal((1, ("KILL", "event_bg_1")), (Results.BattleResult.Destroyed, Feed()));
        Assert.Equal((player.ViewId, bot.ViewId), (Sent().RegisterDeath.KillerId, Sent().RegisterDeath.VictimId));
        Assert.StartsWith("Kill: Buggy, Vulcan, 0, 0, TeamDeathmatch, 80", GameStatistics.Events.Last());
        Assert.Contains("CarExplosion", MasterAudio.Played);
        var body = bot.damageable._rigidbody;
        // The dying wreck is thrown up at 9 units per second while its death effect plays.
        Assert.Equal((new Vector3(0, 9, 0), true), (body.velocity, bot.transform.Find("DeathEffect").GetComponent<ParticleSystem>().isPlaying));
        Engine.Step(1f);
        Engine.Step(1f);
        Assert.Equal((Vector3.zero, false, 1), (body.velocity, body.useGravity, cleared));
        // Two seconds later the wreck is stopped, gravity is off, OnDestroyObject has fired once
        // and the car stands at (0, 0, 40).
        Assert.Equal(new Vector3(0, 0, 40), bot.transform.position);
    }

    [Fact]
    public void StateIsSyncedAndForcesHealAndBarrierReachTheCar()
    {
        var player = Battle();
        var d = player.damageable;
        d.barierPoints = 5;
        d.hitpoints = 800;
        var written = new PhotonStream(true, null);
        // The stream is written in the order barrier, hit points, alive; reading a remote car
        // takes the same three values in that order.
        d.OnPhotonSerializeView(written, default);
        Assert.Equal(new object[] { 5f, 800f, true }, written.ToArray());
        var remote = Remote();
        remote.damageable.OnPhotonSerializeView(new PhotonStream(false, new object[] { 5f, 80f, false }), default);
        Assert.Equal((5f, 80f, false), (remote.damageable.barierPoints, remote.damageable.hitpoints, remote.damageable.isAlive));

        var body = d._rigidbody;
        d.AddForceAtPosition(new Vector3(0, 0, 1), body.transform.TransformPoint(body.centerOfMass));
        Engine.Step(Time.fixedDeltaTime);
        // A unit force at the centre of mass gives a velocity of 250 after one fixed step.
        Assert.Equal(new Vector3(0, 0, 250), body.velocity);
        d.AddExplosionForce(100, player.transform.position - new Vector3(0, 0, 5), 10);
        Engine.Step(Time.fixedDeltaTime);
        // The explosion 5 units behind the car adds lift (18.57) as well as forward speed (the z
        // velocity goes from 250 to 296.42).
        Assert.Equal(18.57f, body.velocity.y, 2);
        Assert.Equal(296.42f, body.velocity.z, 2);

        var healed = 0f;
        d.OnHeal += (_, amount) => healed = amount;
        d.Heal(remote.ViewId, 300);
        d.RemoteAddBarrier(player.ViewId, 400);
        // Healing 300 from 800 stops at the 1000 maximum, so OnHeal reports the 200 actually
        // given; the barrier of 5 plus 400 is capped at the 300 maximum.
        Assert.Equal((1000f, 200f, 300f), (d.hitpoints, healed, d.barierPoints));
        Assert.Equal((true, true), (player.GetEffect(EffectType.Repair) != null, player.shieldEffect.enabled));
    }

    [Fact]
    public void DamageOverTimeRunsOnTheOwnersCarAndIsRefreshedByTheSameDamager()
    {
        var player = Battle();
        var enemy = Bot();
        var d = player.damageable;
        // 10 points per second for 2 seconds: after one second 990 is left and the effect is half
        // done.
        d.ApplyDOT(enemy.ViewId, 10, 2);
        var effect = player.GetEffect(EffectType.DamageDot);
        Engine.Step(0.5f);
        Engine.Step(0.5f);
        Assert.Equal((990f, 0.5f), (d.hitpoints, effect.progress));
        // A second dose from the same damager restarts the single effect instead of adding
        // another.
        d.ApplyDOT(enemy.ViewId, 10, 2);
        Assert.Single(player.currentEffects, e => e.type == EffectType.DamageDot);
        for (int i = 0; i < 4; i++) Engine.Step(0.5f);
        // After the restart, two more seconds take another 20, so 970 is left, and the effect then
        // ends.
        Assert.Equal((970f, null), (d.hitpoints, player.GetEffect(EffectType.DamageDot)));

        var remote = Remote();
        remote.damageable.ApplyDOT(player.ViewId, 10, 2);
        // A car this client does not own never starts the effect; it runs only on the owner's
        // side.
        Assert.Null(remote.GetEffect(EffectType.DamageDot));
    }

    [Fact]
    public void DamageDirectionIndicatorsPointAtEnemiesAndLightUpOnTheirHits()
    {
        var player = Battle();
        Bot(Team.Alpha, 1);
        var enemy = Bot();
        enemy.transform.position = new Vector3(20, 0, 40);
        Engine.Step(0f);
        var info = player.damageable.damagerInfos.Single();
        // The teammate gets no indicator; only the enemy does, pointing along (1, 0), with no
        // recent damage yet.
        Assert.Equal((enemy.ViewId, new Vector2(1, 0), 0f), (info.damagerViewId, info.dir, info.recentDamage));
        Hit(player, enemy, 50);
        enemy.transform.position = new Vector3(20, 0, -40);
        Engine.Step(1f);
        info = player.damageable.damagerInfos.Single();
        // With the enemy moved behind the car the direction is still (1, 0); one second after the
        // hit the recent damage has decayed to 0.5.
        Assert.Equal((new Vector2(1, 0), 0.5f), (info.dir, info.recentDamage));
        Engine.Step(1f);
        Engine.Step(0.5f);
        // Another 1.5 seconds halve it again, to 0.25.
        Assert.Equal(0.25f, player.damageable.damagerInfos.Single().recentDamage);
        Object.Destroy(enemy.gameObject);
        Engine.Step(0f);
        // The destroyed enemy's indicator is gone after two frames.
        Engine.Step(0f);
        Assert.Empty(player.damageable.damagerInfos);
    }

    // A new player's car takes less from other cars: scaled by its health and halved in the first battles, nothing when low
    // or from a first battle's killing blow; halved until the sixth victory.
    [Theory]
    [InlineData(0, 500, 100, 475)]
    [InlineData(0, 500, 600, 500)]
    [InlineData(1, 500, 100, 450)]
    [InlineData(1, 150, 100, 150)]
    [InlineData(3, 500, 100, 450)]
    [InlineData(6, 500, 100, 400)]
    public void NewPlayersTakeLessDamage(int victories, float hitpoints, float damage, float left)
    {
        var player = Battle(victories);
        var enemy = Bot();
        player.damageable.hitpoints = hitpoints;
        Hit(player, enemy, damage);
        // With no victories, 100 damage at 500 hit points leaves 475, so only 25 is taken; at one
        // victory 50 is taken; from six victories the full 100 is.
        Assert.Equal(left, player.damageable.hitpoints);
    }

    [Fact]
    public void InvincibleCarsTakeNoDamage()
    {
        var player = Battle();
        var enemy = Bot();
        var effect = player.AddEffect(EffectType.Invincibility);
        // Damage is refused both while the invincibility effect is on and while IsInvincible is
        // set; either one is enough.
        Hit(player, enemy, 100);
        player.RemoveEffect(effect);
        player.IsInvincible = true;
        player.damageable.RemoteApplyDamage(enemy.ViewId, player.ViewId, 100, false);
        Assert.Equal(1000f, player.damageable.hitpoints);
        player.IsInvincible = false;
        Hit(player, enemy, 100);
        Assert.Equal(900f, player.damageable.hitpoints);
    }

    [Fact]
    public void KillsCountAsCubeRamLongRangeKillsOrAssists()
    {
        var player = Battle();
        Resolve<MoneyModule>().AddTokens("RailGun", 30);
        SharedLogicCommand.WeaponsModule.UnlockWeapon("RailGun");
        SharedLogicCommand.CarsModule.SetActiveWeapon("RailGun");
        var mate = Bot(Team.Alpha, 1);
        var enemies = Enumerable.Range(0, 3).Select(i => Bot(Team.Beta, i)).ToArray();
        // Killing an enemy whose score is 1 counts as destroyed but shows no counter background in
        // the feed.
        enemies[0].CurrScore = 1;
        Hit(enemies[0], player, 2000);
        Assert.Equal((1, (string)null), (Results.BattleResult.Destroyed, Feed().counter));
        Hit(enemies[1], player, 2000, true);
        Assert.Equal(("RAMKILL", 1), (Feed().text, Results.BattleResult.RamKills));
        // With the RailGun active, a target 145 units away makes the kill a long-range kill.
        player.TargetSelector.DistanceToCar[enemies[2]] = 145;
        Hit(enemies[2], player, 2000);
        Assert.Equal(("LONGRANGEKILL", 3), (Feed().text, Results.BattleResult.Destroyed));
        var victim = Bot();
        Hit(victim, player, 100);
        // The player dealt 100 and the teammate made the kill, so the player gets an assist, which
        // adds nothing to Destroyed.
        Hit(victim, mate, 2000);
        Assert.Equal(("ASSIST", 3), (Feed().text, Results.BattleResult.Destroyed));
    }

    [Fact]
    public void NewBattleCombatCountersAndFeedEvents()
    {
        Battle();
        // The player's first respawn started the battle.
        var results = Results;
        Assert.Equal((true, "TeamDeathmatch", 1), (results.BattleResult.BattleStarted, results.BattleResult.GameMode, Resolve<GameStatisticsModule>().GetStartedMatches()));
        // Each counter method also posts its feed event, so the feed is checked right after each
        // call.
        results.OnRam();
        Assert.Equal(("RAM", 1), (Feed().text, results.BattleResult.RamStrikes));
        results.OnRamKill();
        Assert.Equal(("RAMKILL", 1), (Feed().text, results.BattleResult.RamKills));
        results.OnFlightDamage();
        Assert.Equal(("FLIGHT_DAMAGE", 1), (Feed().text, results.BattleResult.FlightDamages));
        results.OnLongRangeKill();
        Assert.Equal("LONGRANGEKILL", Feed().text);
        results.OnCubeKill();
        results.OnAssist();
        // The ram kill, the long-range kill and the cube kill bring Destroyed to 3; the assist
        // adds nothing.
        Assert.Equal(("ASSIST", 3), (Feed().text, results.BattleResult.Destroyed));
        results.KillUnderPickupDamageBonus();
        results.SmashBoxes(3);
        results.OnPickup();
        results.OnDeath();
        var result = results.BattleResult;
        Assert.Equal((1, 3, 1, 1), (result.KillUnderBonus, result.BoxesSmashed, result.Collected, result.Deaths));
    }

    [Fact]
    public void KillsWithinFourSecondsAreAMultikillAndOnlyABattlesFirstTwoDamagePickupsAreAnnounced()
    {
        var player = Battle();
        var results = Results;
        Engine.Step(5f);
        results.OnKill();
        Assert.Equal(("KILL", "event_bg_1"), Feed());
        // A kill 3.9 s after the previous one is a multikill.
        Engine.Step(3.9f);
        results.OnKill();
        Assert.Equal("MULTIKILL", Feed().text);
        // After a 4 s gap it is a plain kill again, but its background still counts up to the
        // third kill.
        Engine.Step(4f);
        results.OnKill();
        Assert.Equal(("KILL", "event_bg_3"), Feed());

        player.OnPickUp(PickableType.ExtraDamage);
        Assert.Equal(("PICKUP_DAMAGE", "event_bg_1"), Feed());
        player.OnPickUp(PickableType.ExtraDamage);
        Assert.Equal(("PICKUP_DAMAGE", "event_bg_2"), Feed());
        // A third damage pickup in one battle is not announced, so the assist stays in the feed.
        results.OnAssist();
        player.OnPickUp(PickableType.ExtraDamage);
        Assert.Equal("ASSIST", Feed().text);
        // Starting a new battle resets the count, so the next damage pickup is announced as the
        // first again.
        results.OnNewBattleStarted();
        player.OnPickUp(PickableType.ExtraDamage);
        Assert.Equal(("PICKUP_DAMAGE", "event_bg_1"), Feed());
    }

    // The player's damage and the damage he takes, saved when the app pauses; at the match's end the scoreboard's stars, the MVP
    // (a teammate dealt more), the teams' kills and the victory are the result registered.
    [Fact]
    public void DamageCrashSafeSaveAndTheMatchEndsResult()
    {
        var player = Battle();
        var mate = Bot(Team.Alpha, 1);
        var enemy = Bot();
        var results = Results;
        Hit(enemy, player, 50, true);
        Hit(enemy, mate, 80);
        // Two hits of 10.4 give 20.8 damage received, which the result holds as 21; the teammate's
        // 80 is not added to the player's Damage.
        Hit(player, enemy, 10.4f);
        Hit(player, enemy, 10.4f);
        Assert.Equal((50, 21), (results.BattleResult.Damage, results.BattleResult.DamageReceived));
        results.SendMessage("OnApplicationPause", true);
        var saved = Resolve<Storage>().GetString("Battle_Result_Save", "");
        // The pause stores the result as Base64 of its MessagePack form under
        // "Battle_Result_Save".
        Assert.Equal(MessagePackSerializer.Serialize(results.BattleResult), System.Convert.FromBase64String(saved));

        var scoreboard = new ScoreboardState { AlphaScore = 10, BetaScore = 7, Players = { new ScoreboardPlayerState { UnitId = player.UnitId, Team = Team.Alpha, Kills = 10 },
            new ScoreboardPlayerState { UnitId = enemy.UnitId, Team = Team.Beta, Kills = 7 } } };
        ServerSend(new DesertWarsServerMessage { ScoreboardState = scoreboard, MatchEnd = true });
        var result = results.BattleResult;
        // The teammate's 80 beats the player's 50, so the player is not MVP; the six earlier wins
        // plus this one make 7 matches won.
        Assert.Equal((true, 10, 7, true, false, false, true, 7), (result.Victory, result.PlayerTeamKills, result.EnemyTeamKills, result.MostKills, result.MostPickups, result.MVP,
            result.Processed, Resolve<ExperienceModule>().MatchesWon));
        // Without the optional scoreboard the end still records the defeat.
        results._scoreboardStateHolder = null;
        results.OnBattleEnd(false);
        Assert.False(results.BattleResult.Victory);
    }

    // A health pack as its prefab holds it: the pickable with its lights (the high-quality particles, the low-quality ray),
    // trigger, model and pickup effect, a body, and the network view of a scene object.
    static PickupItem Pickup(PickableType type = PickableType.PickableHealth)
    {
        var go = new GameObject("Pickup", typeof(Rigidbody), typeof(PhotonView));
        // The view id 5 is the item id that the scoreboard and the server messages use.
        go.GetComponent<PhotonView>().viewID = 5;
        go.SetActive(false);
        var ray = BootScene.Child("LightRay", go.transform).AddComponent<MeshRenderer>();
        ray.sharedMaterial = new Material((Shader)null);
        Set(ray.gameObject.AddComponent<LightRay>(), "_renderer", ray);
        // Builds the pickable's child parts named light, trigger and model, which the Light helper
        // and the assertions below find by name.
        var item = BootScene.Parts(go.AddComponent<PickupItem>(), "_light", typeof(ParticleSystem), "_trigger", typeof(GameObject), "_model", typeof(GameObject));
        foreach (var (field, value) in new (string, object)[] { ("_pickableType", type), ("spawnPointId", 4), ("_lightLowQuality", ray.transform),
            ("_lightLowQualityRay", ray.GetComponent<LightRay>()), ("_baseGrad", new Gradient()), ("_blueGrad", new Gradient()), ("_redGrad", new Gradient()),
            ("_pickupEffectPrefab", Engine.CreatePrefab("PickupEffect").transform) })
            Set(item, field, value);
        go.SetActive(true);
        return item;
    }

    static ParticleSystem Light(PickupItem item) => item.transform.Find("light").GetComponent<ParticleSystem>();

    static Color RayColor(PickupItem item) => item.transform.Find("LightRay").GetComponent<Renderer>().material.color;

    [Fact]
    public void PickupOwnerIsFoundOnTheScoreboardAndEnabledItemsAreRegistered()
    {
        EnterBattle();
        var item = Pickup();
        // The owner is the unit whose scoreboard items hold this item's id 5, so unit 3.
        SendScoreboard(new ScoreboardPlayerState { UnitId = 2, Items = { 4 } }, new ScoreboardPlayerState { UnitId = 3, Items = { 5 } });
        Assert.Equal(3, item.OwnerId);
        // When no unit holds the item, the owner is cleared.
        SendScoreboard(new ScoreboardPlayerState { UnitId = 3, Items = { 6 } });
        Assert.Null(item.OwnerId);

        Assert.Equal((true, false), (PickupItem.AllPickupItems.Contains(item), PickupItem.DisabledPickupItems.Contains(item)));
        // Disabling moves the item from the enabled list to the disabled list; destroying it
        // removes it from both.
        item.gameObject.SetActive(false);
        Assert.Equal((false, true), (PickupItem.AllPickupItems.Contains(item), PickupItem.DisabledPickupItems.Contains(item)));
        Object.Destroy(item.gameObject);
        Engine.Step(0f);
        Assert.DoesNotContain(item, PickupItem.DisabledPickupItems);
    }

    [Fact]
    public void PickupIsRequestedOnceByTheOwnCarAndAppliedOnTheServersEcho()
    {
        var player = Battle();
        var item = Pickup();
        player.damageable.hitpoints = 500;
        var requested = new List<int>();
        System.Action<int> onPickedUp = requested.Add;
        PickupItem.PickedUp += onPickedUp;
        // The second trigger is ignored while the first request is pending, so PickedUp fires
        // once, with spawn point 4.
        item.SendMessage("OnTriggerEnter", player.damageable.hitBox);
        item.SendMessage("OnTriggerEnter", player.damageable.hitBox);
        PickupItem.PickedUp -= onPickedUp;
        Assert.True(item.SentPickup);
        Assert.Equal(4, Assert.Single(requested));

        Engine.Step(0f);
        // The server's echo clears the pending flag, counts one pickup and heals 250, from 500 to
        // 750.
        Assert.Equal((false, 1, 750f), (item.SentPickup, Results.BattleResult.Collected, player.damageable.hitpoints));
        var pickup = Sent().OnPickupItem;
        Assert.Equal((5, 4, player.ViewId, PickableType.PickableHealth), (pickup.ItemId, pickup.PickupSpawnpointId, pickup.PlayerPhotonViewId, pickup.PickableType));
        // The player's own pickup turns the ray blue and brings the light to full alpha.
        Assert.Equal((Color.blue, 1f), (RayColor(item), Light(item).startColor.a));
        Assert.Equal((false, false), (item.transform.Find("trigger").gameObject.activeSelf, item.transform.Find("model").gameObject.activeSelf));
        Assert.Contains("PickUp", MasterAudio.Played);
        Assert.NotNull(GameObject.Find("PickupEffect(Clone)"));
        Engine.Step(1.5f);
        Assert.False(item.gameObject.activeSelf);
    }

    [Fact]
    public void PickupIsRefusedToOtherCollidersDeadOrRemoteCarsAndANewPlayersLeadingEnemyBots()
    {
        var player = Battle(0);
        var item = Pickup();
        var bot = Bot();
        bot.CurrScore = 3;
        // A child collider of the hit box, a remote car, a dead car and a leading enemy bot (score
        // 3, with the player at zero victories) are all refused.
        item.SendMessage("OnTriggerEnter", player.damageable.hitBox.transform.Find("Front").GetComponent<Collider>());
        item.SendMessage("OnTriggerEnter", Remote().damageable.hitBox);
        item.SendMessage("OnTriggerEnter", bot.damageable.hitBox);
        player.damageable.isAlive = false;
        item.SendMessage("OnTriggerEnter", player.damageable.hitBox);
        Assert.False(item.SentPickup);
        // At score 2 the same bot may take the pickup.
        bot.CurrScore = 2;
        item.SendMessage("OnTriggerEnter", bot.damageable.hitBox);
        Assert.True(item.SentPickup);
    }

    [Fact]
    public void AnEnemysPickupTurnsTheLightRedLowQualityShowsOnlyTheRayAndAHiddenItemIgnoresPickups()
    {
        var player = Battle();
        Resolve<QualitySettingsManager>().SetQualityByUserChoice(QualityLevel.Low);
        var item = Pickup();
        // At low quality only the ray is shown; the particle light stays hidden.
        Assert.Equal((false, true), (Light(item).gameObject.activeSelf, item.transform.Find("LightRay").gameObject.activeSelf));
        var bot = Bot();
        item.SendMessage("OnTriggerEnter", bot.damageable.hitBox);
        Engine.Step(0f);
        Assert.Equal(Color.red, RayColor(item));
        Engine.Step(1.5f);
        player.damageable.hitpoints = 500;
        item.SentPickup = true;
        // The item is already hidden, so the echo only clears the pending flag: no heal and no
        // pickup is counted.
        item.PunPickup(player.ViewId, new PhotonMessageInfo(PhotonNetwork.player, 0));
        Assert.Equal((false, 500f, 0), (item.SentPickup, player.damageable.hitpoints, Results.BattleResult.Collected));
    }

    [Fact]
    public void PickupIsDroppedRespawnedLitAndSynced()
    {
        Battle(mode: GameMode.GrabPoints);
        var item = Pickup();
        Engine.Step(0.5f);
        // 0.5 s after spawning, the light's alpha has reached 0.4.
        Assert.Equal(0.4f, Light(item).startColor.a, 3);

        item.Drop(new Vector3(1, 0, 1), true);
        Assert.Equal(5, Sent().OnDropItem.ItemId);
        item.gameObject.SetActive(false);
        Engine.Step(0f);
        // The dropped item is re-enabled and thrown on the next fixed step.
        Engine.Step(Time.fixedDeltaTime);
        var velocity = item.GetComponent<Rigidbody>().velocity;
        Assert.True(item.gameObject.activeSelf);
        // The throw speed is checked against ranges, both sideways and upward.
        Assert.InRange(new Vector2(velocity.x, velocity.z).magnitude, 165f, 330f);
        Assert.InRange(velocity.y, 900f, 1100f);

        var written = new PhotonStream(true, null);
        item.OnPhotonSerializeView(written, default);
        // Only one value is written per update: the position, which a read applies directly.
        Assert.Single(written.ToArray());
        item.OnPhotonSerializeView(new PhotonStream(false, new object[] { new Vector3(5, 0, 5) }), default);
        Assert.Equal(new Vector3(5, 0, 5), item.transform.position);
    }

    [Fact]
    public void RespawnIsIgnoredWhereDropsAreForbiddenAndCancelsAPendingDisable()
    {
        var player = Battle(mode: GameMode.GrabPoints);
        var item = Pickup();
        item.SendMessage("OnTriggerEnter", player.damageable.hitBox);
        Engine.Step(0f);
        // The respawn cancels the disable that the pickup had scheduled, so the item is still
        // shown after 1.5 s.
        item.PunRespawn(new Vector3(1, 0, 1), Vector3.zero);
        Engine.Step(1.5f);
        Assert.Equal((true, new Vector3(1, 0, 1)), (item.gameObject.activeSelf, item.transform.position));

        GameModePicker.GameMode = GameMode.TeamDeathmatch;
        // In TeamDeathmatch drops are not allowed, so the respawn is ignored and the item stays
        // where it was.
        item.PunRespawn(new Vector3(2, 0, 2), Vector3.zero);
        Assert.Equal(new Vector3(1, 0, 1), item.transform.position);
    }
}

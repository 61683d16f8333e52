/*
 * Starts a MatchmakerServer built with port 0 and reads its real Port back, so each test uses its
 * own server. Connection boots, optionally registers a RequestQueue, points the config at the
 * server, picks the debug mode and only then adds the connection and client components. It
 * finishes with a step, so their set-up sees that configuration. Until alternates engine frames
 * with 5 ms sleeps, which gives the socket traffic time between frames, and gives up after five
 * seconds.
 */
using System;
using System.Threading;
using DesertWars;
using DesertWars.Matchmaker;
using LordaraLib.ClientConfig;
using LordaraLib.MatchmakerShared;
using LordaraLib.ServerClientUtils;
using LordaraLib.SharedLogic.Modules;
using UnityDI;
using UnityEngine;
using Xunit;

// The matchmaker client on the battle level's Photon connection (in the debug mode, which needs no picker), with the matchmaker
// stand-in on this machine.
public class MatchmakerTests : SceneTest
{
    static T Resolve<T>() => ContainerHolder.Container.Resolve<T>();

    // Frames, with a short wait for the sockets, until done (at most 5 s).
    static void Until(Func<bool> done)
    {
        for (var end = DateTime.Now.AddSeconds(5); !done() && DateTime.Now < end; Thread.Sleep(5)) Engine.Step(0f);
        // The condition is checked once more after the loop, so a timeout fails the test.
        Assert.True(done());
    }

    static ConnectAndJoinToGrabPoints Connection(int port, Guid? playerId = null)
    {
        BootScene.Load();
        // The RequestQueue is registered after the boot, so later lookups get this player id;
        // Guid.Empty is how the kick test provokes a BadRequest.
        if (playerId != null) ContainerHolder.Container.RegisterInstance(new RequestQueue(playerId.Value));
        (Resolve<Config>().UseMatchmaker, Resolve<Config>().MatchmakerURL) = (true, "localhost:" + port);
        GameModePicker.GameMode = GameMode.DebugScene;
        var go = new GameObject("PhotonConnection");
        var connection = go.AddComponent<ConnectAndJoinToGrabPoints>();
        go.AddComponent<MatchmakerClient>();
        Engine.Step(0f);
        return connection;
    }

    [Fact]
    public void SetupHoldsPhotonBackAndConnectRegistersThePlayerAtTheConfiguredMatchmaker()
    {
        using var server = new MatchmakerServer(0);
        var connection = Connection(server.Port);
        Assert.False(connection.AutoConnect || PhotonNetwork.connected);
        // The player should be the first entry in server.Players, paired with its experience tier.
        Until(() => Array.IndexOf(server.Players, (Resolve<RequestQueue>().PlayerId, Resolve<ExperienceModule>().Tier)) == 0);
    }

    [Fact]
    public void StateMachineHostsTheOfferedMatchAndAcceptsItOnceThePhotonRoomIsUp()
    {
        using var server = new MatchmakerServer(0);
        var connection = Connection(server.Port);
        Until(() => PhotonNetwork.inRoom);
        // The first player hosts, and the Photon room carries the connection's RoomId as its name.
        Assert.Equal((true, connection.RoomId), (connection.IsHost, PhotonNetwork.room.Name));
        // The host accepted: the next player is sent to its room.
        using var next = MatchmakerClientFactory.CreateTcp<DesertWarsMatchmakerRequest, DesertWarsMatch, MatchingStats>("localhost", server.Port);
        DesertWarsMatch match = null;
        // The handler keeps the match and returns true once one has arrived.
        next.OnJoinMatch += joined => (match = joined) != null;
        // Registration waits until the socket can be written to.
        Until(() => next.CanWrite);
        next.Register(new ClientMatchmakerRegister<DesertWarsMatchmakerRequest> { MatchParams = new DesertWarsMatchmakerRequest { PlayerId = Guid.NewGuid() } });
        Until(() => match != null);
        Assert.Equal(connection.RoomId, match.Id.ToString());
    }

    [Fact]
    public void KickIsLoggedWithItsReasonAndAPauseWithoutPhotonDropsTheMatchmaker()
    {
        using var server = new MatchmakerServer(0);
        var connection = Connection(server.Port, Guid.Empty);
        // The kick is logged with its reason and state, and after it Photon auto-connect is turned
        // on.
        Assert.Contains("MM: Kicked. Reason: BadRequest State: RequestSent", Log(() => Until(() => connection.AutoConnect)));
        Engine.Step(0f);
        var mm = connection.GetComponent<MatchmakerClient>();
        mm.Connect();
        // A pause while Photon is connected keeps the matchmaker; once Photon has disconnected, a
        // pause drops the matchmaker too.
        Assert.DoesNotContain("MM: Disconnect", Log(() => mm.SendMessage("OnApplicationPause", true)));
        PhotonNetwork.Disconnect();
        Assert.Contains("MM: Disconnect", Log(() => mm.SendMessage("OnApplicationPause", true)));
    }

    [Fact]
    public void ConnectionTimeoutIsLoggedAndPhotonConnectsWithoutTheMatchmaker()
    {
        int port;
        // The port belongs to a server that has already been disposed, so nothing is listening
        // there.
        using (var closed = new MatchmakerServer(0)) port = closed.Port;
        var connection = Connection(port);
        Time.fixedDeltaTime = 60f;
        // The ten-second step passes the connection timeout, and the two zero steps let the
        // fallback connect Photon on its own.
        Assert.Contains("MM: Connection timed out", Log(() => { Engine.Step(10f); Engine.Step(0f); Engine.Step(0f); }));
        Assert.True(connection.AutoConnect && PhotonNetwork.connected);
    }
}

// Stand-in for the game's matchmaker, on this machine: asks the first player waiting to host a new match and sends the next ones to it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using LordaraLib.MatchmakerShared;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

// Lines of JSON, one message a line, named by its one property. A client sends {"Register":{"PlayerId":guid,"Tier":int}} and,
// asked to host, {"Answer":bool}; the matchmaker sends {"Host":{"Id":guid}}, {"Join":{"Id":guid}} or {"Kicked":reason}. Tiers
// are not compared: once the host accepts, every player waiting or registering later joins its match. A match closes when its
// host refuses it or leaves, and the next player waiting is asked to host. Any other line (one it cannot read, a register
// without a player id, a second register) is kicked as BadRequest.
public sealed class MatchmakerServer : IDisposable
{
    readonly TcpListener _listener;
    readonly List<Player> _players = new List<Player>();
    Player _host;
    bool _accepted;
    Guid _match;

    class Player
    {
        public TcpClient Client;
        public StreamWriter Writer;
        public Guid Id;
        public int Tier;
        public bool Registered, Placed;
    }

    // Port 0 takes a free port.
    public MatchmakerServer(int port)
    {
        _listener = new TcpListener(IPAddress.Loopback, port);
        _listener.Start();
        new Thread(Accept) { IsBackground = true }.Start();
    }

    public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;

    // The players registered on open connections, with their tiers.
    public (Guid PlayerId, int Tier)[] Players
    {
        get { lock (_players) return _players.Where(p => p.Registered).Select(p => (p.Id, p.Tier)).ToArray(); }
    }

    void Accept()
    {
        try
        {
            while (true)
            {
                var player = new Player { Client = _listener.AcceptTcpClient() };
                player.Writer = new StreamWriter(player.Client.GetStream()) { AutoFlush = true };
                lock (_players) _players.Add(player);
                new Thread(() => Serve(player)) { IsBackground = true }.Start();
            }
        }
        catch (Exception e) when (e is SocketException || e is ObjectDisposedException)
        {
            // Disposed.
        }
    }

    void Serve(Player player)
    {
        try
        {
            var reader = new StreamReader(player.Client.GetStream());
            for (string line; (line = reader.ReadLine()) != null;)
            {
                lock (_players) Handle(player, line);
            }
        }
        catch (Exception e) when (e is IOException || e is ObjectDisposedException)
        {
        }
        player.Client.Close();
        lock (_players)
        {
            _players.Remove(player);
            if (player == _host) CloseMatch();
        }
    }

    void Handle(Player player, string line)
    {
        JObject message;
        try { message = JObject.Parse(line); }
        catch (JsonReaderException) { message = null; }
        var register = message?["Register"] as JObject;
        if (player == _host && !_accepted && message?["Answer"]?.Type == JTokenType.Boolean)
        {
            if ((bool)message["Answer"])
            {
                _accepted = true;
                foreach (var waiting in _players.Where(p => p.Registered && !p.Placed)) Place(waiting);
            }
            else CloseMatch();
        }
        else if (!player.Registered && Guid.TryParse(register?["PlayerId"]?.ToString(), out player.Id) && player.Id != Guid.Empty &&
                 register["Tier"]?.Type == JTokenType.Integer)
        {
            (player.Registered, player.Tier) = (true, (int)register["Tier"]);
            Place(player);
        }
        else
        {
            Send(player, "Kicked", KickReason.BadRequest.ToString());
            player.Client.Close();
        }
    }

    // Asks the player to host a new match when there is none, or sends it to the accepted one; else it waits for the host.
    void Place(Player player)
    {
        if (_host == null)
        {
            (_host, _accepted, _match) = (player, false, Guid.NewGuid());
            Send(player, "Host", new JObject { ["Id"] = _match });
        }
        else if (_accepted) Send(player, "Join", new JObject { ["Id"] = _match });
        else return;
        player.Placed = true;
    }

    void CloseMatch()
    {
        _host = null;
        var next = _players.FirstOrDefault(p => p.Registered && !p.Placed);
        if (next != null) Place(next);
    }

    static void Send(Player to, string name, JToken value)
    {
        try
        {
            to.Writer.WriteLine(new JObject { [name] = value }.ToString(Formatting.None));
        }
        catch (Exception e) when (e is IOException || e is ObjectDisposedException)
        {
            // The player's own thread removes it.
        }
    }

    public void Dispose()
    {
        _listener.Stop();
        lock (_players)
        {
            foreach (var player in _players) player.Client.Close();
        }
    }
}

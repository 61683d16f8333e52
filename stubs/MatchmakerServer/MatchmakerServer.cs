// Stand-in for the game's matchmaker, on this machine: asks the first player waiting to host a new match and sends the next ones to it.
using System;
using System.Linq;
using LordaraLib.MatchmakerShared;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

// Lines of JSON, one message a line, named by its one property. A client sends {"Register":{"PlayerId":guid,"Tier":int}} and,
// asked to host, {"Answer":bool}; the matchmaker sends {"Host":{"Id":guid}}, {"Join":{"Id":guid}} or {"Kicked":reason}. Tiers
// are not compared: once the host accepts, every player waiting or registering later joins its match. A match closes when its
// host refuses it or leaves, and the next player waiting is asked to host. Any other line (one it cannot read, a register
// without a player id, a second register) is kicked as BadRequest.
public sealed class MatchmakerServer : TcpLineServer<MatchmakerServer.Player>
{
    Player _host;
    bool _accepted;
    Guid _match;

    public class Player : TcpLineConnection
    {
        public Guid Id;
        public int Tier;
        public bool Registered, Placed;
    }

    public MatchmakerServer(int port) : base(port)
    {
    }

    // The players registered on open connections, with their tiers.
    public (Guid PlayerId, int Tier)[] Players
    {
        get { lock (Connections) return Connections.Where(p => p.Registered).Select(p => (p.Id, p.Tier)).ToArray(); }
    }

    protected override void Closed(Player player)
    {
        if (player == _host) CloseMatch();
    }

    protected override void Handle(Player player, string line)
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
                foreach (var waiting in Connections.Where(p => p.Registered && !p.Placed)) Place(waiting);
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
        var next = Connections.FirstOrDefault(p => p.Registered && !p.Placed);
        if (next != null) Place(next);
    }

    static void Send(Player to, string name, JToken value) => Write(to, new JObject { [name] = value }.ToString(Formatting.None));
}

// Stand-in for the game's chat server, on this machine: keeps the players' names and channels and relays each line to the channel.
using System;
using System.Linq;

// Lines of URL-escaped fields between spaces. A client sends "join <player id> <name> <channel>" (answered "joined <channel>"),
// "name <name>" and "send <id> <text>" (answered "result <id> <result>", then relayed as "message <name> <text>"). A
// player's new connection replaces the old one.
public sealed class ChatServer : TcpLineServer<ChatServer.Member>
{
    public class Member : TcpLineConnection
    {
        public string Id, Name, Channel;
    }

    public ChatServer(int port) : base(port)
    {
    }

    protected override void Handle(Member member, string line)
    {
        var fields = line.Split(' ').Select(Uri.UnescapeDataString).ToArray();
        switch (fields[0])
        {
            case "join":
                foreach (var old in Connections.Where(m => m != member && m.Id == fields[1])) old.Client.Close();
                (member.Id, member.Name, member.Channel) = (fields[1], fields[2], fields[3]);
                Send(member, "joined", member.Channel);
                break;
            case "name":
                member.Name = fields[1];
                break;
            case "send":
                var channel = Connections.Where(m => member.Channel != null && m.Channel == member.Channel).ToArray();
                Send(member, "result", fields[1], channel.Length > 0 ? "Delivered to " + channel.Length : "Not in a channel");
                foreach (var to in channel) Send(to, "message", member.Name, fields[2]);
                break;
        }
    }

    static void Send(Member to, params string[] fields) => Write(to, string.Join(" ", fields.Select(Uri.EscapeDataString)));
}

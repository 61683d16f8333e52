// Stand-in for the game's chat server, on this machine: keeps the players' names and channels and relays each line to the channel.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

// Lines of URL-escaped fields between spaces. A client sends "join <player id> <name> <channel>" (answered "joined <channel>"),
// "name <name>" and "send <id> <text>" (answered "result <id> <result>", then relayed as "message <name> <text>"). A
// player's new connection replaces the old one.
public sealed class ChatServer : IDisposable
{
    readonly TcpListener _listener;
    readonly List<Member> _members = new List<Member>();

    class Member
    {
        public TcpClient Client;
        public StreamWriter Writer;
        public string Id, Name, Channel;
    }

    public ChatServer(int port)
    {
        _listener = new TcpListener(IPAddress.Loopback, port);
        _listener.Start();
        new Thread(Accept) { IsBackground = true }.Start();
    }

    void Accept()
    {
        try
        {
            while (true)
            {
                var member = new Member { Client = _listener.AcceptTcpClient() };
                member.Writer = new StreamWriter(member.Client.GetStream()) { AutoFlush = true };
                lock (_members) _members.Add(member);
                new Thread(() => Serve(member)) { IsBackground = true }.Start();
            }
        }
        catch (Exception e) when (e is SocketException || e is ObjectDisposedException)
        {
            // Disposed.
        }
    }

    void Serve(Member member)
    {
        try
        {
            var reader = new StreamReader(member.Client.GetStream());
            for (string line; (line = reader.ReadLine()) != null;)
            {
                var fields = line.Split(' ').Select(Uri.UnescapeDataString).ToArray();
                lock (_members) Handle(member, fields);
            }
        }
        catch (Exception e) when (e is IOException || e is ObjectDisposedException)
        {
        }
        lock (_members) _members.Remove(member);
        member.Client.Close();
    }

    void Handle(Member member, string[] fields)
    {
        switch (fields[0])
        {
            case "join":
                foreach (var old in _members.Where(m => m != member && m.Id == fields[1])) old.Client.Close();
                (member.Id, member.Name, member.Channel) = (fields[1], fields[2], fields[3]);
                Send(member, "joined", member.Channel);
                break;
            case "name":
                member.Name = fields[1];
                break;
            case "send":
                var channel = _members.Where(m => member.Channel != null && m.Channel == member.Channel).ToArray();
                Send(member, "result", fields[1], channel.Length > 0 ? "Delivered to " + channel.Length : "Not in a channel");
                foreach (var to in channel) Send(to, "message", member.Name, fields[2]);
                break;
        }
    }

    static void Send(Member to, params string[] fields)
    {
        try
        {
            to.Writer.WriteLine(string.Join(" ", fields.Select(Uri.EscapeDataString)));
        }
        catch (Exception e) when (e is IOException || e is ObjectDisposedException)
        {
            // The member's own thread removes it.
        }
    }

    public void Dispose()
    {
        _listener.Stop();
        lock (_members)
        {
            foreach (var member in _members) member.Client.Close();
        }
    }
}

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading;

namespace LordaraLib.ChatClient
{
    // The chat server's client: a TCP connection that joins a channel under the player's name, sends lines and receives the
    // channel's lines. Each line holds its fields URL-escaped, between spaces. The socket is read on its own thread, and what
    // it read is raised as events by Update, once a frame, on the game's thread.
    public class ChatClientLidgren
    {
        public enum STATE { STATE_OFFLINE, STATE_CONNECTED }

        public STATE State { get; private set; }

        public event Action OnConnected = () => { };
        public event Action OnDisconnected = () => { };
        public event Action<string, string> OnReceiveMessage = (from, message) => { };
        public event Action<string> OnJoinChannel = channel => { };
        public event Action<string> OnLeaveChannel = channel => { };

        private readonly ConcurrentQueue<KeyValuePair<TcpClient, string[]>> _received = new ConcurrentQueue<KeyValuePair<TcpClient, string[]>>();
        private readonly Dictionary<int, Action<string>> _results = new Dictionary<int, Action<string>>();
        private string _name, _ip, _channel, _joinedChannel;
        private int _port, _lastMessageId;
        private Guid _playerId;
        private TcpClient _client;
        private StreamWriter _writer;

        public void Init(string name, string ip, int port)
        {
            _name = name;
            _ip = ip;
            _port = port;
        }

        // A connection made before is dropped without events.
        public void Connect(string channel, Guid playerId)
        {
            Close();
            _channel = channel;
            _playerId = playerId;
            var client = _client = new TcpClient();
            var (ip, port) = (_ip, _port);
            new Thread(() => Read(client, ip, port)) { IsBackground = true }.Start();
        }

        // Ends the connection or the attempt: the channel is left and OnDisconnected is raised.
        public void Disconnect()
        {
            if (_client == null) return;
            var channel = _joinedChannel;
            Close();
            if (channel != null) OnLeaveChannel(channel);
            OnDisconnected();
        }

        public void RenamePlayer(string name)
        {
            _name = name;
            if (State == STATE.STATE_CONNECTED) Write("name", name);
        }

        // The server answers each message with its result; offline, the result is told at once.
        public void SendChatMessage(string message, Action<string> callback)
        {
            if (State != STATE.STATE_CONNECTED)
            {
                callback("Not connected");
                return;
            }
            _results[++_lastMessageId] = callback;
            Write("send", _lastMessageId.ToString(), message);
        }

        // Raises what the socket read since the last call, of the current connection only.
        public void Update()
        {
            while (_received.TryDequeue(out var received))
            {
                if (received.Key != _client) continue;
                var fields = received.Value;
                switch (fields[0])
                {
                    case "connected":
                        State = STATE.STATE_CONNECTED;
                        _writer = new StreamWriter(_client.GetStream()) { AutoFlush = true };
                        Write("join", _playerId.ToString(), _name, _channel);
                        OnConnected();
                        break;
                    case "joined":
                        _joinedChannel = fields[1];
                        OnJoinChannel(fields[1]);
                        break;
                    case "message":
                        OnReceiveMessage(fields[1], fields[2]);
                        break;
                    case "result":
                        if (_results.Remove(int.Parse(fields[1]), out var callback)) callback(fields[2]);
                        break;
                    case "disconnected":
                        Disconnect();
                        break;
                }
            }
        }

        // On the connection's thread: connects, then queues each line read until the connection ends.
        private void Read(TcpClient client, string ip, int port)
        {
            try
            {
                client.Connect(ip, port);
                _received.Enqueue(new KeyValuePair<TcpClient, string[]>(client, new[] { "connected" }));
                var reader = new StreamReader(client.GetStream());
                for (string line; (line = reader.ReadLine()) != null;)
                {
                    _received.Enqueue(new KeyValuePair<TcpClient, string[]>(client, line.Split(' ').Select(Uri.UnescapeDataString).ToArray()));
                }
            }
            catch (Exception e) when (e is SocketException || e is IOException || e is ObjectDisposedException)
            {
            }
            _received.Enqueue(new KeyValuePair<TcpClient, string[]>(client, new[] { "disconnected" }));
        }

        private void Write(params string[] fields)
        {
            try
            {
                _writer.WriteLine(string.Join(" ", fields.Select(Uri.EscapeDataString)));
            }
            catch (IOException)
            {
                // The connection's thread reports the lost connection.
            }
        }

        private void Close()
        {
            _client?.Close();
            _client = null;
            _writer = null;
            _joinedChannel = null;
            _results.Clear();
            State = STATE.STATE_OFFLINE;
        }
    }
}

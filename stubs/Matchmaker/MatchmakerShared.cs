// Stand-in for the studio's matchmaker client library: a TCP client that registers with the matchmaker and raises its answers on the game's thread.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using Newtonsoft.Json;
using UnityEngine;

// Lines of JSON, one message a line, named by its one property: the client sends {"Register": request} and, asked to host,
// {"Answer": bool}; the matchmaker sends {"Host": match}, {"Join": match} and {"Kicked": reason}.
namespace LordaraLib.MatchmakerShared
{
    public class ClientMatchmakerRegister<T> { public T MatchParams; }

    // A match the matchmaker asks this client to host; the host answers once, when it is ready.
    public class JoinMatchPromise<T>
    {
        public T Match;
        internal Func<bool, bool> Send;
        private bool _answered;

        // Sends the answer; false when it was given before or the connection is gone.
        public bool TryAnswer(bool answer)
        {
            if (_answered) return false;
            _answered = true;
            return Send(answer);
        }
    }

    // Why the matchmaker dropped this client: a request it could not take (unreadable, or without a player id).
    public enum KickReason { BadRequest }

    // The matchmaker's queue figures; this client asks for none.
    public class MatchingStats { }

    // Connects on its own thread and queues the lines it reads; after the game's next Update they are raised as events, on the
    // game's thread. A host offer answered by OnHostMatch (true or false) is answered at once; null leaves it to the promise.
    public class MatchmakerTcpClient<TRequest, TMatch, TStats> : IDisposable
    {
        private class Message
        {
            public TRequest Register;
            public bool? Answer;
            public TMatch Host, Join;
            public KickReason? Kicked;
        }

        private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore };

        public event Func<JoinMatchPromise<TMatch>, bool?> OnHostMatch;
        public event Func<TMatch, bool> OnJoinMatch;
        public event Action<KickReason> OnKicked;

        private readonly TcpClient _client = new TcpClient();
        private readonly ConcurrentQueue<string> _received = new ConcurrentQueue<string>();
        private volatile StreamWriter _writer;

        internal MatchmakerTcpClient(string host, int port)
        {
            Engine.Updated += Raise;
            new Thread(() => Read(host, port)) { IsBackground = true }.Start();
        }

        // Connected, until the connection ends or the client is disposed.
        public bool CanWrite => _writer != null;

        public void Register(ClientMatchmakerRegister<TRequest> register) => Write(new Message { Register = register.MatchParams });

        public void Dispose()
        {
            Engine.Updated -= Raise;
            _writer = null;
            _client.Close();
        }

        private void Raise()
        {
            while (_received.TryDequeue(out var line))
            {
                var message = JsonConvert.DeserializeObject<Message>(line);
                if (message.Host != null)
                {
                    var promise = new JoinMatchPromise<TMatch> { Match = message.Host, Send = answer => Write(new Message { Answer = answer }) };
                    var answer = OnHostMatch?.Invoke(promise);
                    if (answer != null) promise.TryAnswer(answer.Value);
                }
                if (message.Join != null) OnJoinMatch?.Invoke(message.Join);
                if (message.Kicked != null) OnKicked?.Invoke(message.Kicked.Value);
            }
        }

        // On the connection's thread: connects, then queues each line read until the connection ends.
        private void Read(string host, int port)
        {
            try
            {
                _client.Connect(host, port);
                var stream = _client.GetStream();
                _writer = new StreamWriter(stream) { AutoFlush = true };
                var reader = new StreamReader(stream);
                for (string line; (line = reader.ReadLine()) != null;) _received.Enqueue(line);
            }
            // A client disposed while connecting has no socket left: NullReferenceException.
            catch (Exception e) when (e is SocketException || e is IOException || e is ObjectDisposedException || e is InvalidOperationException || e is NullReferenceException)
            {
            }
            _writer = null;
        }

        private bool Write(Message message)
        {
            var writer = _writer;
            if (writer == null) return false;
            try
            {
                writer.WriteLine(JsonConvert.SerializeObject(message, Settings));
                return true;
            }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException)
            {
                return false;
            }
        }
    }

    public static class MatchmakerClientFactory
    {
        // A client that starts connecting to the matchmaker at once.
        public static MatchmakerTcpClient<TRequest, TMatch, TStats> CreateTcp<TRequest, TMatch, TStats>(string host, int port) =>
            new MatchmakerTcpClient<TRequest, TMatch, TStats>(host, port);
    }
}

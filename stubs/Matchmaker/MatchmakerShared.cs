// SKELETON stand-in for the studio's matchmaker library.
using System;

namespace LordaraLib.MatchmakerShared
{
    public class ClientMatchmakerRegister<T> { public T MatchParams; }

    public class JoinMatchPromise<T>
    {
        public T Match;
        public bool TryAnswer(bool answer) => throw new NotImplementedException("SKELETON");
    }

    public enum KickReason { }

    public class MatchingStats { }

    public class MatchmakerTcpClient<TRequest, TMatch, TStats> : IDisposable
    {
        public event Func<JoinMatchPromise<TMatch>, bool?> OnHostMatch;
        public event Func<TMatch, bool> OnJoinMatch;
        public event Action<KickReason> OnKicked;
        public bool CanWrite => throw new NotImplementedException("SKELETON");
        public void Register(ClientMatchmakerRegister<TRequest> register) => throw new NotImplementedException("SKELETON");
        public void Dispose() => throw new NotImplementedException("SKELETON");
    }

    public static class MatchmakerClientFactory
    {
        public static MatchmakerTcpClient<TRequest, TMatch, TStats> CreateTcp<TRequest, TMatch, TStats>(string host, int port) => throw new NotImplementedException("SKELETON");
    }
}

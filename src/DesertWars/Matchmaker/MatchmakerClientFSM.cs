using System;

namespace DesertWars.Matchmaker
{
    // SKELETON
    public class MatchmakerClientFSM
    {
        public enum MatchmakerClientEvent { Inited, Connect, Connected, Error, Sent, Host, Join, ErrorReported }

        public enum MatchmakerClientState { None, WaitForConnect, Connecting, Requesting, RequestSent, Hosting, Joining, WaitJoin, Error }

        public event Action<MatchmakerClientState> EnterState;

        public MatchmakerClientState State { get; private set; }

        public void ProcessEvent(MatchmakerClientEvent e) => throw new NotImplementedException("SKELETON");
    }
}

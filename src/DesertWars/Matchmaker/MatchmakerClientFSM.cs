using System;

namespace DesertWars.Matchmaker
{
    // The matchmaker client's state machine: each event moves it to the next state and every state entry is raised. An error
    // leads to Error from any state. An event with no transition from the current state is ignored (the state stays and no
    // entry is raised), so a late or repeated answer changes nothing.
    public class MatchmakerClientFSM
    {
        public enum MatchmakerClientEvent { Inited, Connect, Connected, Error, Sent, Host, Join, ErrorReported }

        public enum MatchmakerClientState { None, WaitForConnect, Connecting, Requesting, RequestSent, Hosting, Joining, WaitJoin, Error }

        public event Action<MatchmakerClientState> EnterState;

        public MatchmakerClientState State { get; private set; }

        public void ProcessEvent(MatchmakerClientEvent e)
        {
            MatchmakerClientState? next = (State, e) switch
            {
                (_, MatchmakerClientEvent.Error) => MatchmakerClientState.Error,
                (MatchmakerClientState.None, MatchmakerClientEvent.Inited) => MatchmakerClientState.WaitForConnect,
                (MatchmakerClientState.WaitForConnect, MatchmakerClientEvent.Connect) => MatchmakerClientState.Connecting,
                (MatchmakerClientState.Connecting, MatchmakerClientEvent.Connected) => MatchmakerClientState.Requesting,
                (MatchmakerClientState.Requesting, MatchmakerClientEvent.Sent) => MatchmakerClientState.RequestSent,
                (MatchmakerClientState.RequestSent, MatchmakerClientEvent.Host) => MatchmakerClientState.Hosting,
                (MatchmakerClientState.RequestSent, MatchmakerClientEvent.Join) => MatchmakerClientState.Joining,
                (MatchmakerClientState.Hosting, MatchmakerClientEvent.Sent) => MatchmakerClientState.WaitJoin,
                (MatchmakerClientState.Joining, MatchmakerClientEvent.Sent) => MatchmakerClientState.WaitJoin,
                (MatchmakerClientState.Error, MatchmakerClientEvent.ErrorReported) => MatchmakerClientState.None,
                _ => null
            };
            if (next == null) return;
            State = next.Value;
            EnterState?.Invoke(State);
        }
    }
}

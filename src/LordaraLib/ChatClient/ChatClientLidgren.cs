using System;

namespace LordaraLib.ChatClient
{
    // SKELETON (P17 chat lane fills it)
    public class ChatClientLidgren
    {
        public enum STATE { STATE_OFFLINE, STATE_CONNECTED }

        public STATE State { get; private set; }

        public event Action OnConnected = () => { };
        public event Action OnDisconnected = () => { };
        public event Action<string, string> OnReceiveMessage = (from, message) => { };
        public event Action<string> OnJoinChannel = channel => { };
        public event Action<string> OnLeaveChannel = channel => { };

        public void Init(string name, string ip, int port) => throw new NotImplementedException();
        public void Connect(string channel, Guid playerId) => throw new NotImplementedException();
        public void Disconnect() => throw new NotImplementedException();
        public void RenamePlayer(string name) => throw new NotImplementedException();
        public void SendChatMessage(string message, Action<string> callback) => throw new NotImplementedException();
    }
}

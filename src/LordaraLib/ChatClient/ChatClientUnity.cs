using System;
using UnityEngine;

namespace LordaraLib.ChatClient
{
    // SKELETON (P17 chat lane fills it)
    public class ChatClientUnity : MonoBehaviour
    {
        public bool Inited { get; private set; }
        public event Action OnInit = () => { };
        public event Action OnConnected = () => { };
        public event Action OnDisconnected = () => { };
        public event Action<string, string> OnReceiveMessage = (from, message) => { };
        public event Action<string> OnJoinChannel = channel => { };
        public event Action<string> OnLeaveChannel = channel => { };

        public void Init(string name, string ip, int port) => throw new NotImplementedException();
        public void Connect(string channel, Guid playerId) => throw new NotImplementedException();
        public void SendChatMessage(string message, Action<string> callback) => throw new NotImplementedException();
    }
}

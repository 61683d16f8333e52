/*
 * Awake forwards each of the client's events to this component's own event of the same name, and
 * Update calls the client's Update every frame. OnDestroy disconnects the client. Init, Connect
 * and SendChatMessage pass straight through to Client, which is created with the component and
 * never replaced.
 */
using System;
using UnityEngine;

namespace LordaraLib.ChatClient
{
    // The chat client as a scene's component: it holds a ChatClientLidgren, is ready (Inited) once started, relays the
    // client's events and raises them each frame.
    public class ChatClientUnity : MonoBehaviour
    {
        public bool Inited { get; private set; }
        /// <summary>
        /// Every event starts with an empty handler, so raising it needs no null check, even when
        /// nobody has subscribed.
        /// </summary>
        public event Action OnInit = () => { };
        public event Action OnConnected = () => { };
        public event Action OnDisconnected = () => { };
        public event Action<string, string> OnReceiveMessage = (from, message) => { };
        public event Action<string> OnJoinChannel = channel => { };
        public event Action<string> OnLeaveChannel = channel => { };

        public ChatClientLidgren Client { get; } = new ChatClientLidgren();

        private void Awake()
        {
            // The lambdas read this component's events at the moment they are raised, so handlers
            // added later are still reached. Subscribers attach here rather than to Client.
            Client.OnConnected += () => OnConnected();
            Client.OnDisconnected += () => OnDisconnected();
            Client.OnReceiveMessage += (from, message) => OnReceiveMessage(from, message);
            Client.OnJoinChannel += channel => OnJoinChannel(channel);
            Client.OnLeaveChannel += channel => OnLeaveChannel(channel);
        }

        private void Start()
        {
            // Start runs after the Awake of every object in the loaded scene, so handlers added in
            // Awake receive OnInit. Anything that subscribes later should check Inited instead.
            Inited = true;
            OnInit();
        }

        private void Update()
        {
            Client.Update();
        }

        private void OnDestroy()
        {
            // Runs whenever this object is destroyed, which includes scene unloads.
            Client.Disconnect();
        }

        public void Init(string name, string ip, int port) => Client.Init(name, ip, port);
        public void Connect(string channel, Guid playerId) => Client.Connect(channel, playerId);
        public void SendChatMessage(string message, Action<string> callback) => Client.SendChatMessage(message, callback);
    }
}

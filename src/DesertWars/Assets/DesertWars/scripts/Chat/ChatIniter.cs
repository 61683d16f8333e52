/*
 * Sets up the chat client on the same object, logs its connection, channel and message events,
 * connects, and then sends a timestamped message every six seconds for as long as the object
 * lives. Start either waits for the client's init event or runs the setup at once.
 */
using System.Collections;
using LordaraLib.ChatClient;
using UnityEngine;

namespace DesertWars.Assets.DesertWars.scripts.Chat
{
    public partial class ChatIniter : MonoBehaviour
    {
        private ChatClientUnity _chat;

        void Start()
        {
            _chat = GetComponent<ChatClientUnity>();
 
            // Covers both orders, so setup runs whether the client initialises before or after
            // this Start.
            if(!_chat.Inited)  
                _chat.OnInit+= OnChatInited;
            else
                OnChatInited();
        }

        void OnChatInited()
        {
            _chat.Init("Player11", "localhost", 8001);

            _chat.OnConnected += () => { Debug.LogFormat("ChatClient: Connected"); };
            _chat.OnDisconnected += () => { Debug.LogFormat("ChatClient: Disconnected"); };
            _chat.OnJoinChannel += (s) => { Debug.LogFormat("ChatClient: Joined channel {0}", s); };
            _chat.OnLeaveChannel += (s) => { Debug.LogFormat("ChatClient: Left channel {0}", s); };
            _chat.OnReceiveMessage += OnReceiveMessage;
            // The handlers are attached first so that events raised during Connect reach them.
            _chat.Connect("main", System.Guid.NewGuid());

            StartCoroutine(RepeatMessages());
        }

        IEnumerator RepeatMessages()
        {
            while (true)
            {
                yield return new WaitForSeconds(6f);
                var msg = Time.time + "P1";
                _chat.SendChatMessage(msg,(x) =>
                {
                    Debug.Log("result fro sending "+msg + " is " + x);
                });
            }
        }

        private void OnReceiveMessage(string from, string message)
        {
            Debug.Log("Atata "+ from + " mes " + message);
        }
    }
}

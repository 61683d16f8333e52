/*
 * Connects the game to the game server through Photon events. Outgoing client messages are
 * serialized with MessagePack and raised reliably under the client event code. Incoming events
 * with the server code are unpacked and passed to every subscriber of OnServerMessage.
 */
using MessagePack;
using System;
using System.Collections.Generic;
using UnityEngine;
using TestPlugins.DesertWars.Protobuff;

namespace DesertWars
{
    public partial class PhotonServerInterface : MonoBehaviour
    {
        // The event codes of the messages to the game server and from it.
        public const byte PhotonClientMessageID = 1;
        public const byte PhotonServerMessageID = 2;

        /// <summary>
        /// The empty delegate lets the event be raised when nothing has subscribed.
        /// </summary>
        public event Action<DesertWarsServerMessage> OnServerMessage = delegate { };

        private void Start()
        {
            PhotonNetwork.OnEventCall += OnEventCall;
        }

        private void OnDestroy()
        {
            PhotonNetwork.OnEventCall -= OnEventCall;
        }

        public static void SendMessageToServer(DesertWarsClientMessage message)
        {
            PhotonNetwork.RaiseEvent(
                PhotonClientMessageID,
                MessagePackSerializer.Serialize(message),
                true,
                RaiseEventOptions.Default);
        }

        private void OnEventCall(byte eventCode, object content, int senderId)
        {
            if (eventCode != PhotonServerMessageID)
                return;

            // The payload must be a dictionary whose key 0 holds the MessagePack bytes; any other
            // shape throws on the cast or the key lookup.
            var serializedData = (Dictionary<byte, object>)content;
            var messageData = (byte[])serializedData[0];
            var message = MessagePackSerializer.Deserialize<DesertWarsServerMessage>(messageData);

            OnServerMessage(message);
        }
    }
}

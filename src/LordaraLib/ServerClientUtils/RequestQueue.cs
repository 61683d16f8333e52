using System;
using System.Collections.Generic;
using MessagePack;
using S;
using UnityEngine;

namespace LordaraLib.ServerClientUtils
{
    // Sends the player's requests to the game server and hands its answer to the caller. The game server is not here:
    // this machine's stand-in answers each request at once, logs and keeps it, and knows no promo codes.
    public class RequestQueue
    {
        internal readonly List<KeyValuePair<string, Request>> Sent = new List<KeyValuePair<string, Request>>();

        public RequestQueue(Guid playerId)
        {
            PlayerId = playerId;
        }

        public Guid PlayerId { get; }

        public void SendRequest(string name, Request request, Action<Response, DataCollection> callback)
        {
            Debug.Log("RequestQueue: " + name + " sent for " + PlayerId);
            Sent.Add(new KeyValuePair<string, Request>(name, request));
            var data = new DataCollection();
            if (request.UsePromo != null)
            {
                data.Data = MessagePackSerializer.Serialize(new UsePromoResponse
                {
                    PromoResponseCode = PromoCodeResponseCode.PromocodeNotFound,
                    PromoCode = request.UsePromo.Promo
                });
            }
            callback(new Response(), data);
        }
    }
}

using System;

namespace LordaraLib.ClientConfig
{
    // A game server the player may pick.
    [Serializable]
    public class PhotonServerDescription
    {
        public string Name;
        public string Uri;
        public int Port;
    }
}

using System;
using System.Collections.Generic;

namespace LordaraLib.ClientConfig
{
    // The client's settings, from Resources/Config: the forced ads' pacing, the local state, the tutorial skip, and
    // the game, matchmaker and chat servers' addresses (this machine's) and versions.
    [Serializable]
    public class Config
    {
        public int ForcedMatchEveryNMatches;
        public int MatchesUntilForcedAds;
        public bool UseLocalState;
        public bool SkipTutorial;
        public List<PhotonServerDescription> PhotonServers = new List<PhotonServerDescription>();
        public string PhotonServerVersion;
        public string PhotonPluginVersion;
        public bool UseMatchmaker;
        // "host:port".
        public string MatchmakerURL;
        public string ChatIp;
        public int ChatPort;
    }
}

using System;

namespace DesertWars.Matchmaker
{
    // A match the matchmaker made: its id names the Photon room. Sent as JSON.
    public class DesertWarsMatch
    {
        public Guid Id;
    }
}

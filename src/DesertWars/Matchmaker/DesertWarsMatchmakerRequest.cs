using System;

namespace DesertWars.Matchmaker
{
    // What the player asks the matchmaker for: a match for this player at this tier. Sent as JSON.
    public class DesertWarsMatchmakerRequest
    {
        public Guid PlayerId;
        public int Tier;
    }
}

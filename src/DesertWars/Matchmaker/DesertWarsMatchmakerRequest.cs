using System;

namespace DesertWars.Matchmaker
{
    // SKELETON
    public class DesertWarsMatchmakerRequest
    {
        public Guid PlayerId;
        public int Tier;
    }
}

using System;

namespace DesertWars.Matchmaker
{
    // SKELETON
    public class DesertWarsMatch
    {
        public Guid Id;
    }
}

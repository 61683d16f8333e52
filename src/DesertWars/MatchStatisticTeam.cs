using System;
using System.Collections.Generic;
using UnityEngine;

namespace DesertWars
{
    // One side of the match statistics: the rows made for its players and the container they stand in.
    [Serializable]
    public class MatchStatisticTeam
    {
        public List<MatchPlayerStatistic> Members = new List<MatchPlayerStatistic>();
        public Transform Container;
    }
}

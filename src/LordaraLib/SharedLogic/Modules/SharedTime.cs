using System;
using UnityEngine;

namespace LordaraLib.SharedLogic.Modules
{
    // The time the shared logic runs on: the clock taken at start, advanced by the player's real time since.
    public class SharedTime
    {
        private readonly DateTime _startTime = DateTime.UtcNow;
        private readonly float _startRealtime = Time.realtimeSinceStartup;

        public DateTime Now => _startTime.AddSeconds(Time.realtimeSinceStartup - _startRealtime);

        // The time left of a countdown: none once it is over.
        public static TimeSpan Left(TimeSpan left) => left > TimeSpan.Zero ? left : TimeSpan.Zero;
    }
}

namespace DesertWars
{
    // A car the main player hit lately: whether by ramming, and the seconds left before the hit no longer counts for a kill or assist.
    public class RecentlyDamagedPlayer
    {
        public int ViewId;
        public bool IsRam;
        public float Time;
    }
}

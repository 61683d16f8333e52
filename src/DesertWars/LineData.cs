namespace DesertWars
{
    // A service PremiumScreen is given and does not use.
    public class LineData
    {
    }
}

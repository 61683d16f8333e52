// The graphics quality levels, in the order of the settings' quality toggles.
public static class QualityLevel
{
    public const int Low = 0;
    public const int High = 2;
}

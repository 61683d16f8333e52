using UnityEngine;

// The graphics quality (a QualityLevel): the player's choice, kept in PlayerPrefs; High until the player chooses.
public class QualitySettingsManager
{
    private const string QualityKey = "Quality";

    public int CurrentQuality { get; private set; } = PlayerPrefs.GetInt(QualityKey, QualityLevel.High);

    public void SetQualityByUserChoice(int quality)
    {
        CurrentQuality = quality;
        PlayerPrefs.SetInt(QualityKey, quality);
    }
}

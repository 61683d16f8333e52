namespace DesertWars
{
    // The tuning of the cars' abilities and pickups: distances in metres, times in seconds; the damage factors add to a
    // car's damage factor (1 = normal damage), the start boost multiplies its speed.
    public class AbilitiesSettings
    {
        public float MagnetRadius = 10f;
        public float MagnetMoveSpeed = 8f;
        public float ExtraDamageTime = 10f;
        public float ExtraDamageFactor = 0.5f;
        public float PoliceSlowdownTime = 2f;
        public float SwordfishInvulTime = 3f;
        public float SwordfishInvulCooldownTime = 15f;
        public float InvisibilityCooldown = 4f;
        public float BoomBoxRadius = 15f;
        public float HealerRegenRadius = 15f;
        public float HealerRegenPerSec = 20f;
        public float FocusDamageFactor = 0.2f;
        public float RageDamageFactor = 0.6f;
        public float SedanChangeSpeedOnStartKoeff = 1.5f;
        public float SedanTimeIncreaseSpeedOnStart = 3f;
    }
}

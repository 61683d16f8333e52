using MessagePack;

namespace S
{
    // What the player did in one battle, as the battle collects it; kept as MessagePack while the battle runs, so a
    // battle the app left unfinished is still registered.
    [MessagePackObject]
    public class BattleResult
    {
        [Key(0)] public bool BattleStarted;
        [Key(1)] public bool Processed;
        [Key(2)] public string GameMode;
        [Key(3)] public bool Victory;
        [Key(4)] public bool MostKills;
        [Key(5)] public bool MostPickups;
        [Key(6)] public bool MVP;
        [Key(7)] public int Destroyed;
        [Key(8)] public int Deaths;
        [Key(9)] public int Collected;
        [Key(10)] public int Damage;
        [Key(11)] public int DamageReceived;
        [Key(12)] public int RamStrikes;
        [Key(13)] public int RamKills;
        [Key(14)] public int FlightDamages;
        [Key(15)] public int KillUnderBonus;
        [Key(16)] public int BoxesSmashed;
        [Key(17)] public int WaveCount;
        [Key(18)] public int PlayerTeamKills;
        [Key(19)] public int EnemyTeamKills;
    }
}

/// <summary>
/// Per-level slam stats parsed from CSV text. Each row fills the base stats and then six floats
/// from columns 2 to 7 in enum order: warm-up time, move speed multiplier, radius, stun time,
/// screen-shake radius and art radius multiplier. The static getters index allStats with level
/// minus 1, so level 1 reads allStats[0], and level 0 or a level past the parsed rows is out of
/// range. ReadStatsFromString must fill allStats before any getter is called. Slam and SlamAbility
/// read radius, stun time, warm-up, speed and art multiplier from here.
/// </summary>
public class SlamAbilityStats : AbilityStats
{
    public class LevelStats : AbilityStats.LevelStats
    {
        private enum CSVColumns
        {
            Level,
            Cooldown,
            WarmupTime,
            MoveSpeedMult,
            Radius,
            StunTime,
            ScreenshakeRadius,
            ArtRadiusMultiplier
        }
        public float warmupTime;
        public float moveSpeedMult;
        public float radius;
        public float stunTime;
        public float screenShakeRadius;
        public float artRadiusMultiplier;

        public override void Initialise(string[] a_data)
        {
            base.Initialise(a_data);
            Helpers.ReadFloat(a_data, (int)CSVColumns.WarmupTime, out warmupTime);
            Helpers.ReadFloat(a_data, (int)CSVColumns.MoveSpeedMult, out moveSpeedMult);
            Helpers.ReadFloat(a_data, (int)CSVColumns.Radius, out radius);
            Helpers.ReadFloat(a_data, (int)CSVColumns.StunTime, out stunTime);
            Helpers.ReadFloat(a_data, (int)CSVColumns.ScreenshakeRadius, out screenShakeRadius);
            Helpers.ReadFloat(a_data, (int)CSVColumns.ArtRadiusMultiplier, out artRadiusMultiplier);
        }
    }

    public static LevelStats[] allStats;

    public static void ReadStatsFromString(string a_string)
    {
        AbilityStats.ReadString<LevelStats>(a_string, out allStats);
    }
    public static float GetCooldown(int a_level)
    {
        return allStats[a_level - 1].cooldown;
    }
    public static float GetWarmupTime(int a_level)
    {
        return allStats[a_level - 1].warmupTime;
    }
    public static float GetMoveSpeedMult(int a_level)
    {
        return allStats[a_level - 1].moveSpeedMult;
    }
    public static float GetRadius(int a_level)
    {
        return allStats[a_level - 1].radius;
    }
    public static float GetStunTime(int a_level)
    {
        return allStats[a_level - 1].stunTime;
    }
    public static float GetScreenshakeRadius(int a_level)
    {
        return allStats[a_level - 1].screenShakeRadius;
    }
    public static float GetArtRadiusMultiplier(int a_level) {
        return allStats[a_level - 1].artRadiusMultiplier;
    }
}

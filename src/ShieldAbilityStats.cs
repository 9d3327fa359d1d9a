/// <summary>
/// Holds per-level shield stats parsed from CSV text. Each row fills the base stats and then a
/// duration from column 2. The static getters index allStats with level minus 1, so level 1 reads
/// allStats[0]. ReadStatsFromString must fill allStats before any getter is called.
/// </summary>
public class ShieldAbilityStats : AbilityStats
{
    public class LevelStats : AbilityStats.LevelStats
    {
        private enum CSVColumns
        {
            Level,
            Cooldown,
            Duration,
        }
        public float duration;

        public override void Initialise(string[] a_data)
        {
            base.Initialise(a_data);
            Helpers.ReadFloat(a_data, (int)CSVColumns.Duration, out duration);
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
    public static float GetDuration(int a_level)
    {
        return allStats[a_level - 1].duration;
    }
}

/*
 * Holds the dash ability's per-level speed multiplier and dash time, parsed into the static
 * allStats array by the shared ReadString and read back by 1-based level. ReadStatsFromString must
 * be called before any getter.
 */
using Warrior.Ability;
using UnityEngine;

public class DashAbilityStats : AbilityStats
{
    public new class LevelStats : AbilityStats.LevelStats
    {
        new private enum CSVColumns {
	        Level = 0,
	        Cooldown = 1,
	        DashSpeedMultiplier = 2,
			DashTime = 3,
		}

        public float dashSpeedMultiplier;
        public float dashTime;

        public override void Initialise(string[] a_data)
        {
            base.Initialise(a_data);

            Helpers.ReadFloat(a_data, (int)CSVColumns.DashSpeedMultiplier, out dashSpeedMultiplier);
            Helpers.ReadFloat(a_data, (int)CSVColumns.DashTime, out dashTime);
        }
    }

    public static LevelStats[] allStats;

    public static void ReadStatsFromString(string a_string)
    {
        ReadString(a_string, out allStats);
    }

    /// <summary>
    /// Same position-based lookup as the other tables: level 2 reads allStats[1], the second data
    /// row.
    /// </summary>
    public static float GetCooldown(int a_level)
    {
        return allStats[a_level-1].cooldown;
    }

    public static float GetDashSpeedMultiplier(int a_level)
    {
        return allStats[a_level-1].dashSpeedMultiplier;
    }

	public static float GetDashTime(int a_level)
    {
        return allStats[a_level-1].dashTime;
    }
}

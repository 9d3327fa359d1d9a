/*
 * Holds the heal ability's per-level heal fraction, parsed into the static allStats array by the
 * shared ReadString and read back by 1-based level. ReadStatsFromString must run before either
 * getter.
 */
using Warrior.Ability;
using UnityEngine;

public class HealAbilityStats : AbilityStats
{
    public new class LevelStats : AbilityStats.LevelStats
    {
        new private enum CSVColumns 
        {
            Level = 0,
            Cooldown = 1,
            HealPercent = 2,
        }

        public float healPercent;
        
        public override void Initialise(string[] a_data)
        {
            base.Initialise(a_data);

            Helpers.ReadFloat(a_data, (int)CSVColumns.HealPercent, out healPercent);
			// The data stores whole percentages, so a column value of 25 is kept as 0.25, the
			// fraction HealAbility multiplies by max health.
			healPercent *= 0.01f;
        }
    }

    public static LevelStats[] allStats;

    public static void ReadStatsFromString(string a_string)
    {
        ReadString(a_string, out allStats);
    }

    public static float GetCooldown(int a_level)
    {
        return allStats[a_level-1].cooldown;
    }

    public static float GetHealPercent(int a_level)
    {
        return allStats[a_level-1].healPercent;
    }
}

/*
 * Holds the counter ability's per-level stats, parsed by the shared ReadString into the static
 * allStats array and read back by 1-based level. Each row adds duration, stun duration and damage
 * columns after the shared level and cooldown columns. ReadStatsFromString must run before any
 * getter, which otherwise finds allStats null.
 */
using Warrior.Ability;
using UnityEngine;

public class CounterAbilityStats : AbilityStats
{
    public new class LevelStats : AbilityStats.LevelStats
    {
        /// <summary>
        /// Indices must match the column order of the tab-separated data; 0 and 1 repeat the base
        /// layout.
        /// </summary>
        new private enum CSVColumns 
        {
            Level = 0,
            Cooldown = 1,
            Duration = 2,
            StunDuration = 3,
            Damage = 4,
        }
        
        public float duration;
        public float stunDuration;
        public float damage;
        
        public override void Initialise(string[] a_data)
        {
            base.Initialise(a_data);

            Helpers.ReadFloat(a_data, (int)CSVColumns.Duration, out duration);
            Helpers.ReadFloat(a_data, (int)CSVColumns.StunDuration, out stunDuration);
            Helpers.ReadFloat(a_data, (int)CSVColumns.Damage, out damage);
        }
    }
    
    public static LevelStats[] allStats;

    public static void ReadStatsFromString(string a_string)
    {
        ReadString(a_string, out allStats);
    }

    public static float GetCooldown(int a_level)
    {
        // Level 1 reads index 0, the first data row after the header; level 0 or a level past the
        // row count throws an index error.
        return allStats[a_level-1].cooldown;
    }

    public static float GetDuration(int a_level)
    {
        return allStats[a_level-1].duration;
    }

    public static float GetStunDuration(int a_level)
    {
        return allStats[a_level-1].stunDuration;
    }

    public static float GetDamage(int a_level)
    {
        return allStats[a_level-1].damage;
    }
}

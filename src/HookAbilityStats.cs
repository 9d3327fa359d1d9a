/*
 * Holds the hook's per-level table of seven columns after level and cooldown, parsed into the
 * static allStats array by the shared ReadString. Hook uses catch radius for its sphere casts,
 * stop-returning radius for where the return ends, throw distance and duration for speed, and
 * on-hit damage plus slow amount and duration for the effect on the caught player. A zero duration
 * gives an infinite throw speed, since Hook divides by it.
 */
using Warrior.Ability;
using UnityEngine;

public class HookAbilityStats : AbilityStats
{
    public new class LevelStats : AbilityStats.LevelStats
    {
        /// <summary>
        /// Indices must match the column order of the tab-separated data; the slow values are the
        /// last two columns.
        /// </summary>
        new private enum CSVColumns 
        {
            Level = 0,
            Cooldown = 1,
            Duration = 2,
            CatchRadius = 3,
            StopReturningRadius = 4,
            ThrowDistance = 5,
            OnHitDamage = 6,
            OnReturnSlowAmount = 7,
            OnReturnSlowDuration = 8,
        }

        /// <summary>
        /// Hook divides throwDistance by this, so the two together set the throw speed.
        /// </summary>
        public float duration;
        public float catchRadius;
        /// <summary>
        /// The return leg ends once the hook is nearer than this to the thrower.
        /// </summary>
        public float stopReturningRadius;
        public float throwDistance;
        public float onHitDamage;
        public float onReturnSlowAmount;
        public float onReturnSlowDuration;

        public override void Initialise(string[] a_data)
        {
            base.Initialise(a_data);

            Helpers.ReadFloat(a_data, (int)CSVColumns.Duration, out duration);
            Helpers.ReadFloat(a_data, (int)CSVColumns.CatchRadius, out catchRadius);
            Helpers.ReadFloat(a_data, (int)CSVColumns.StopReturningRadius, out stopReturningRadius);
            Helpers.ReadFloat(a_data, (int)CSVColumns.ThrowDistance, out throwDistance);
            Helpers.ReadFloat(a_data, (int)CSVColumns.OnHitDamage, out onHitDamage);
            Helpers.ReadFloat(a_data, (int)CSVColumns.OnReturnSlowAmount, out onReturnSlowAmount);
            Helpers.ReadFloat(a_data, (int)CSVColumns.OnReturnSlowDuration, out onReturnSlowDuration);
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

    public static float GetDuration(int a_level)
    {
        return allStats[a_level-1].duration;
    }

    public static float GetCatchRadius(int a_level)
    {
        return allStats[a_level-1].catchRadius;
    }

    /// <summary>
    /// Level 1 reads index 0, the first data row after the header.
    /// </summary>
    public static float GetStopReturningRadius(int a_level)
    {
        return allStats[a_level-1].stopReturningRadius;
    }

    public static float GetThrowDistance(int a_level)
    {
        return allStats[a_level-1].throwDistance;
    }

    public static float GetOnHitDamage(int a_level)
    {
        return allStats[a_level-1].onHitDamage;
    }

    /// <summary>
    /// Passed unchanged as the speed multiplier argument, while the slow duration is scaled by the
    /// thrower's meta modifier in Hook.
    /// </summary>
    public static float GetOnReturnSlowAmount(int a_level)
    {
        return allStats[a_level-1].onReturnSlowAmount;
    }
    
    public static float GetOnReturnSlowDuration(int a_level)
    {
        return allStats[a_level-1].onReturnSlowDuration;
    }
}

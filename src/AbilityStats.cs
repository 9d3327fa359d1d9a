/*
 * Parses tab-separated per-level ability stat tables and routes cooldown lookups to the
 * per-ability stat classes. ReadString skips the first line as a header, ignores blank lines, and
 * builds one LevelStats subclass instance per remaining row, whose Initialise reads the columns it
 * knows. GetCooldown picks the ability's own static table by type, so that table must be loaded
 * before a cooldown is requested.
 */
using System;
using System.Collections.Generic;
using Warrior.Ability;
using UnityEngine;

public class AbilityStats
{
    public class LevelStats
    {
        private enum CSVColumns 
        {
            Level = 0,
            Cooldown = 1,
        }

        public int level;
        public float cooldown;

        /// <summary>
        /// Subclasses override this and call base first, so columns 0 and 1 are read before their
        /// own columns in every table.
        /// </summary>
        public virtual void Initialise(string[] a_data)
        {
            Helpers.ReadInt(a_data, (int)CSVColumns.Level, out level);
            Helpers.ReadFloat(a_data, (int)CSVColumns.Cooldown, out cooldown);
        }
    }

    public static void ReadString<T>(string a_string, out T[] a_stats) where T : LevelStats, new()
    {
        List<T> stats = new List<T>();
        
        // Normalising Windows line endings first keeps a trailing carriage return out of the last
        // column of each row.
        string normalised = a_string.Replace("\r\n", "\n");
        
        string[] lines = normalised.Split(new char[] { '\n' });
        // Starting at 1 skips row 0, the header row; a string with only a header yields an empty
        // array.
        for (int i = 1; i < lines.Length; i++)
        {
            string line = lines[i];

            // Whitespace-only lines, such as a trailing newline at the end of the file, add no
            // row.
            if (string.IsNullOrEmpty(line.Trim()))
                continue;

            string[] levelValues = line.Split(new char[] { '\t' });
            // The row's position in the file, not its Level column, decides its array index and so
            // the level that reads it.
            stats.Add(new T());
            stats[stats.Count-1].Initialise(levelValues);
        }

        a_stats = stats.ToArray();
    }

    public static float GetCooldown(EAbilityType a_type, int a_level)
    {
        switch(a_type)
        {
            case EAbilityType.Dash:
                return DashAbilityStats.GetCooldown(a_level);
            case EAbilityType.Heal:
                return HealAbilityStats.GetCooldown(a_level);
            case EAbilityType.Shield:
                return ShieldAbilityStats.GetCooldown(a_level);
            case EAbilityType.Fireball:
                return FireballAbilityStats.GetCooldown(a_level);
            case EAbilityType.Hook:
                return HookAbilityStats.GetCooldown(a_level);
            case EAbilityType.Slam:
                return SlamAbilityStats.GetCooldown(a_level);
            case EAbilityType.Counter:
                return CounterAbilityStats.GetCooldown(a_level);
            // Ability types without a case report a cooldown of zero.
            default:
                return 0f;
        }
    }
}

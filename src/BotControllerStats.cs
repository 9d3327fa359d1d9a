/*
 * Loads bot difficulty profiles from tab-separated title data and picks one for each bot.
 * ReadFromString splits the text into lines, skips the header row and blank lines, and turns every
 * other line into a profile through FromRow. FromRow reads each cell at the index its CSVColumns
 * member gives. The results sit in one static list shared by every bot. GetBotStats only reads
 * that list, and both of its branches start from profiles[0], so ReadFromString must have stored
 * at least one row before it is called.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

/// <summary>
/// Bot difficulty profiles, one row each in the title-data table "BotControllerStats", easiest
/// first. Each bot gets one profile: the tutorial always the first, otherwise a random one among
/// those whose Elo is within the matchmaking range (StartingAcceptedEloRange) of the local
/// player's, or the nearest when none is.
/// </summary>
public class BotControllerStats
{
    public const string TITLE_DATA_KEY = "BotControllerStats";

    /// <summary>
    /// Static, so every bot reads the same list. Rows keep the sheet's order, which makes index 0
    /// the first data row after the header.
    /// </summary>
    static List<SingleDifficultyBotControllerStats> profiles;

    /// <summary>
    /// One parsed row. Integer fields are read with ReadInt and the rest with ReadFloat, so
    /// changing a field's type means changing its read in FromRow too.
    /// </summary>
    [Serializable]
    public class SingleDifficultyBotControllerStats
    {
        public int profileLevel;
        public int eloRating;
        public int eloCosmeticVariance;
        /// <summary>
        /// Which BotStats&lt;N&gt; per-level table the bot plays with.
        /// </summary>
        public int playerStatsIndex;
        public float detectionDistance;
        public float healthDetectionInaccuracy;
        public float minHealthDifferenceToFlee;
        public float maxHealthDifferenceToFlee;
        public float groupCheckRadius;
        public int groupCheckNumber;
        public float minDelayBeforeAttack;
        public float maxDelayBeforeAttack;
        public float timeStuckInWallBeforeMovingAway;
        public int targetUpdatesToSkipAfterBeingStuckInWall;
        public float maxRangeToUseDash;
        public float maxRangeToUseShield;
        public float maxRangeToUseCounter;
        public float maxRangeToUseSlam;
        public float maxRangeToUseFireball;
        public float maxRangeToUseHook;
        public float maxRangeToUseBomb;
        public float minRangeToUseBomb;
        public float minDotAngleToUseHook;
        public float minDotAngleToUseFireball;
        public float minDotAngleToUseBomb;
        public float maxHealthPercentToUseHeal;
        public float maxHealthPercentToUseHealthPickup;
        public float onKillEmoteChance;
        public float onDeathEmoteChance;

        /// <summary>
        /// Column order of the title data; Difficulty only names the row.
        /// </summary>
        enum CSVColumns
        {
            Difficulty,
            /// <summary>
            /// Each member's value is its cell index: Difficulty is 0, ProfileLevel 1, and so on up
            /// to OnDeathEmoteChance at 29. The sheet therefore needs 30 columns in this order, and
            /// a new column must be added here at the same place.
            /// </summary>
            ProfileLevel,
            EloRating,
            EloCosmeticVariance,
            PlayerStatsIndex,
            DetectionDistance,
            HealthDetectionInaccuracy,
            MinHealthDifferenceToFlee,
            MaxHealthDifferenceToFlee,
            GroupCheckRadius,
            GroupCheckNumber,
            MinDelayBeforeAttack,
            MaxDelayBeforeAttack,
            TimeStuckInWallBeforeMovingAway,
            TargetUpdatesToSkipAfterBeingStuckInWall,
            MaxRangeToUseDash,
            MaxRangeToUseShield,
            MaxRangeToUseCounter,
            MaxRangeToUseSlam,
            MaxRangeToUseFireball,
            MaxRangeToUseHook,
            MaxRangeToUseBomb,
            MinRangeToUseBomb,
            MinDotAngleToUseHook,
            MinDotAngleToUseFireball,
            MinDotAngleToUseBomb,
            MaxHealthPercentToUseHeal,
            MaxHealthPercentToUseHealthPickup,
            OnKillEmoteChance,
            OnDeathEmoteChance
        }

        /// <summary>
        /// Cells are read in the invariant culture and the success flags are ignored, so a short
        /// row or an unreadable cell leaves that field at 0 instead of failing. For example, a row
        /// of only 5 cells fills profileLevel through playerStatsIndex and leaves every later field
        /// 0.
        /// </summary>
        public static SingleDifficultyBotControllerStats FromRow(string[] a_data)
        {
            var s = new SingleDifficultyBotControllerStats();
            Helpers.ReadInt(a_data, (int)CSVColumns.ProfileLevel, out s.profileLevel);
            Helpers.ReadInt(a_data, (int)CSVColumns.EloRating, out s.eloRating);
            Helpers.ReadInt(a_data, (int)CSVColumns.EloCosmeticVariance, out s.eloCosmeticVariance);
            Helpers.ReadInt(a_data, (int)CSVColumns.PlayerStatsIndex, out s.playerStatsIndex);
            Helpers.ReadFloat(a_data, (int)CSVColumns.DetectionDistance, out s.detectionDistance);
            Helpers.ReadFloat(a_data, (int)CSVColumns.HealthDetectionInaccuracy, out s.healthDetectionInaccuracy);
            Helpers.ReadFloat(a_data, (int)CSVColumns.MinHealthDifferenceToFlee, out s.minHealthDifferenceToFlee);
            Helpers.ReadFloat(a_data, (int)CSVColumns.MaxHealthDifferenceToFlee, out s.maxHealthDifferenceToFlee);
            Helpers.ReadFloat(a_data, (int)CSVColumns.GroupCheckRadius, out s.groupCheckRadius);
            Helpers.ReadInt(a_data, (int)CSVColumns.GroupCheckNumber, out s.groupCheckNumber);
            Helpers.ReadFloat(a_data, (int)CSVColumns.MinDelayBeforeAttack, out s.minDelayBeforeAttack);
            Helpers.ReadFloat(a_data, (int)CSVColumns.MaxDelayBeforeAttack, out s.maxDelayBeforeAttack);
            Helpers.ReadFloat(a_data, (int)CSVColumns.TimeStuckInWallBeforeMovingAway, out s.timeStuckInWallBeforeMovingAway);
            Helpers.ReadInt(a_data, (int)CSVColumns.TargetUpdatesToSkipAfterBeingStuckInWall, out s.targetUpdatesToSkipAfterBeingStuckInWall);
            Helpers.ReadFloat(a_data, (int)CSVColumns.MaxRangeToUseDash, out s.maxRangeToUseDash);
            Helpers.ReadFloat(a_data, (int)CSVColumns.MaxRangeToUseShield, out s.maxRangeToUseShield);
            Helpers.ReadFloat(a_data, (int)CSVColumns.MaxRangeToUseCounter, out s.maxRangeToUseCounter);
            Helpers.ReadFloat(a_data, (int)CSVColumns.MaxRangeToUseSlam, out s.maxRangeToUseSlam);
            Helpers.ReadFloat(a_data, (int)CSVColumns.MaxRangeToUseFireball, out s.maxRangeToUseFireball);
            Helpers.ReadFloat(a_data, (int)CSVColumns.MaxRangeToUseHook, out s.maxRangeToUseHook);
            Helpers.ReadFloat(a_data, (int)CSVColumns.MaxRangeToUseBomb, out s.maxRangeToUseBomb);
            Helpers.ReadFloat(a_data, (int)CSVColumns.MinRangeToUseBomb, out s.minRangeToUseBomb);
            Helpers.ReadFloat(a_data, (int)CSVColumns.MinDotAngleToUseHook, out s.minDotAngleToUseHook);
            Helpers.ReadFloat(a_data, (int)CSVColumns.MinDotAngleToUseFireball, out s.minDotAngleToUseFireball);
            Helpers.ReadFloat(a_data, (int)CSVColumns.MinDotAngleToUseBomb, out s.minDotAngleToUseBomb);
            Helpers.ReadFloat(a_data, (int)CSVColumns.MaxHealthPercentToUseHeal, out s.maxHealthPercentToUseHeal);
            Helpers.ReadFloat(a_data, (int)CSVColumns.MaxHealthPercentToUseHealthPickup, out s.maxHealthPercentToUseHealthPickup);
            Helpers.ReadFloat(a_data, (int)CSVColumns.OnKillEmoteChance, out s.onKillEmoteChance);
            Helpers.ReadFloat(a_data, (int)CSVColumns.OnDeathEmoteChance, out s.onDeathEmoteChance);
            return s;
        }
    }

    public static SingleDifficultyBotControllerStats GetBotStats()
    {
        if (GameModeManager.instance.inTutorial)
        {
            return profiles[0];
        }

        int playerElo = PlayerProfile.GetStat(PlayerProfile.Stats.Elo, Variables.GetInt(StaticStrings.DefaultVariablesKeys.startingElo));
        // The range is inclusive: a profile exactly acceptedRange away still counts as a
        // candidate.
        int acceptedRange = Variables.GetInt("StartingAcceptedEloRange");

        List<SingleDifficultyBotControllerStats> candidates = new List<SingleDifficultyBotControllerStats>();
        // Nearest starts at the first row and is replaced only on a strictly smaller difference,
        // so ties go to the earlier row. With player Elo 1225 and rows at 1150 and 1300, both 75
        // away, the 1150 row is kept.
        SingleDifficultyBotControllerStats nearest = profiles[0];
        for (int i = 0; i < profiles.Count; i++)
        {
            // Example: player Elo 1200, range 100, and rows at 1000, 1150, 1300 and 1500 give
            // differences of 200, 50, 100 and 300, so 1150 and 1300 are candidates. With range 40
            // none qualifies, and the 1150 row is returned as nearest.
            int difference = Mathf.Abs(profiles[i].eloRating - playerElo);
            if (difference <= acceptedRange)
            {
                candidates.Add(profiles[i]);
            }
            if (difference < Mathf.Abs(nearest.eloRating - playerElo))
            {
                nearest = profiles[i];
            }
        }

        if (candidates.Count == 0)
        {
            return nearest;
        }
        // Integer Random.Range excludes its upper bound, so each candidate index from 0 to Count-1
        // is equally likely, and separate calls can return different profiles.
        return candidates[Random.Range(0, candidates.Count)];
    }

    /// <summary>
    /// Read with the other title tables (PlayfabManager), once for every bot that asks.
    /// </summary>
    public static void ReadFromString(string a_string)
    {
        // A fresh list replaces the old one, so reading again discards the earlier rows rather
        // than adding to them.
        profiles = new List<SingleDifficultyBotControllerStats>();
        // Windows line endings are turned into \n first, so splitting on \n leaves no \r at the
        // ends of lines.
        string[] lines = a_string.Replace("\r\n", "\n").Split('\n');
        // Row 0 is the header.
        for (int i = 1; i < lines.Length; i++)
        {
            // Skips blank or whitespace-only lines, such as the empty piece a trailing newline
            // leaves after the split.
            if (!string.IsNullOrEmpty(lines[i].Trim()))
            {
                // Cells are separated by tabs. The Difficulty cell is split out with the rest but
                // is never read.
                profiles.Add(SingleDifficultyBotControllerStats.FromRow(lines[i].Split('\t')));
            }
        }
    }
}

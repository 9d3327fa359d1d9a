/*
 * Loads per-level gameplay tuning (XP, health, damage, size, movement, attack timing and more)
 * from tab-separated tables in PlayFab title data, one table for players and one per numbered bot
 * set. ReadTitleData must run before the getters, which index the loaded arrays by 1-based level,
 * with a table's row order defining the level. LevelStats also picks the XP column for the active
 * game mode.
 */
using UnityEngine;
using System.Collections.Generic;


public class PlayerStats
{
    /// <summary>
    /// One table row: the tuning values for a single level.
    /// </summary>
    public class LevelStats
    {
        public int xpFFA;
        public int xp2v2;
        public int xp5v5;
        public int xpBots;
        public float health;
        public float damage;
        public Vector3 scale;
        public float attackRange;
        public float moveSpeed;
        public float attackSpeed;
        public float magnetRange;
        public float respawnTime;
        public float autoFaceRadius;
        public float magnetPullSpeed;
        public float xpPercentToGiveOnDeath;
        public float attackAnimationDurations;
        public float comboLossDuration;
        public int npcsToSpawnOnDeath;
        public float slideAmount;
        public float attackDirectionRotationSpeed;
        public float spawnInvincibilityTime;
        public float chargeAttackMaxHoldTime;

        /// <summary>
        /// Each member's value is its column index in a row, so the order must match the table's
        /// columns. The Level column is not read, since a row's position sets its level.
        /// </summary>
        enum CSVColumns
        {
            Level,
            XPFFA,
            XP2v2,
            XP5v5,
            XPBots,
            Health,
            Damage,
            Size,
            AttackRange,
            MoveSpeed,
            AttackSpeed,
            MagnetRange,
            RespawnTime,
            AutoFaceRadius,
            MagnetPullSpeed,
            XPPercentToGiveOnDeath,
            AttackAnimationDurations,
            ComboLossDuration,
            NPCsToSpawnOnDeath,
            SlideAmount,
            AttackDirectionRotationSpeed,
            SpawnInvincibilityTime,
            ChargeAttackMaxHoldTime
        }

        public LevelStats(string[] a_data)
        {
            Helpers.ReadInt(a_data, (int)CSVColumns.XPFFA, out xpFFA);
            Helpers.ReadInt(a_data, (int)CSVColumns.XP2v2, out xp2v2);
            Helpers.ReadInt(a_data, (int)CSVColumns.XP5v5, out xp5v5);
            Helpers.ReadInt(a_data, (int)CSVColumns.XPBots, out xpBots);
            Helpers.ReadFloat(a_data, (int)CSVColumns.Health, out health);
            Helpers.ReadFloat(a_data, (int)CSVColumns.Damage, out damage);
            float f;
            // One size value becomes a uniform scale; e.g. 1.5 gives (1.5, 1.5, 1.5).
            Helpers.ReadFloat(a_data, (int)CSVColumns.Size, out f);
            scale = new Vector3(f, f, f);
            Helpers.ReadFloat(a_data, (int)CSVColumns.AttackRange, out attackRange);
            Helpers.ReadFloat(a_data, (int)CSVColumns.MoveSpeed, out moveSpeed);
            Helpers.ReadFloat(a_data, (int)CSVColumns.AttackSpeed, out attackSpeed);
            Helpers.ReadFloat(a_data, (int)CSVColumns.MagnetRange, out magnetRange);
            Helpers.ReadFloat(a_data, (int)CSVColumns.RespawnTime, out respawnTime);
            Helpers.ReadFloat(a_data, (int)CSVColumns.AutoFaceRadius, out autoFaceRadius);
            Helpers.ReadFloat(a_data, (int)CSVColumns.MagnetPullSpeed, out magnetPullSpeed);
            Helpers.ReadFloat(a_data, (int)CSVColumns.XPPercentToGiveOnDeath, out xpPercentToGiveOnDeath);
            Helpers.ReadFloat(a_data, (int)CSVColumns.AttackAnimationDurations, out attackAnimationDurations);
            Helpers.ReadFloat(a_data, (int)CSVColumns.ComboLossDuration, out comboLossDuration);
            Helpers.ReadInt(a_data, (int)CSVColumns.NPCsToSpawnOnDeath, out npcsToSpawnOnDeath);
            Helpers.ReadFloat(a_data, (int)CSVColumns.SlideAmount, out slideAmount);
            Helpers.ReadFloat(a_data, (int)CSVColumns.AttackDirectionRotationSpeed, out attackDirectionRotationSpeed);
            Helpers.ReadFloat(a_data, (int)CSVColumns.SpawnInvincibilityTime, out spawnInvincibilityTime);
            Helpers.ReadFloat(a_data, (int)CSVColumns.ChargeAttackMaxHoldTime, out chargeAttackMaxHoldTime);
        }

        /// <summary>
        /// Chooses the XP column for the current game mode: both 5v5 modes share one, offline bots
        /// and tutorial share the bot column, and any other mode falls back to free-for-all.
        /// </summary>
        public int xp
        {
            get
            {
                switch (GameModeManager.instance.gameMode)
                {
                    case GameModeManager.GameMode.FREE_FOR_ALL:
                        return xpFFA;
                    case GameModeManager.GameMode.TEAM_2V2:
                        return xp2v2;
                    case GameModeManager.GameMode.TEAM_5V5:
                    case GameModeManager.GameMode.TEAM_5V5_TUTORIAL:
                        return xp5v5;
                    case GameModeManager.GameMode.OFFLINE_BOTS:
                    case GameModeManager.GameMode.TUTORIAL:
                        return xpBots;
                    default:
                        return xpFFA;
                }
            }
        }
    }

    /// <summary>
    /// Replaces the player table and rebuilds the bot tables. Every title-data key starting with
    /// BotStats is grouped by the text before its first underscore, and each group's table is
    /// loaded once through GetCorrectVersionData with that prefix.
    /// </summary>
    public static void ReadTitleData()
    {
        playerStats = ReadFromString(PlayfabManager.instance.GetCorrectVersionData("PlayerStats"));

        // store bot stats
        botStats.Clear();
        List<string> statsKeys = new List<string>();
        foreach (var item in PlayfabManager.instance.storedTitleData_Hide)
        {
            if (item.Key.StartsWith("BotStats"))
            {
                string[] split = item.Key.Split('_');
                // Several keys can share one prefix, so the prefix list stops the same table from
                // being loaded twice.
                if (!statsKeys.Contains(split[0]))
                {
                    statsKeys.Add(split[0]);
                    // The dictionary key is the single character right after BotStats, e.g.
                    // BotStats2_x gives set 2; only that one digit is read.
                    botStats.Add(int.Parse(split[0]["BotStats".Length].ToString()),
                        ReadFromString(PlayfabManager.instance.GetCorrectVersionData(split[0])));
                }
            }
        }
    }

    /// <summary>
    /// Parses a table: CRLF becomes LF, the first line is skipped as a header, blank lines are
    /// skipped, and each remaining line is split on tabs into one LevelStats. Blank lines don't
    /// shift levels, since they are dropped before indexing.
    /// </summary>
    private static LevelStats[] ReadFromString(string a_string)
    {
        List<LevelStats> tempData = new List<LevelStats>();
        string ensureCorrectNewLines = a_string.Replace("\r\n", "\n");
        string[] allLines = ensureCorrectNewLines.Split('\n');
        for (int i = 1; i < allLines.Length; i++)
        {
            string line = allLines[i];

            // if line is empty, continue
            if (string.IsNullOrEmpty(line.Trim()))
            {
                continue;
            }

            string[] split = line.Split('\t');

            tempData.Add(new LevelStats(split));
        }

        return tempData.ToArray();
    }

    /// <summary>
    /// The highest level equals the number of data rows in the player table.
    /// </summary>
    public static int GetMaxPlayerLevel()
    {
        return playerStats.Length;
    }

    public static LevelStats GetPlayerStats(int a_level)
    {
        // Levels are 1-based; level 0 or one above GetMaxPlayerLevel is out of range.
        return playerStats[a_level - 1];
    }

    public static LevelStats GetBotStats(int a_level, int a_statsIndex)
    {
        // a_statsIndex is the digit taken from the BotStats key; the level lookup is 1-based as
        // for players.
        return botStats[a_statsIndex][a_level - 1];
    }

    private static LevelStats[] playerStats;
    private static Dictionary<int, LevelStats[]> botStats = new Dictionary<int, LevelStats[]>();
}

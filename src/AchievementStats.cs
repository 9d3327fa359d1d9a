/*
 * Parses the tab-separated achievement table into AchievementStat rows, kept in file order in
 * stats and by id in statsById; AchievementManager scans the first and looks up the second.
 * GetSprite loads icon sprites from Resources and caches them by path.
 */
using UnityEngine;
using System.Collections.Generic;


public class AchievementStats
{
    public static AchievementStat[] stats;

    static Dictionary<string, UnityEngine.Sprite> allSprites = new Dictionary<string, Sprite>();
    public static Dictionary<string, AchievementStat> statsById;

    public class AchievementStat 
    {
        /// <summary>
        /// Fixed field positions in each tab-split row. The constructor reads by these indices, so
        /// a row needs a field at every index it reads.
        /// </summary>
        private enum CSVColumns : int 
        {
            AchievementId       = 0,
            AchievementName     = 1,
            RequirementText     = 2,
            RequirementType     = 3,
            Value1              = 4,
            Value2              = 5,
            Value3              = 6,
            Reward              = 7,
            IconPath            = 8,
            RewardCoins         = 9,
            RewardChest         = 10
        }

        public string id;
        public string name;
        public string requirements;
        public AchievementType type;
        
        /// <summary>
        /// The meaning of value1 to value3 depends on type: AchievementManager reads them as
        /// ability ids, counts, thresholds or seconds.
        /// </summary>
        public int value1 = -1;
        public int value2 = -1;
        public int value3 = -1;

        public int reward;
        public int rewardCoins;
        public string iconPath;
        
        public ChestTypes? rewardChest;

        // If the CSV formatting is changed, this will have to change
        public AchievementStat(string[] a_data)
        {
            id = a_data[(int)CSVColumns.AchievementId];
            name = a_data[(int)CSVColumns.AchievementName];
            requirements = a_data[(int)CSVColumns.RequirementText];
            type = Helpers.ParseEnum<AchievementType>(a_data[(int)CSVColumns.RequirementType]);

            Helpers.ReadInt(a_data, (int)CSVColumns.Value1, out value1);
            Helpers.ReadInt(a_data, (int)CSVColumns.Value2, out value2);
            Helpers.ReadInt(a_data, (int)CSVColumns.Value3, out value3);
            iconPath = a_data[(int)CSVColumns.IconPath];
            Helpers.ReadInt(a_data, (int)CSVColumns.Reward, out reward);
            Helpers.ReadInt(a_data, (int)CSVColumns.RewardCoins, out rewardCoins);

            // A negative chest number means no chest; zero and above are cast straight to
            // ChestTypes.
            if (a_data.Length > (int)CSVColumns.Reward) 
            {
                int rewardChestAsInt;
                Helpers.ReadInt(a_data, (int)CSVColumns.RewardChest, out rewardChestAsInt);

                if (rewardChestAsInt >= 0)
                {
                    rewardChest = (ChestTypes)rewardChestAsInt;
                }
                else 
                {
                    rewardChest = null;
                }
            }
            else
            {
                rewardChest = null;
            }
        }
    }

    /// <summary>
    /// The first line is a header and is skipped, as are blank lines. Both collections are rebuilt
    /// on every call, and a repeated id throws from statsById.Add.
    /// </summary>
    public static void ReadFromString(string a_string)
    {
        List<AchievementStat> a_statsContainer = new List<AchievementStat>();
        statsById = new Dictionary<string, AchievementStat>();

        string newLines = a_string.Replace("\r\n", "\n");
		string[] fileLines = newLines.Split("\n"[0]);

        // Skip first line because it's column names
        for (int i = 1; i < fileLines.Length; ++i)
		{
            string a_line = fileLines[i];

			if(!string.IsNullOrEmpty(a_line.Trim()))
			{
                string[] internalLine = a_line.Split("\t"[0]);

                AchievementStat stat = new AchievementStat(internalLine);
                a_statsContainer.Add(stat);

                statsById.Add(stat.id, stat);
			}
		}

		AchievementStats.stats = a_statsContainer.ToArray();
    }

    /// <summary>
    /// Loads each path once and then serves it from allSprites. A path with no sprite throws
    /// UnityException and is not cached, so the next call tries the load again.
    /// </summary>
    public static UnityEngine.Sprite GetSprite(string a_path)
    {
        if (!allSprites.ContainsKey(a_path))
        {
            Sprite resource = Resources.Load<Sprite>(a_path);
            if (resource == null)
            {
                throw new UnityException("Could not find Achievement Sprite '" + a_path + "' anywhere under a 'Resources/' folder in the project");
            }

            allSprites.Add(a_path, Resources.Load<Sprite>(a_path));
        }
        return allSprites[a_path];
    }
}

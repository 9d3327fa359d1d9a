using System;
using UnityEngine;
using System.Collections.Generic;

public class OutOfGameXPStats : MonoBehaviour
{
	public class OutOfGameLevelStats
	{
		private enum CSVColumns
		{
			Level = 0,
			XP = 1,
			GemReward = 2,
			coinReward = 3,
			ChestType = 4,
		}

		public int xp;
		public int gemReward;
		public int coinReward;
		public ChestTypes? chestType;

		public OutOfGameLevelStats(string[] a_data)
		{
			Helpers.ReadInt(a_data, (int)CSVColumns.XP, out xp);
			Helpers.ReadInt(a_data, (int)CSVColumns.GemReward, out gemReward);
			Helpers.ReadInt(a_data, (int)CSVColumns.coinReward, out coinReward);

			// A negative chest column means no chest reward; ReadInt's result is used as it is.
			int chestType;
			Helpers.ReadInt(a_data, (int)CSVColumns.ChestType, out chestType);
			if (chestType >= 0)
			{
				this.chestType = (ChestTypes)chestType;
			}
			else
			{
				this.chestType = null;
			}
		}
	}

	public static OutOfGameLevelStats[] oogStats;

	public static void ReadFromString(string a_data)
	{
		List<OutOfGameLevelStats> stats = new List<OutOfGameLevelStats>();

		// Only \n splits lines; a trailing \r stays on the last field, and Trim only affects the
		// blank-line test.
		string[] lines = a_data.Split('\n');
		// Skip first line as it contains header
		for(int idx = 1; idx < lines.Length; ++idx)
		{
			string line = lines[idx];
			if( string.IsNullOrEmpty(line.Trim()) )
			{
				//empty line - skipping
				continue;
			}
			string[] data = line.Split('\t');
			stats.Add(new OutOfGameLevelStats(data));
		}

		oogStats = stats.ToArray();
	}

	/// <summary>
	/// The level count is the number of data rows, so rows must be ordered by level starting at 1.
	/// </summary>
	public static int GetMaxOOGPlayerLevel()
	{
		return oogStats.Length;
	}

	/// <summary>
	/// Level 0 or a level above GetMaxOOGPlayerLevel is out of range and throws.
	/// </summary>
	public static int GetXPToLevel(int a_level)
	{
		// Our levels are levels 1-N, but the array is indexed 0-(N-1)
		return oogStats[a_level - 1].xp;
	}

	public static int GetGemRewardForLevel(int a_level)
	{
		// Our levels are levels 1-N, but the array is indexed 0-(N-1)
		return oogStats[a_level - 1].gemReward;
	}

	public static int GetCoinRewardForLevel(int a_level)
	{
		// Our levels are levels 1-N, but the array is indexed 0-(N-1)
		return oogStats[a_level - 1].coinReward;
	}

	public static ChestTypes? GetChestRewardTypeForLevel(int a_level)
	{
		// Our levels are levels 1-N, but the array is indexed 0-(N-1)
		return oogStats[a_level - 1].chestType;
	}
}

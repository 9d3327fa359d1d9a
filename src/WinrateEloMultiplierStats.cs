/*
 * Loads a table mapping win rate to Elo multiplier from tab-separated text and sorts it by
 * ascending win rate. GetEloMultiplier returns the multiplier of the row whose win rate is nearest
 * the input. Outside the table's range, it uses the first or last row's multiplier. ReadFromString
 * must run first and must load at least one data row.
 */
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;


public class WinrateEloMultiplierStats{
	public static WinrateEloMultiplierStat[] stats;

	#region CSV Data

	enum CSVColumns{
		Winrate = 0,
		Multiplier = 1,
	}

	public class WinrateEloMultiplierStat {
		public float Winrate;
		public float Multiplier;

		public WinrateEloMultiplierStat(string[] a_data){
			// Win rate is parsed as an integer, so "50" works but "0.5" throws FormatException.
			Winrate = int.Parse(a_data[(int)CSVColumns.Winrate]);
			Multiplier = float.Parse(a_data[(int)CSVColumns.Multiplier], CultureInfo.InvariantCulture);
		}
	}

	#endregion


	/// <summary>
	/// Skips the header and blank lines, then orders the rows by win rate.
	/// </summary>
	public static void ReadFromString(string a_string){
		List<WinrateEloMultiplierStat> statsTemp = new List<WinrateEloMultiplierStat>();

		string formattedString = a_string.Replace("\r\n", "\n");
		string[] lines = formattedString.Split ('\n');

		for (int i = 1; i < lines.Length; i++){
			string line = lines[i];

			if (!string.IsNullOrEmpty(line.Trim())){
				string[] tabs = line.Split('\t');
				WinrateEloMultiplierStat stat = new WinrateEloMultiplierStat(tabs);
                statsTemp.Add(stat);
			}
		}
		// The ascending order is what lets GetEloMultiplier stop at the first row that gets no
		// closer.
		statsTemp.Sort(delegate(WinrateEloMultiplierStat a, WinrateEloMultiplierStat b) {
			return a.Winrate.CompareTo(b.Winrate);
		});
		stats = statsTemp.ToArray();
	}

	public static float GetEloMultiplier(float a_winrate)
	{
		if (a_winrate < stats[0].Winrate)
		{
			return stats[0].Multiplier;
		}

		if (a_winrate > stats[stats.Length - 1].Winrate)
		{
			return stats[stats.Length - 1].Multiplier;
		}

		// Example: with rows 40:0.8, 50:1.0 and 60:1.2 and an input of 53, the distances are 13,
		// then 3, then 7. The loop stops at 60 and returns 1.0. On a tie the earlier, lower row is
		// kept, because currentDif must be strictly smaller to replace it.
		float dif = float.MaxValue;
		float result = 1f;

		for (int i = 0; i < stats.Length; i++)
		{
			float currentWinrate = stats[i].Winrate;
			float currentMultiplier = stats[i].Multiplier;

			float currentDif = Mathf.Abs(currentWinrate - a_winrate);

			if (currentDif < dif)
			{
				dif = currentDif;
				result = currentMultiplier;
			}
			else
			{
				break;
			}
		}

		return result;
	}
}

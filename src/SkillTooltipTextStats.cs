/*
 * Parses tab-separated tooltip rows into static lookups, with one SkillTooltipTextStat per skill.
 * Each holds three description strings, one per level column. statsById is keyed by skill, and
 * both statics are rebuilt on each call.
 */
using System.Collections.Generic;
using UnityEngine;


public class SkillTooltipTextStats{
	public static SkillTooltipTextStat[] stats;
	public static Dictionary<SkillType, SkillTooltipTextStat> statsById;

	#region CSV Data

	enum CSVColumns{
		Skill = 0,
		Level0 = 1,
        Level1 = 2,
        Level2 = 3
    }

	public class SkillTooltipTextStat {
		public SkillType Skill;
		public string[] descriptions;

		public SkillTooltipTextStat(string[] a_data){
			Skill = Helpers.ParseEnum <SkillType>(a_data[(int)CSVColumns.Skill]);
            // The array is fixed at three entries, indices 0 to 2 matching columns Level0 to
            // Level2. A row with fewer than four columns throws IndexOutOfRangeException.
            descriptions = new string[3];
            descriptions[0] = a_data[(int)CSVColumns.Level0];
            descriptions[1] = a_data[(int)CSVColumns.Level1];
            descriptions[2] = a_data[(int)CSVColumns.Level2];
		}
	}

	#endregion


	public static void ReadFromString(string a_string){
		List<SkillTooltipTextStat> statsTemp = new List<SkillTooltipTextStat>();
		statsById = new Dictionary <SkillType, SkillTooltipTextStat>();
		
		string formattedString = a_string.Replace("\r\n", "\n");
		string[] lines = formattedString.Split ('\n');

		for (int i = 1; i < lines.Length; i++){
			string line = lines[i];

			if (!string.IsNullOrEmpty(line.Trim())){
				string[] tabs = line.Split('\t');
				SkillTooltipTextStat stat = new SkillTooltipTextStat(tabs);
                statsTemp.Add(stat);
                // A skill listed twice makes Add throw ArgumentException.
                statsById.Add(stat.Skill, stat);
            }
		}
        stats = statsTemp.ToArray();
	}
}

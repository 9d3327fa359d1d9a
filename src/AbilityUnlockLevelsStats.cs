/*
 * Parses tab-separated ability unlock rows into two static lookups: an array in row order, and a
 * dictionary keyed by ability. ReadFromString builds one AbilityUnlockLevelsStat per row from its
 * Ability and Level columns. Both statics are replaced on every call.
 */
using System.Collections.Generic;
using UnityEngine;


public class AbilityUnlockLevelsStats{
	public static AbilityUnlockLevelsStat[] stats;
	public static Dictionary<Warrior.Ability.EAbilityType, AbilityUnlockLevelsStat> statsById;

	#region CSV Data

	enum CSVColumns{
		Ability = 0,
		Level = 1,
	}

	public class AbilityUnlockLevelsStat {
		public Warrior.Ability.EAbilityType Ability;
		public int Level;

		public AbilityUnlockLevelsStat(string[] a_data){
			Ability = Helpers.ParseEnum <Warrior.Ability.EAbilityType>(a_data[(int)CSVColumns.Ability]);
			Level = int.Parse(a_data[(int)CSVColumns.Level]);
		}
	}

	#endregion


	public static void ReadFromString(string a_string){
		List<AbilityUnlockLevelsStat> statsTemp = new List<AbilityUnlockLevelsStat>();
		statsById = new Dictionary <Warrior.Ability.EAbilityType, AbilityUnlockLevelsStat>();
		
		string formattedString = a_string.Replace("\r\n", "\n");
		string[] lines = formattedString.Split ('\n');

		// Starting at 1 skips the header row.
		for (int i = 1; i < lines.Length; i++){
			string line = lines[i];

			if (!string.IsNullOrEmpty(line.Trim())){
				string[] tabs = line.Split('\t');
				AbilityUnlockLevelsStat stat = new AbilityUnlockLevelsStat(tabs);
                statsTemp.Add(stat);
                // If an ability is listed twice, Add throws ArgumentException. By then statsById
                // has already been replaced, but stats has not yet been reassigned.
                statsById.Add(stat.Ability, stat);
			}
		}
        stats = statsTemp.ToArray();
	}
}

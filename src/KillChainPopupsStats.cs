/*
 * Parses tab-separated kill-chain popup rows into a static array and a dictionary keyed by kill
 * count. The header line and blank lines are skipped, and both statics are rebuilt on each call.
 */
using System.Collections.Generic;
using UnityEngine;


public class KillChainPopupsStats{
	public static KillChainPopupsStat[] stats;
	public static Dictionary<int, KillChainPopupsStat> statsById;
	
	#region CSV Data
	
	enum CSVColumns{
		KillChainName = 0,
		Kills = 1
	}
	
	public class KillChainPopupsStat {
		public string KillChainName;
		public int Kills;

		public KillChainPopupsStat(string[] a_data){
			KillChainName = a_data[(int)CSVColumns.KillChainName];
			Kills = int.Parse(a_data[(int)CSVColumns.Kills]);
		}
	}
	
	#endregion
	
	
	public static void ReadFromString(string a_string){
		List<KillChainPopupsStat> statsTemp = new List<KillChainPopupsStat>();
		statsById = new Dictionary <int, KillChainPopupsStat>();
		
		string formattedString = a_string.Replace("\r\n", "\n");
		string[] lines = formattedString.Split ('\n');
		
		for (int i = 1; i < lines.Length; i++){
			string line = lines[i];
			
			if (!string.IsNullOrEmpty(line.Trim())){
				string[] tabs = line.Split('\t');
				KillChainPopupsStat stat = new KillChainPopupsStat(tabs);
                statsTemp.Add(stat);
                // Entries are keyed by Kills rather than by name, so a popup is looked up by the
                // number of kills reached. Two rows with the same count make Add throw.
                statsById.Add(stat.Kills, stat);
			}
		}
        stats = statsTemp.ToArray();
	}
}

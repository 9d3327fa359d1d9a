/*
 * Loads medal definitions from tab-separated rows. Each row gives an id, a MedalTypes name, two
 * numeric values, an XP reward, and a Resources path whose sprite becomes the icon. Rows whose
 * type name isn't a MedalTypes member are left with a null id, and ReadFromString drops them while
 * filling a static array and a dictionary keyed by medal id.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using System.Globalization;



public class MedalTypesStats{
    public static MedalTypesStat[] stats;
    public static Dictionary<string, MedalTypesStat> statsById;
	
	#region CSV Data
	
	enum CSVColumns{
        MedalId = 0,
        MedalType = 1,
        Value1 = 2,
        Value2 = 3,
		XPReward = 4,
		ImageResourcesPath = 5,
	}
	
	public class MedalTypesStat {
		public string MedalId;
		public MedalTypes MedalType;
        public float Value1;
        public float Value2;
        public int XPReward;
        string ImageResourcesPath;
        public Sprite Icon;

        public MedalTypesStat(string[] a_data){

            // Enum.IsDefined needs the exact, case-sensitive member name. Otherwise every field
            // stays at its default.
            if (Enum.IsDefined(typeof(MedalTypes), a_data[(int)CSVColumns.MedalType]))
            {
                MedalId = a_data[(int)CSVColumns.MedalId];
                MedalType = Helpers.ParseEnum<MedalTypes>(a_data[(int)CSVColumns.MedalType]);
                // Invariant culture makes "1.5" parse the same on devices whose locale uses a
                // comma as the decimal separator.
                Value1 = float.Parse(a_data[(int)CSVColumns.Value1], CultureInfo.InvariantCulture);
                Value2 = float.Parse(a_data[(int)CSVColumns.Value2], CultureInfo.InvariantCulture);
                XPReward = int.Parse(a_data[(int)CSVColumns.XPReward], CultureInfo.InvariantCulture);
                ImageResourcesPath = a_data[(int)CSVColumns.ImageResourcesPath];
                // Resources.Load returns null when no sprite exists at the path, which leaves Icon
                // null rather than throwing.
                Icon = Resources.Load<Sprite>(ImageResourcesPath);
            }
		}
	}
	
	#endregion
	
	
	public static void ReadFromString(string a_string){
        List<MedalTypesStat> statsTemp = new List<MedalTypesStat>();
        statsById = new Dictionary<string, MedalTypesStat>();
		
		string formattedString = a_string.Replace("\r\n", "\n");
		string[] lines = formattedString.Split ('\n');
		
		for (int i = 1; i < lines.Length; i++){
			string line = lines[i];
			
			if (!string.IsNullOrEmpty(line.Trim())){
				string[] tabs = line.Split('\t');
                MedalTypesStat stat = new MedalTypesStat(tabs);
                // This check filters out rows the constructor rejected, and rows with an empty id
                // column. A duplicate id still throws on Add.
                if (!string.IsNullOrEmpty(stat.MedalId))
                {
                    statsTemp.Add(stat);
                    statsById.Add(stat.MedalId, stat);
                }
			}
		}
        stats = statsTemp.ToArray();
	}
}

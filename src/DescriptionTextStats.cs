/*
 * Parses tab-separated description tables for abilities and skills into DescriptionText rows
 * holding one text per star level. The rows are stored in static dictionaries keyed by the enum
 * parsed from each row's first column. Each read method clears and rebuilds only its own
 * dictionary.
 */
using System.Collections.Generic;
using Warrior;

public class DescriptionTextStats : UnityEngine.MonoBehaviour
{    
    public class DescriptionText 
    {
        /// <summary>
        /// Three blocks of six columns, one text per star level 0 to 5, starting at columns 1, 7
        /// and 13; a row needs at least 19 fields.
        /// </summary>
        private enum CSVColumns : int 
        {
            EnumIndex           = 0,
            Desc0Star           = 1,
            Desc1Star           = 2,
            Desc2Star           = 3,
            Desc3Star           = 4,
            Desc4Star           = 5,
            Desc5Star           = 6,            
            Next0Star           = 7,
            Next1Star           = 8,
            Next2Star           = 9,
            Next3Star           = 10,
            Next4Star           = 11,
            Next5Star           = 12,
            Current0Star        = 13,
            Current1Star        = 14,
            Current2Star        = 15,
            Current3Star        = 16,
            Current4Star        = 17,
            Curent5Star         = 18,           
        }

        public string[] description;
        public string[] nextUpgradeText;
        public string[] currentUpgradeText;

		public DescriptionText (string[] a_data)
		{
            // Arrays are indexed by star level, so nextUpgradeText[2] comes from column 7 + 2 = 9.
            description = new string[6];

            for (int i = 0; i < 6; ++i)
            {
                description[i] = a_data[(int)CSVColumns.Desc0Star + i];
            }

            nextUpgradeText = new string[6];

            for (int i = 0; i < 6; ++i)
            {
                nextUpgradeText[i] = a_data[(int)CSVColumns.Next0Star + i];
            }

            currentUpgradeText = new string[6];

            for (int i = 0; i < 6; ++i)
            {
                currentUpgradeText[i] = a_data[(int)CSVColumns.Current0Star + i];
            }
		}
 	}

    /// <summary>
    /// Skips the header line and blank lines. The key comes from the first column, and a repeated
    /// key throws from Add.
    /// </summary>
    public static void ReadAbilitiesFromString(string a_string)
    {
        abilityDescriptions.Clear();

        string newLines = a_string.Replace("\r\n", "\n");
        string[] fileLines = newLines.Split("\n"[0]);

        // Skip first line
        for (int i = 1; i < fileLines.Length; ++i)
        {
            string a_line = fileLines[i];

            if (!string.IsNullOrEmpty(a_line.Trim()))
            {
                string[] internalLine = a_line.Split("\t"[0]);

                DescriptionText desc = new DescriptionText(internalLine);
                abilityDescriptions.Add(Helpers.ParseEnum<Warrior.Ability.EAbilityType>(internalLine[0]), desc);
            }
        }
    }

    /// <summary>
    /// Same layout and rules as ReadAbilitiesFromString, keyed by SkillType instead.
    /// </summary>
    public static void ReadSkillsFromString(string a_string)
    {
        skillDescriptions.Clear();

        string newLines = a_string.Replace("\r\n", "\n");
        string[] fileLines = newLines.Split("\n"[0]);

        // Skip first line
        for (int i = 1; i < fileLines.Length; ++i)
        {
            string a_line = fileLines[i];

            if (!string.IsNullOrEmpty(a_line.Trim()))
            {
                string[] internalLine = a_line.Split("\t"[0]);

                DescriptionText desc = new DescriptionText(internalLine);
                skillDescriptions.Add(Helpers.ParseEnum<SkillType>(internalLine[0]), desc);
            }
        }
    }

    public static Dictionary<Warrior.Ability.EAbilityType, DescriptionText> abilityDescriptions = new Dictionary<Warrior.Ability.EAbilityType, DescriptionText>();
    public static Dictionary<SkillType, DescriptionText> skillDescriptions = new Dictionary<SkillType, DescriptionText>();
}

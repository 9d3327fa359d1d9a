/*
 * Parses tab-separated text into a static list of level icon entries sorted by ascending elo, and
 * finds the entry that applies to a given rating. ReadLevelIconStatsFromString fills the list, and
 * the lookups depend on it having run, since they scan in that sorted order. Each data row is
 * handed to a LevelIcon, which reads its columns by fixed position and loads four prefabs through
 * Resources.Load.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class LevelIconsStats {
    #region Properties

    public static List<LevelIcon> levelIcons = new List<LevelIcon>();

    #endregion

    public static void ReadLevelIconStatsFromString(string a_data) {
        levelIcons.Clear();

        // Normalising CRLF to LF first keeps a stray '\r' out of the last column, which is the
        // profile prefab path.
        string data = a_data.Replace("\r\n", "\n");
        string[] lines = data.Split('\n');

        // Starts at 1 so the first line, the header row, is skipped.
        for (int i = 1; i < lines.Length; ++i) {
            string line = lines[i];
            if (string.IsNullOrEmpty(line.Trim())) continue;
            string[] values = line.Split('\t');

            levelIcons.Add(new LevelIcon(values));
        }

        // The lookup relies on this ascending order to stop at the first higher threshold.
        levelIcons.Sort((x, y) => { return x.elo.CompareTo(y.elo); });
    }

    public static LevelIcon GetLevelIconStatsForElo(int a_elo) {
        int i;
        return GetLevelIconStatsForElo(a_elo, out i);
    }

    public static LevelIcon GetLevelIconStatsForElo(int a_elo, out int a_index) {
        // This picks the last entry whose elo is at most a_elo. With elos 0, 100 and 200, a rating
        // of 150 stops at index 2 and returns index 1. A rating of 250 never stops and falls
        // through to index 2.
        for (int i = 0; i < levelIcons.Count; ++i) {
            if (levelIcons[i].elo > a_elo) {
                if (i > 0) {
                    a_index = i - 1;
                    return levelIcons[i - 1];
                } else {
                    // A rating below every threshold still gets the lowest entry rather than
                    // nothing.
                    a_index = 0;
                    return levelIcons[0];
                }
            }
        }
        a_index = levelIcons.Count - 1;
        return levelIcons[levelIcons.Count - 1];
    }

    public class LevelIcon {
        /// <summary>
        /// Member order equals column order, Elo at 0 to ProfilePath at 5, so reordering members
        /// changes which column is read.
        /// </summary>
        private enum CSVColumns {
            Elo,
            Level,
            Path,
            BackgroundPath,
            MainMenuPath,
            ProfilePath
        }

        #region Properties

        public int elo;
        public string level;
        public GameObject icon;
        public GameObject backgroundIcon;
        public GameObject mainMenuIcon;
        public GameObject profileIcon;

        #endregion

        public LevelIcon(string[] a_data) {
            Helpers.ReadInt(a_data, (int)CSVColumns.Elo, out elo);
            level = a_data[(int)CSVColumns.Level];
            icon = Resources.Load<GameObject>(a_data[(int)CSVColumns.Path]);
            backgroundIcon = Resources.Load<GameObject>(a_data[(int)CSVColumns.BackgroundPath]);
            mainMenuIcon = Resources.Load<GameObject>(a_data[(int)CSVColumns.MainMenuPath]);
            profileIcon = Resources.Load<GameObject>(a_data[(int)CSVColumns.ProfilePath]);
        }

        public GameObject GetPrefabFromIconType(LevelIconTypes a_type) {
            switch(a_type) {
                case LevelIconTypes.BACKGROUND: return backgroundIcon;
                case LevelIconTypes.MAIN_MENU:  return mainMenuIcon;
                case LevelIconTypes.PROFILE:    return profileIcon;
                // Any unlisted type also falls back to the regular icon.
                case LevelIconTypes.REGULAR:
                default:                        return icon;
            }
        }
    }

    public enum LevelIconTypes {
        REGULAR,
        BACKGROUND,
        MAIN_MENU,
        PROFILE,
    }
}

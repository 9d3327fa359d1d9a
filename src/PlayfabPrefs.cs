/*
 * Keeps integer and string preferences in two static in-memory dictionaries and mirrors them to
 * the player's cloud data through PlayfabManager. By default each setter updates its dictionary,
 * then serialises both dictionaries in full and sends them. A caller making several writes can
 * pass false and call SaveToPlayfab once at the end. SetStatesFromPlayfab replaces all in-memory
 * state from the two saved text blobs, so it should run before the getters are relied on. Each
 * blob holds one key and value per line, separated by a tab.
 */
using UnityEngine;
using System.Collections.Generic;

// Save game state to PlayFab cloud!
public class PlayfabPrefs {

    static Dictionary<string, int> intData = new Dictionary<string, int>();
    static Dictionary<string, string> stringData = new Dictionary<string, string>();
    /// <summary>
    /// Holds the two blob keys sent by SaveToPlayfab; it is cleared and rebuilt on every save.
    /// </summary>
    static Dictionary<string, string> playfabData = new Dictionary<string, string>();

    public PlayfabPrefs() {}
    
    /// <summary>
    /// Returns the default when the key was never set and was not in the last loaded blob.
    /// </summary>
    public static int GetInt(string a_key, int a_defaultValue = 0)
    {
        if (intData.ContainsKey(a_key))
            return intData[a_key];

        return a_defaultValue;
    }

    /// <summary>
    /// Each call with saving left on sends both blobs in full, so a run of five setter calls sends
    /// five full copies.
    /// </summary>
    public static void SetInt(string a_key, int a_value, bool a_saveImmediately = true)
    {
        if (intData.ContainsKey(a_key))
            intData[a_key] = a_value;
        else
            intData.Add(a_key, a_value);
        if (a_saveImmediately)
            SaveToPlayfab();
    }

    public static string GetString(string a_key, string a_defaultValue = "")
    {
        if (stringData.ContainsKey(a_key))
            return stringData[a_key];

        return a_defaultValue;
    }

    public static void SetString(string a_key, string a_value, bool a_saveImmediately = true)
    {
        if (stringData.ContainsKey(a_key))
            stringData[a_key] = a_value;
        else
            stringData.Add(a_key, a_value);
        if (a_saveImmediately)
            SaveToPlayfab();
    }

    // save data to Playfab
    public static void SaveToPlayfab()
    {
        // rebuild playerfab data before saving
        playfabData.Clear();
        // Each entry becomes key, tab, value, newline: entries hp 3 and gold 40 give hp, tab, 3,
        // newline, gold, tab, 40, newline. A key or value containing a tab or newline would not
        // split back the same way on load.
        string intPrefsString = string.Empty;
        foreach (var item in intData)
        {
            intPrefsString = intPrefsString + item.Key + "\t" + item.Value.ToString() + "\n";
        }
        playfabData.Add("PrefsInt", intPrefsString);
        string stringPrefsString = string.Empty;
        foreach (var item in stringData)
        {
            stringPrefsString = stringPrefsString + item.Key + "\t" + item.Value + "\n";
        }
        playfabData.Add("PrefsString", stringPrefsString);

        // save to Playfab
        PlayfabManager.instance.SetPlayerData(playfabData);
    }

    // set data state from Playfab
    public static void SetStatesFromPlayfab(string a_intCSV, string a_stringCSV)
    {
        // Both dictionaries are cleared even when a blob is null, so a missing blob leaves that
        // kind of data empty instead of keeping earlier values.
        intData.Clear();
        stringData.Clear();
        if (a_intCSV != null)
        {
            // Windows line endings are normalised so that splitting on newline leaves no trailing
            // carriage return in a value.
            string dataString = a_intCSV.Replace("\r\n", "\n");
            string[] lines = dataString.Split(new char[] { '\n' }, System.StringSplitOptions.RemoveEmptyEntries); //split into lines
            for (int i = 0; i < lines.Length; i++)
            {
                // RemoveEmptyEntries drops empty columns, so a line saved with an empty value
                // splits into one column.
                string[] columns = lines[i].Split(new char[] { '\t' }, System.StringSplitOptions.RemoveEmptyEntries); //split into columns
                // A non-numeric value makes int.Parse throw, and a key repeated in the blob makes
                // Add throw.
                if (columns.Length == 2)
                {
                    intData.Add(columns[0], int.Parse(columns[1]));
                }
                else
                {
                    Debug.LogError("Invalid data when getting player state data from Playfab!: " + columns);
                }
            }
        }
        if (a_stringCSV != null)
        {
            string dataString = a_stringCSV.Replace("\r\n", "\n");
            string[] lines = dataString.Split(new char[] { '\n' }, System.StringSplitOptions.RemoveEmptyEntries); //split into lines
            for (int i = 0; i < lines.Length; i++)
            {
                string[] columns = lines[i].Split(new char[] { '\t' }, System.StringSplitOptions.RemoveEmptyEntries); //split into columns
                if (columns.Length == 2)
                {
                    stringData.Add(columns[0], columns[1]);
                }
                else if (columns.Length == 1)
                {
                    // A single column means the value was empty when saved, because SaveToPlayfab
                    // still wrote the tab after the key.
                    stringData.Add(columns[0], string.Empty);
                }
                else
                {
                    Debug.LogError("Invalid data when getting player state data from Playfab!: " + columns);
                }
            }
        }
    }

}

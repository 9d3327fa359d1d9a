/*
 * Stores each line of the given text in itemsNotInChests, including the first line and blank
 * lines.
 */
using UnityEngine;
using System.Collections.Generic;

public class ItemsNotInChestsStats
{
    public static List<string> itemsNotInChests;

    public static void ReadFromString(string a_string)
    {
        string newLines = a_string.Replace("\r\n", "\n");
        string[] fileLines = newLines.Split("\n"[0]);

        itemsNotInChests = new List<string>(fileLines);
    }
}

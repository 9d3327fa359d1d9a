/*
 * Holds named string settings parsed from tab-separated text, one name and value per line, and
 * returns them by name. ReadFromString replaces every earlier entry, so it must run before any
 * lookup, such as the one in PhotonGameController.Awake.
 */
using UnityEngine;
using System.Collections.Generic;

public static class StringVariables
{
    public static void ReadFromString(string a_string)
    {
        variables.Clear();

        string cleanedString = a_string.Replace("\r\n", "\n");
        string[] lines = cleanedString.Split('\n');

        foreach (string line in lines)
        {
            // Trim is used only to spot blank lines; names and values are stored untrimmed, so
            // stray spaces become part of them.
            if (string.IsNullOrEmpty(line.Trim()))
            {
                continue; // Continue to next line
            }

            // Each line must contain a tab; fields after the second are ignored.
            string[] split = line.Split('\t');

            if (variables.ContainsKey(split[0]))
            {
                throw new UnityException("Duplicate Entry found for variable " + split[0]);
            }

            if (string.IsNullOrEmpty(split[1]))
            {
                throw new UnityException("No value found for variable " + split[0]);
            }

            variables.Add(split[0], split[1]);
        }
    }

    public static string GetString(string _varName)
    {
        // An unknown name throws, unlike Variables.GetFloat, which returns 0.
        if (!variables.ContainsKey(_varName))
        {
            throw new UnityException("No variable found with name " + _varName);
        }

        return variables[_varName];
    }

    private static Dictionary<string, string> variables = new Dictionary<string, string>();
}

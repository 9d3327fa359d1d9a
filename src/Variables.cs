/*
 * Parses tab-separated name/value lines into a table of floats and returns values by name, with
 * ints taken by truncation. ReadFromString clears every earlier value first, and a repeated name
 * or an empty value throws. A missing name returns 0 instead of throwing, so a game duration that
 * is never loaded becomes zero.
 */
using UnityEngine;
using System.Collections.Generic;

public static class Variables
{
    public static void ReadFromString(string a_string)
    {
        variables.Clear();

        string cleanedString = a_string.Replace("\r\n", "\n");
        string [] lines = cleanedString.Split('\n');
        
        foreach(string line in lines)
        {
            if(string.IsNullOrEmpty(line.Trim()))
            {
                continue; // Continue to next line
            }

            // Only the first two tab-separated fields matter; the value is parsed from field 1.
            string[] split = line.Split('\t');

            if(variables.ContainsKey(split[0]))
            {
                throw new UnityException("Duplicate Entry found for variable " + split[0]);
            }

            if (string.IsNullOrEmpty(split[1]))
            {
                throw new UnityException("No value found for variable " + split[0]);
            }

            float value;
            Helpers.ReadFloat(split, 1, out value);
            variables.Add(split[0], value);
        }
    }
    
    public static float GetFloat(string _varName)
    {
        if(!variables.ContainsKey(_varName))
        {
            Debug.LogError("No variable found with name " + _varName);
            // Logs the error and carries on with 0, so callers keep running with a zero setting.
            return 0;
        }

        return variables[_varName];
    }

    public static int GetInt(string _varName)
    {
        // The cast truncates toward zero, e.g. 2.9 gives 2 and −2.9 gives −2.
        return (int)GetFloat(_varName);
    }

    private static Dictionary<string, float> variables = new Dictionary<string, float>();
}

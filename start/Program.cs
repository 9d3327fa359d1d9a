using System;
using System.Globalization;
using UnityEngine;

/// <summary>
/// The start: plays the engine's part for the game. It runs the engine stand-in's frame loop for
/// the game time given as the first argument (seconds, default 60).
/// </summary>
public static class Program
{
    public static int Main(string[] args)
    {
        float seconds = args.Length > 0 ? float.Parse(args[0], CultureInfo.InvariantCulture) : 60f;
        EngineHost.RunSeconds(seconds);
        Console.WriteLine("Ran " + seconds + " s of game time.");
        return 0;
    }
}

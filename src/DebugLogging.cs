/*
 * Sends log messages to Unity's console, to the on-screen DebugConsole or nowhere, depending on
 * the mode set at construction; None drops everything.
 */
using UnityEngine;

public class DebugLogging {

    public enum DebugTypes {
        None,
        Console,
        ConsoleErrorsOnly, 
        OnScreen
    }

    DebugTypes DebugType = DebugTypes.None;

    public DebugLogging(DebugTypes debugType) {
        DebugType = debugType;
    }

    /// <summary>
    /// Regular messages are dropped in ConsoleErrorsOnly mode as well as in None.
    /// </summary>
    public void Log(string message) {
        switch (DebugType) {
            case DebugTypes.Console:
                Debug.Log(message);
                break;
            case DebugTypes.OnScreen:
                DebugConsole.Log(message, DebugConsole.LogTypes.Regular);
                break;
        }
        
    }

    /// <summary>
    /// ConsoleErrorsOnly still sends warnings to Unity's console, the same as Console mode; only
    /// OnScreen sends them to DebugConsole, tagged Warning.
    /// </summary>
    public void LogWarning(string message) {
        switch (DebugType) {
            case DebugTypes.Console:
                Debug.LogWarning(message);
                break;
            case DebugTypes.OnScreen:
                DebugConsole.Log( message, DebugConsole.LogTypes.Warning );
                break;
            case DebugTypes.ConsoleErrorsOnly:
                Debug.LogWarning( message );
                break;
        }
    }

    /// <summary>
    /// Errors reach Unity's console in both Console and ConsoleErrorsOnly modes, and reach
    /// DebugConsole as Error in OnScreen mode.
    /// </summary>
    public void LogError(string message) {
        switch (DebugType) {
            case DebugTypes.Console:
                Debug.LogError(message);
                break;
            case DebugTypes.OnScreen:
                DebugConsole.Log( message, DebugConsole.LogTypes.Error );
                break;
            case DebugTypes.ConsoleErrorsOnly:
                Debug.LogError( message );
                break;
        }
    }
}

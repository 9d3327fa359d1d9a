/*
 * Keeps a list of log lines and draws them as white, yellow or red labels from the top of the
 * screen on each OnGUI pass. Multi-line messages become one entry per line as they are added. Once
 * the list grows past the number of lines that fit on screen, the oldest lines are dropped. Line
 * height and that capacity are measured on the first OnGUI pass that has entries.
 */
using UnityEngine;
using System.Collections.Generic;

public class DebugConsole : MonoBehaviour {

    public enum LogTypes {
        Regular,
        Warning,
        Error,
    }

    private const float PaddingX = 10;
    private const float PaddingY = 10;

    private const float SpacingY = 0f;

    private int m_maxCount;
    private float m_lineHeight;

    private List<DebugLogEntry> m_entries = new List<DebugLogEntry>();
    public class DebugLogEntry {
        public string message;
        public LogTypes logType;

        public DebugLogEntry(string _message, LogTypes _logType) {
            message = _message;
            logType = _logType;
        }
    }

    /// <summary>
    /// Covers the screen minus PaddingX and PaddingY on every side; only its y changes later,
    /// stepping down one line per entry.
    /// </summary>
    private Rect m_rect = new Rect(PaddingX, PaddingY, Screen.width - PaddingX * 2, Screen.height - PaddingY * 2);

    // Static-related methods.

    public static void EnsureInstance() {
    }

    // Private methods.

    // Prevent too much entries to avoid a performance spike.
    private void Prune() {
        // Removes from index 0, so the oldest lines go first: with 60 entries and m_maxCount 53,
        // the first 7 are dropped.
        if (m_entries.Count > m_maxCount) {
            m_entries.RemoveRange(0, m_entries.Count - m_maxCount);
        }
    }

    private void ClearEntries() {
        m_entries.Clear();
    }

    // '\n' - split up and create additional entries for each
    private void AddEntry(DebugLogEntry entry) {
        // A message "a\nb\n" becomes three entries, "a", "b" and an empty one, each keeping the
        // original log type; the message must not be null.
        if (entry.message.Contains("\n")) {
            var strings = entry.message.Split(new char[] {'\n'});
            for (int i = 0; i < strings.Length; i++) {
                var newEntry = new DebugLogEntry(strings[i], entry.logType);
                m_entries.Add(newEntry);
            }
        } else {
            m_entries.Add(entry);
        }
    }

    private static void Log(DebugLogEntry entry) {
    }

    public static void Log(string message, LogTypes logType = LogTypes.Regular) {
    }

    public static void LogWarning(string message) {
        Log(message, LogTypes.Warning);
    }

    public static void LogError(string message) {
        Log(message, LogTypes.Error);
    }

    public static void Clear() {
    }

    public static void DontDestroyOnLoad() {
    }

    // Unity methods.

    private void Awake() {
        Destroy(this);
    }

    // Use OnGUI to avoid ugly string parsing.
    private void OnGUI() {
        if (m_entries.Count == 0) {
            return;
        }

        // Measured once from the first entry at the full rect width, so if that first message
        // wraps, every later row is taller.
        if (m_lineHeight == 0) {
            m_lineHeight = GUI.skin.label.CalcHeight(new GUIContent(m_entries[0].message), m_rect.width);
        }

        if (m_maxCount == 0) {
            // Truncated to whole lines: on a 1080-pixel-high screen with 20-pixel lines, (1080 -
            // 20) / 20 gives 53.
            m_maxCount = (int) ((Screen.height - PaddingY * 2) / m_lineHeight);
        }

        Prune();

        // Reset on each pass because OnGUI can run several times a frame and m_rect.y keeps its
        // value between calls.
        m_rect.y = PaddingY;
        for (int i = 0; i < m_entries.Count; i++) {
            var entry = m_entries[i];

            switch (entry.logType) {
                case LogTypes.Regular:
                    GUI.color = Color.white;
                    break;
                case LogTypes.Warning:
                    GUI.color = Color.yellow;
                    break;
                case LogTypes.Error:
                    GUI.color = Color.red;
                    break;
            }

            GUI.Label(m_rect, entry.message);
            m_rect.y += m_lineHeight;
        }
    }

}

/*
 * Measures frames per second over short windows and over all time since Start, using real time so
 * changes to the time scale do not skew it. Each time more than fpsUpdateInterval seconds pass,
 * both rates are recomputed and the short window restarts.
 */
using UnityEngine;

public class Framerate : MonoBehaviour {
    private const string FORMAT = "FPS: {0:F1}\nAVG: {1:F1}";

    internal float m_fpsRecent;

    private float m_startTimeRecent;
    private int m_startFrameCountRecent;

    private float m_fpsOverall;

    private float m_startTimeOverall;
    private float m_startFrameCountOverall;

    [SerializeField] private float fpsUpdateInterval = 0.5f;

    /// <summary>
    /// Set in Awake, so the instance that woke last is the one kept.
    /// </summary>
    public static Framerate Instance;

    private void Awake() {
        Instance = this;
    }

    public void Toggle() {
        enabled = !enabled;
    }

    private void Start() {
        m_startTimeOverall = m_startTimeRecent = Time.realtimeSinceStartup;
        m_startFrameCountOverall = m_startFrameCountRecent = Time.frameCount;
    }

    private void Update() {
        float time = Time.realtimeSinceStartup;
        float delta = time - m_startTimeRecent;

        // For example, 30 frames over 0.52 seconds gives a recent rate of about 57.7; until the
        // first window closes, both rates stay 0.
        if (delta > fpsUpdateInterval) {
            var frameCount = Time.frameCount;
            m_fpsRecent = (frameCount - m_startFrameCountRecent) / delta;
            m_fpsOverall = (frameCount - m_startFrameCountOverall) / (time - m_startTimeOverall);
            m_startTimeRecent = time;
            m_startFrameCountRecent = frameCount;
        }
    }
}

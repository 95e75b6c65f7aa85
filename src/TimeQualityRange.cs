/*
 * Tracks a window of game time during which high quality is wanted. Each request extends the
 * window while it is still active and starts a new one once it has ended.
 */
using UnityEngine;

public class TimeQualityRange {
    float startTime;
    float endTime = -1f;

    /// <summary>
    /// For example, at t = 10, Require(2, 1) gives a window from 11 to 13.
    /// </summary>
    public void Require(float duration, float delay = 0f) {
        float t = Time.time;
        if (t > endTime) {
            startTime = float.MaxValue;
            endTime = float.MinValue;
        }
        endTime = Mathf.Max(endTime, t + delay + duration);
        startTime = Mathf.Min(startTime, t + delay);
    }

    public bool GetIsHQ() {
        float t = Time.time;
        return t >= startTime && t <= endTime;
    }
    public float TimeSinceHQ() {
        return Mathf.Max(0f, Time.time - endTime);
    }

    public void RequireFrame() {
        Require(0.1f, 0f);
    }
}

using System;
using UnityEngine;

/// <summary>
/// The in-game time of day, as a fraction of a day (0 midnight, 0.5 noon, 0.75 18:00). In
/// real-time mode it follows the system clock, shifted to Settings.TimeZone (hours from UTC) when
/// that is set; otherwise it stays where it was set or scrubbed. The mode and the time are kept in
/// the settings file (use_system_clock, time); without a saved time the clock starts at the
/// system's time of day.
/// </summary>
public static class TimeManager
{
    // FlowTime runs a whole day through in this many seconds.
    private const float FLOW_DAY_SECONDS = 60f;

    private static bool? realTime;
    private static float time = -1f;

    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
    private static void Init()
    {
        // Read again from the settings file at every start.
        realTime = null;
        time = -1f;
    }

    public static bool RealTime
    {
        get
        {
            if (realTime == null)
            {
                realTime = Settings.UseSystemClock;
            }
            return realTime.Value;
        }
        set
        {
            if (value == RealTime) return;
            // Leaving real time keeps the clock where the system clock had it.
            if (!value)
            {
                Time = SystemTime;
            }
            realTime = value;
            Settings.UseSystemClock = value;
        }
    }

    public static float Time
    {
        get
        {
            if (RealTime)
            {
                return SystemTime;
            }
            if (time < 0f)
            {
                float saved = Settings.Time;
                time = saved >= 0f ? saved - Mathf.FloorToInt(saved) : SystemTime;
            }
            return time;
        }
        set
        {
            time = value - Mathf.FloorToInt(value);
            Settings.Time = time;
        }
    }

    public static TimeSpan TimeSpan => TimeSpan.FromDays(Time);

    /// <summary>
    /// Moves the clock forward (direction 1) or back (-1) by this frame's share; called every
    /// frame while the player holds the clock's arrows. Scrubbing leaves real-time mode.
    /// </summary>
    public static void FlowTime(float direction)
    {
        RealTime = false;
        Time += direction * UnityEngine.Time.deltaTime / FLOW_DAY_SECONDS;
    }

    private static float SystemTime
    {
        get
        {
            // time_zone is -99 (the system's own zone) unless set within -14..14.
            DateTime now = Settings.TimeZone < -14f ? DateTime.Now : DateTime.UtcNow.AddHours(Settings.TimeZone);
            return (float)now.TimeOfDay.TotalDays;
        }
    }
}

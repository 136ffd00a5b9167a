/*
 * Runs the game clock. Start parses the serialized hour:minute text, and FixedUpdate advances the
 * time by MinutePerTick minutes once every TickInSecond seconds, mirroring it into the text field
 * and raising OnTicking. Enabling and disabling the component raise OnUnpause and OnPause. Tick
 * settings change only through SetTickSettings, which the slowdown uses to swap them temporarily.
 */
using System;
using System.Globalization;
using UnityEngine;

namespace Grammarian.Gameplay {
public class TimeManager : PersistentObject<TimeManager> {
    public DateTime Time { get; private set; }
    public float TickInSecond { get; private set; }
    public int MinutePerTick { get; private set; }

    public string time;
    public Action<TimeManager> OnTicking;
    public Action<TimeManager> OnPause;
    public Action<TimeManager> OnUnpause;

    private float m_t;


    protected void Start() {
        int hour, minute;
        ParseTime(time, out hour, out minute);

        SetTime(hour, minute);
    }

    protected override void OnEnable() {
        base.OnEnable();

        OnUnpause?.Invoke(this);
    }

    protected override void OnDisable() {
        base.OnDisable();

        OnPause?.Invoke(this);
    }


    public void SetTime(DateTime time) {
        SetTime(time.Hour, time.Minute);
    }

    public void SetTime(int hour, int minute) {
        // Builds on the first day at midnight; hours past 23 carry into later days here, unlike
        // the tick wrap.
        Time = new DateTime();
        Time = Time.AddHours(hour);
        Time = Time.AddMinutes(minute);

        time = GetTimeString(Time);
        // Restarting the tick counter gives a full interval before the next advance.
        m_t = 0f;

        if (OnTicking != null) OnTicking(this);
    }



    public void SetTickSettings(GameplaySettings.TimeSettings settings) {
        TickInSecond = settings.tickInSecond;
        MinutePerTick = settings.minutePerTick;
    }


    protected void FixedUpdate() {
        // No deltaTime is added on the tick step, so each interval starts from zero; with
        // MinutePerTick 10, 23:55 becomes 00:05.
        if (m_t >= TickInSecond) {
            m_t = 0f;
            Time = Time.AddMinutes(MinutePerTick);
            if (Time.Day > 1) {
                // Wraps past midnight back onto the first day, so the clock compares as a time of
                // day.
                Time = Time.Subtract(new TimeSpan(Time.Day-1, 0, 0, 0));
            }

            
            time = GetTimeString(Time);

            if (OnTicking != null) OnTicking(this);
            return;
        }

        m_t += UnityEngine.Time.deltaTime;
    }


    public static void ParseTime(string timeInString, out int hour, out int minute) {
        try {
            // Any failure, such as null input, a missing colon or non-digits, gives 0:00.
            string[] token = timeInString.Split(':');
            hour = Convert.ToInt32(token[0]);
            minute = Convert.ToInt32(token[1]);
        }
        catch {
            hour = 0;
            minute = 0;
        }
    }


    public static DateTime ParseTime(string timeInString) {
        int hour, minute;
        ParseTime(timeInString, out hour, out minute);

        DateTime time = new DateTime();
        time = time.AddHours(hour);
        time = time.AddMinutes(minute);

        return time;
    }


    public static string GetTimeString(DateTime time) {
        return GetTimeString(time.Hour, time.Minute);
    }

    public static string GetTimeString(int hour, int minute) {
        // Minutes are not padded: 9:05 is written as 9:5, which ParseTime still reads back.
        return string.Format("{0}:{1}", hour, minute);
    }



    public static string GetDisplayTime(DateTime time) {
        // Uses twelve-hour time with a leading zero: 13:05 gives 01:05, and the marker below gives
        // PM.
        return time.ToString("hh:mm", CultureInfo.InvariantCulture);
    }

    public static string GetDisplayAMPM(DateTime time) {
        return time.ToString("tt", CultureInfo.InvariantCulture);
    }
}
}

/*
 * Keeps the offset between the device clock in UTC and the server clock, so countdowns and Now
 * follow server time. Setup stores the offset, and RefreshTime updates it through a server time
 * task. SecondsLeft, DaysHoursMinutesSecondsLeft and Now subtract the offset from the device's UTC
 * time.
 */
using Framework.Utils.Patterns;
using Framework.Utils.Tasks;
using Game.Network;
using Game.Tasks;
using System;
using UnityEngine;

public static class TimeSpanGame
{
    /// <summary>
    /// Starts at about zero, so the device clock is used as it is until Setup runs.
    /// </summary>
    private static TimeSpan _timeSpan = DateTime.Now - DateTime.Now;

    public static void Setup(string date)
    {
        DateTime d = CommandBuilder.Deserialize<DateTime>(date, null);
        Setup(d);
    }

    public static void Setup(DateTime serverTime)
    {
        // Example: a device UTC time of 12:00:30 against a server time of 12:00:00 gives 30 s,
        // which Now() then subtracts.
        _timeSpan = DateTime.Now.ToUniversalTime() - serverTime;
    }

    public static void DaysHoursMinutesSecondsLeft(DateTime dateTime, out int days, out int hours, out int minutes, out int seconds)
    {
        // Comes out negative once the date has passed, and the day, hour, minute and second parts
        // are then negative too.
        TimeSpan timeSpan = dateTime - (DateTime.Now.ToUniversalTime() - _timeSpan);

        days = timeSpan.Days;
        hours = timeSpan.Hours;
        minutes = timeSpan.Minutes;
        seconds = timeSpan.Seconds;
    }

    public static float SecondsLeft(DateTime dateTime)
    {
        TimeSpan timeSpan = dateTime - (DateTime.Now.ToUniversalTime() - _timeSpan);

        return (float)timeSpan.TotalSeconds;
    }

    public static DateTime Now()
    {
        return (DateTime.Now.ToUniversalTime() - _timeSpan);
    }

    public static TimeSpan GetTimeSpan()
    {
        return _timeSpan;
    }

    public static void RefreshTime(ITask.OnTaskEndedDelegate additionalMethod)
    {
        GetServerTimeTask serverTimeTask = new GetServerTimeTask();
        serverTimeTask.OnTaskEnded += OnGetServerTimeEnded;
        // The offset handler is subscribed first, so additionalMethod runs after the new offset is
        // stored.
        serverTimeTask.OnTaskEnded += additionalMethod;
        TaskManager.Instance.AddTask(serverTimeTask);
    }

    public static void OnGetServerTimeEnded(TaskResult result)
    {
        // The previous offset is kept when the task fails, returns a non-zero code, or yields a
        // result of another type.
        if (result.IsOK && result.ResultCode == 0)
        {
            GetServerTimeTaskResult r = result as GetServerTimeTaskResult;

            if (r != null)
            {
                Setup(r.DateTimeServer);
            }
        }
    }
}

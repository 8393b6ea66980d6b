using System;
using System.Globalization;

namespace Framework.Strings
{
    public static class StringEx
    {
        /// <summary>
        /// Groups thousands ("12,500"). With a suffix, a value of a million or more is shortened
        /// to millions with one decimal and the suffix ("2.5M").
        /// </summary>
        public static string GetCurrencyFormat(this int value, char suffix = '\0')
        {
            if (suffix != '\0' && Math.Abs(value) >= 1000000)
            {
                return (value / 1000000f).ToString("0.#", CultureInfo.InvariantCulture) + suffix;
            }
            return value.ToString("#,0", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The two largest non-zero units, e.g. "2d 5h", "3h 10m", "4m 30s", "15s".
        /// </summary>
        public static string GetTimeFormat(float seconds, string day, string hour, string minute, string second)
        {
            TimeSpan time = TimeSpan.FromSeconds(Math.Max(0.0, Math.Ceiling(seconds)));
            if (time.Days > 0)
            {
                return time.Days + day + " " + time.Hours + hour;
            }
            if (time.Hours > 0)
            {
                return time.Hours + hour + " " + time.Minutes + minute;
            }
            if (time.Minutes > 0)
            {
                return time.Minutes + minute + " " + time.Seconds + second;
            }
            return time.Seconds + second;
        }

        /// <summary>
        /// Days, hours and minutes, leaving out the leading zero units, e.g. "1d 2h 5m", "40m".
        /// </summary>
        public static string GetTimeFormatDayHourMinutes(float seconds, string day, string hour, string minute)
        {
            TimeSpan time = TimeSpan.FromSeconds(Math.Max(0.0, Math.Ceiling(seconds)));
            if (time.Days > 0)
            {
                return time.Days + day + " " + time.Hours + hour + " " + time.Minutes + minute;
            }
            if (time.Hours > 0)
            {
                return time.Hours + hour + " " + time.Minutes + minute;
            }
            return time.Minutes + minute;
        }

        public static string RemoveDuplicateChar(this string value, char c)
        {
            string pair = new string(c, 2);
            while (value.Contains(pair))
            {
                value = value.Replace(pair, c.ToString());
            }
            return value;
        }
    }
}

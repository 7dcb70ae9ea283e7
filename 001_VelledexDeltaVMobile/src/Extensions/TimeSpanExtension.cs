/*
 * Formats a duration as short day, hour and minute text, dropping seconds.
 */
using System;
using System.Text;

namespace Velledex.DeltaVMobile.Extensions
{
    public static class TimeSpanExtension
    {
        public static string AlarmTimeIn(this TimeSpan timeSpan)
        {
            StringBuilder stringBuilder = new StringBuilder();
            if (timeSpan.Days > 0)
            {
                stringBuilder.Append(timeSpan.Days);
                stringBuilder.Append("d ");
            }
            // Hours are kept whenever days are shown, so 1 day 5 minutes gives "1d 0h 5m", while 2
            // hours 3 minutes gives "2h 3m" and 7 minutes gives "7m".
            if ((timeSpan.Hours > 0) || ((timeSpan.Days > 0) && (timeSpan.Hours == 0)))
            {
                stringBuilder.Append(timeSpan.Hours);
                stringBuilder.Append("h ");
            }
            stringBuilder.Append(timeSpan.Minutes);
            stringBuilder.Append("m");

            return stringBuilder.ToString();
        }
    }
}

/*
 * Extension methods that turn DateTime values into display strings or relabel them as UTC. Each
 * display method resolves Config from the Splat locator, converts the value to local time, formats
 * it in Config.DateTimeFormatCulture with a fixed pattern, and upper-cases the result, so the
 * AM/PM designator is always capitalised.
 */
using Velledex.DeltaVMobile.Infrastructure;
using Splat;
using Xamarin.Forms;
using System;
using System.Globalization;

namespace Velledex.DeltaVMobile.Extensions
{
    public static class DateTimeExtensions
    {
        public static DateTime AsUtcDateTime(this DateTime target)
        {
			// SpecifyKind only changes the Kind flag and keeps the ticks, so a local time passed
			// in is relabelled as UTC rather than converted.
			return DateTime.SpecifyKind(target, DateTimeKind.Utc);
        }

        public static string AlarmLocalDateTimeDisplay(this DateTime target)
        {
            var config = Locator.Current.GetService<Config>();
            CultureInfo ci = config.DateTimeFormatCulture;
            return target.ToLocalTime().ToString("d-MMM-yy h:mm tt", ci).ToUpper();
        }

        public static string ClaimedAlarmLocalDateTimeDisplay(this DateTime target)
        {
            var config = Locator.Current.GetService<Config>();
            CultureInfo ci = config.DateTimeFormatCulture;
            // ToLocalTime treats a value of Unspecified kind as UTC, so values tagged with
            // AsUtcDateTime and untagged values convert the same way.
            var localTime = target.ToLocalTime();
            return localTime.ToString("h:mm tt", ci).ToUpper();
        }

        public static string NotificationTimeOccuredTimeDisplay(this DateTime target)
        {
            var config = Locator.Current.GetService<Config>();
            CultureInfo ci = config.DateTimeFormatCulture;
            return target.ToLocalTime().ToString("d-MMM-yy h:mm tt", ci).ToUpper();
        }
    }
}

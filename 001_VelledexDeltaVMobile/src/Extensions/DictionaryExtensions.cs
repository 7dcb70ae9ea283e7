/*
 * Reads typed values out of a string-keyed object dictionary, treating a missing key and a null
 * value alike. Most readers go through ContainsKeyAndValueIsNotNull and fall back to a default.
 * Conversions use Convert.ChangeType with the invariant culture, so results do not depend on the
 * device locale.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Velledex.DeltaVMobile.Extensions
{
    public static class DictionaryExtensions
    {
        public static bool ContainsKeyAndValueIsNotNull(this IDictionary<string, object> dictionary, string propertyName)
        {
            return dictionary.ContainsKey(propertyName) && dictionary[propertyName] != null;
        }

        /// <summary>
        /// A present value is converted, not just cast, so a stored "42" string or a long 42 both
        /// come back as int 42; absent or null gives default(T). A value that cannot be converted
        /// makes Convert.ChangeType throw.
        /// </summary>
        public static T GetValueByPropertyName<T>(this IDictionary<string, object> dictionary, string propertyName)
        {
            if (dictionary.ContainsKeyAndValueIsNotNull(propertyName))
            {
                return (T) Convert.ChangeType(dictionary[propertyName], typeof(T), CultureInfo.InvariantCulture);
            }
            return default(T);
        }

        public static T? GetNullableValueByPropertyName<T>(this IDictionary<string, object> dictionary, string propertyName)
            where T : struct
        {
            T? value = null;
            // Missing, null, empty or whitespace-only values give null; e.g. a stored "" yields
            // null rather than a conversion error.
            if (!string.IsNullOrWhiteSpace(dictionary.GetStringValueByPropertyName(propertyName)))
            {
                value = (T)Convert.ChangeType(dictionary[propertyName], typeof(T), CultureInfo.InvariantCulture);
            }
            return value;
        }


        public static string GetStringValueByPropertyName(this IDictionary<string, object> dictionary, string propertyName)
        {
            return !dictionary.ContainsKeyAndValueIsNotNull(propertyName) ? string.Empty : dictionary[propertyName].ToString();
        }

        /// <summary>
        /// A missing value converts to default(DateTime), which is replaced by the current local
        /// time, so callers never get that default back, even when it was stored on purpose.
        /// </summary>
        public static DateTime GetTimeStampByPropertyName(this IDictionary<string, object> dictionary, string propertyName)
        {
            DateTime valueCheck = dictionary.GetValueByPropertyName<DateTime>(propertyName);
            return valueCheck != default(DateTime) ? valueCheck : DateTime.Now;
        }

        public static DateTime GetUtcTimeStampByPropertyName(this IDictionary<string, object> dictionary, string propertyName)
        {
            return dictionary.GetTimeStampByPropertyName(propertyName).AsUtcDateTime();
        }

        public static TimeSpan GetTimeSpanByPropertyName(this IDictionary<string, object> dictionary, string propertyName)
        {
            // Parses the value's string form; e.g. "01:30:00" gives 90 minutes. A missing or null
            // value gives TimeSpan.Zero.
            return !dictionary.ContainsKeyAndValueIsNotNull(propertyName)
                ? TimeSpan.Zero
                : TimeSpan.Parse(dictionary.GetStringValueByPropertyName(propertyName));
        }
    }
}

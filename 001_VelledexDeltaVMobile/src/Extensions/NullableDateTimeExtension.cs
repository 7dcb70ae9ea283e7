/*
 * Converts a nullable DateTime to UTC, treating null as DateTime.MinValue before the non-nullable
 * conversion.
 */
using System;

namespace Velledex.DeltaVMobile.Extensions
{
    public static class NullableDateTimeExtension
    {
        public static DateTime AsUtcDateTime(this DateTime? target)
        {
            return target.GetValueOrDefault(DateTime.MinValue).AsUtcDateTime();
        }
      
    }
}

/*
 * Returns the current local time through IDateTimeWrapper.
 */
using System;

namespace Velledex.DeltaVMobile.Infrastructure.Caching
{
    public class DateTimeWrapper : IDateTimeWrapper
    {
        public DateTime Now()
        {
            return DateTime.Now;
        }
    }
}

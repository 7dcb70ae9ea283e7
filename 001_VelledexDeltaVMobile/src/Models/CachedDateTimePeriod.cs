/*
 * Stores a start and end time pair exactly as given. The constructor does not check that the start
 * comes before the end.
 */
using System;

namespace Velledex.DeltaVMobile.Models
{
    public class CachedDateTimePeriod
    {
        public DateTime StartDateTime { get; set; }
        public DateTime EndDateTime { get; set; }

        public CachedDateTimePeriod(DateTime startDateTime, DateTime endDateTime)
        {
            this.StartDateTime = startDateTime;
            this.EndDateTime = endDateTime;
        }
    }
}

/*
 * Works out how long an alarm has been active from a property dictionary. The start is the
 * annunciated timestamp, or the suppressed one when that key is absent, and the end is the current
 * DeltaV time under either of two keys. GetTimer formats the gap with AlarmTimeIn, while GetTimeIn
 * returns only the chosen start.
 */
using System;
using Velledex.DeltaVMobile.Extensions;
using System.Collections.Generic;

namespace Velledex.DeltaVMobile.Utilities
{
    public class AlarmsHelper
    {
        public string GetTimer(IDictionary<string, object> dict)
        {
            var ret = "";
            
            DateTime? timestamp = null;            
            // The annunciated key wins whenever it is present, even if the suppressed key also
            // exists.
            if (dict.ContainsKey("annunciatedTimestamp"))
            {
                timestamp = dict.GetUtcTimeStampByPropertyName("annunciatedTimestamp");
            }
            else if (dict.ContainsKey("suppressedTimestamp"))
            {
                timestamp = dict.GetUtcTimeStampByPropertyName("suppressedTimestamp");
            }

            DateTime? currentDeltaVTimestamp = null;
            // When both current-time keys exist, currentDeltaVTimestamp takes precedence over
            // currentDeltaVTime.
            if (dict.ContainsKey("currentDeltaVTimestamp"))
            {
                currentDeltaVTimestamp =
                    dict.GetUtcTimeStampByPropertyName("currentDeltaVTimestamp");
            }
            else if(dict.ContainsKey("currentDeltaVTime"))
            {
                currentDeltaVTimestamp =
                    dict.GetUtcTimeStampByPropertyName("currentDeltaVTime");
            }

            // A missing start or current time, or a start equal to DateTime.MinValue, leaves the
            // empty string as the result.
            if(currentDeltaVTimestamp.HasValue && timestamp.HasValue && timestamp.Value != DateTime.MinValue)
            {
                ret = currentDeltaVTimestamp.Value.Subtract(timestamp.Value).AlarmTimeIn();
            }
            
            return ret;
        }

        public DateTime? GetTimeIn(IDictionary<string, object> dict)
        {
            DateTime? timestamp = null;
            if (dict.ContainsKey("annunciatedTimestamp"))
            {
                timestamp = dict.GetUtcTimeStampByPropertyName("annunciatedTimestamp");
            }
            else if (dict.ContainsKey("suppressedTimestamp"))
            {
                timestamp = dict.GetUtcTimeStampByPropertyName("suppressedTimestamp");
            }

            return timestamp;

        }
    }
}

/*
 * Turns a raw key-value map of counts into StatusCount objects for seven known keys. Each object
 * gets a rank from _importanceDict and a label or image name from _labelDict. A key missing from
 * the map gives null, which ConvertRawToStatusCounts passes to AddNotNull. The result is the list
 * that CustomStatusCounts binds and sorts.
 */
using System.Collections.Generic;
using Velledex.DeltaVMobile.Extensions;

namespace Velledex.DeltaVMobile.Custom
{
    public class StatusCountHelper
    {
        /// <summary>
        /// CustomStatusCounts shows lower numbers first.
        /// </summary>
        private readonly Dictionary<string, int> _importanceDict = new Dictionary<string, int>
        {
            {"itemCount", 1},
            {"alarmCount", 2},
            {"activeCount", 3},
            {"inactiveCount", 4},
            {"suppressedCount", 5},
            {"activeCustomNotificationCount", 6},
            {"abnormalCount", 7}
        };

        /// <summary>
        /// CustomStatusCounts renders values ending in .png as images and shows "items" as text.
        /// </summary>
        private readonly Dictionary<string, string> _labelDict = new Dictionary<string, string>
        {
            {"itemCount", "items"},
            {"alarmCount", "active_alarm.png"},
            {"activeCustomNotificationCount", "cn_flag.png"},
            {"abnormalCount", "abnormal_sign.png" },
            {"activeCount", "active_alarm.png" },
            {"inactiveCount", "inactive_alarm.png" },
            {"suppressedCount", "suppressed_alarm.png" }
                
        };
        
        public List<StatusCount> ConvertRawToStatusCounts(IDictionary<string, object> rawDictionary)
        {
            var statusCounts = new List<StatusCount>();

            // The list order follows these calls, not importance; CustomStatusCounts sorts again
            // by Importance.
            statusCounts.AddNotNull(ConvertRawToStatusCount(rawDictionary, "itemCount"));
            statusCounts.AddNotNull(ConvertRawToStatusCount(rawDictionary, "alarmCount"));
            statusCounts.AddNotNull(ConvertRawToStatusCount(rawDictionary, "activeCustomNotificationCount"));
            statusCounts.AddNotNull(ConvertRawToStatusCount(rawDictionary, "abnormalCount"));
            statusCounts.AddNotNull(ConvertRawToStatusCount(rawDictionary, "activeCount"));
            statusCounts.AddNotNull(ConvertRawToStatusCount(rawDictionary, "inactiveCount"));
            statusCounts.AddNotNull(ConvertRawToStatusCount(rawDictionary, "suppressedCount"));

            return statusCounts;
        }

        public StatusCount ConvertRawToStatusCount(IDictionary<string, object> rawDictionary, string statusCountKey)
        {
            StatusCount statusCount = null;

            if (rawDictionary.ContainsKey(statusCountKey))
            {
                // A value whose text isn't an integer yields 0, and CustomStatusCounts then hides
                // it: "7" gives 7, but "7.5" or "abc" give 0. A null value throws on ToString.
                int.TryParse(rawDictionary[statusCountKey].ToString(), out var result);
                statusCount = new StatusCount
                {
                    Importance = GetImportance(statusCountKey),
                    Label = GetLabel(statusCountKey),
                    Value = result,
                    JsonKey = statusCountKey
                };
            }
            return statusCount;
        }

        private int GetImportance(string statusCountKey)
        {
            // The seven keys used by ConvertRawToStatusCounts are all present in this table, so
            // other keys reach the fallback only through direct calls.
            if (_importanceDict.ContainsKey(statusCountKey))
            {
                return _importanceDict[statusCountKey];
            }

            // high number indicates low importance
            return 5000;
        }

        private string GetLabel(string statusCountKey)
        {
            if (_labelDict.ContainsKey(statusCountKey))
            {
                return _labelDict[statusCountKey];
            }

            // An unknown key gets empty text, which CustomStatusCounts shows as a blank label
            // beside the number.
            return "";
        }
    }
}

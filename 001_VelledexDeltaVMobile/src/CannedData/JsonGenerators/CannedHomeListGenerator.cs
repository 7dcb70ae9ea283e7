/*
 * Builds one JSON document for the demo home screen and stores it as a single CannedHomeList
 * record. GenerateAndSaveHomeList turns every watch list and alarm list into a ViewList entity. It
 * joins them with commas, all watch lists first and then all alarm lists, and wraps them in a Home
 * object stamped with DateTime.Now. The per-list builders derive summary counts from each list's
 * contents and assemble their item arrays by hand with StringBuilder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Velledex.DeltaVMobile.CannedData.Models;
using Velledex.DeltaVMobile.Utilities.Realm;
using Splat;

namespace Velledex.DeltaVMobile.CannedData.JsonGenerators
{
    public class CannedHomeListGenerator
    {
        public void GenerateAndSaveHomeList(IEnumerable<CannedWatchListDefinitionWithParameters> watchLists, IEnumerable<CannedAlarmListDefinitionWithAlarms> alarmLists)
        {
            var watchListsJson = watchLists.Select(BuildWatchListJson);
            var alarmListsJson = alarmLists.Select(BuildAlarmListJson);

            // Both Selects are lazy, but string.Join enumerates them here, so all list JSON is
            // built before the record is created.
            var listsJson = string.Join(",", watchListsJson.Concat(alarmListsJson));
            var json = $@"
                {{
                    ""class"": [ ""Home"" ],
                    ""entities"": [{listsJson}],
                    ""timestamp"": ""{DateTime.Now}""
                }}";

            // Only Json is set, so one call creates exactly one record for the whole home list.
            Locator.Current.GetService<DemoDataRealmStore>()
                .Create<CannedHomeList>(list =>
                {
                    list.Json = json;
                });
        }

        /// <summary>
        /// A detail counts as abnormal when its Conditions is non-blank and not exactly "n/a".
        /// Conditions of "High", "", "n/a" and null give an abnormalCount of 1. itemCount is the
        /// detail count, while activeCustomNotificationCount and activeCount are fixed at 3 and 2
        /// whatever the details hold.
        /// </summary>
        private string BuildWatchListJson(CannedWatchListDefinitionWithParameters list)
        {
            var abnormalCount = list.Details.Count(x => !string.IsNullOrWhiteSpace(x.Conditions) && x.Conditions != "n/a");
            return $@"
                {{
                    ""class"": [ ""ViewList"", ""Watch"" ],
                    ""properties"": {{
                        ""id"": {list.Definition.Id},
                        ""name"": ""{list.Definition.Name}"",
                        ""isFavorite"": ""True"",
                        ""itemCount"": {list.Details.Count},
                        ""abnormalCount"": {abnormalCount},
                        ""activeCustomNotificationCount"": 3,
                        ""activeCount"": 2,
                        ""items"": [{BuildWatchListItemJson(list)}]
                    }}
                }}";
        }

        /// <summary>
        /// Emits one moduleTag/friendlyName object per detail, in list order. The index test adds a
        /// comma after every object except the last, so three details give three objects and two
        /// commas. An empty list gives an empty string, which leaves "items" as [].
        /// </summary>
        private string BuildWatchListItemJson(CannedWatchListDefinitionWithParameters watchList)
        {
            var jsonBuilder = new StringBuilder();
            for(var i = 0; i < watchList.Details.Count; i++)
            {
                var detail = watchList.Details[i];
                jsonBuilder.AppendLine("{");
                jsonBuilder.AppendLine("\"moduleTag\": \"" + detail.TagName + "\",");
                jsonBuilder.AppendLine("\"friendlyName\": \"" + detail.Name + "\"");
                jsonBuilder.Append("}");

                if (i < watchList.Details.Count - 1)
                {
                    jsonBuilder.AppendLine(",");
                }
            }

            return jsonBuilder.ToString();
        }

        /// <summary>
        /// priority, module and primaryAlarm come from the first annunciated alarm, then from the
        /// first suppressed alarm, and otherwise default to an empty string. icon and state have no
        /// fallback, so with no annunciated alarms they are null and interpolate as empty text.
        /// activeCount and inactiveCount split only the annunciated alarms, and suppressedCount
        /// counts every suppressed alarm whatever its state.
        /// </summary>
        private string BuildAlarmListJson(CannedAlarmListDefinitionWithAlarms list)
        {
            var activeCount = list.AnnunciatedAlarms.Count(IsActive);
            var inactiveCount = list.AnnunciatedAlarms.Count(x => !IsActive(x));
            var suppressedCount = list.SuppressedAlarms.Count;

            var firstAnnunciated = list.AnnunciatedAlarms.FirstOrDefault();
            var firstSuppressed = list.SuppressedAlarms.FirstOrDefault();

            var priority = firstAnnunciated?.Priority ?? firstSuppressed?.Priority ?? "";
            var module = firstAnnunciated?.Module ?? firstSuppressed?.Module ?? "";
            var primaryAlarm = firstAnnunciated?.PrimaryAlarm ?? firstSuppressed?.PrimaryAlarm ?? "";
            var icon = firstAnnunciated?.Icon;
            var status = firstAnnunciated?.State;

            return $@"
                {{
                    ""class"": [ ""ViewList"", ""Alarm"" ],
                    ""properties"": {{
                        ""id"": {list.Definition.Id},
                        ""name"": ""{list.Definition.Name}"",
                        ""isFavorite"": ""True"",
                        ""priority"": ""{priority}"",
                        ""moduleTagName"": ""{module}"",
                        ""primaryAlarm"": ""{primaryAlarm}"",
                        ""alarmIcon"":""{icon}"",
                        ""alarmState"":""{status}"",
                        ""activeCount"": {activeCount},
                        ""inactiveCount"": {inactiveCount},
                        ""suppressedCount"": {suppressedCount},
                        ""alarms"":[{BuildAlarmListItemsJson(list)}]
                    }}
                }}";
        }

        /// <summary>
        /// Writes the annunciated alarms first and the suppressed alarms after them, each as the
        /// same four-field object. Each loop separates its own items with commas, and the joining
        /// comma is added only when both groups are non-empty. Two annunciated alarms and one
        /// suppressed alarm give three objects and two commas, and an empty group adds no
        /// separator.
        /// </summary>
        private string BuildAlarmListItemsJson(CannedAlarmListDefinitionWithAlarms alarmList)
        {
            var jsonBuilder = new StringBuilder();
            for (var i = 0; i < alarmList.AnnunciatedAlarms.Count; i++)
            {
                var alarm = alarmList.AnnunciatedAlarms[i];
                jsonBuilder.AppendLine("{");
                jsonBuilder.AppendLine("\"alarmDescription\": \"" + alarm.Description + "\",");
                jsonBuilder.AppendLine("\"moduleDescription\": \"" + alarm.ModuleDescription + "\",");
                jsonBuilder.AppendLine("\"moduleTagName\": \"" + alarm.Module + "\",");
                jsonBuilder.AppendLine("\"primaryAlarm\": \"" + alarm.PrimaryAlarm + "\"");
                jsonBuilder.Append("}");

                if (i < alarmList.AnnunciatedAlarms.Count - 1)
                {
                    jsonBuilder.AppendLine(",");
                }
            }

            if (alarmList.AnnunciatedAlarms.Count > 0 && alarmList.SuppressedAlarms.Count > 0)
            {
                jsonBuilder.AppendLine(",");
            }

            for (var i = 0; i < alarmList.SuppressedAlarms.Count; i++)
            {
                var alarm = alarmList.SuppressedAlarms[i];
                jsonBuilder.AppendLine("{");
                jsonBuilder.AppendLine("\"alarmDescription\": \"" + alarm.Description + "\",");
                jsonBuilder.AppendLine("\"moduleDescription\": \"" + alarm.ModuleDescription + "\",");
                jsonBuilder.AppendLine("\"moduleTagName\": \"" + alarm.Module + "\",");
                jsonBuilder.AppendLine("\"primaryAlarm\": \"" + alarm.PrimaryAlarm + "\"");
                jsonBuilder.Append("}");

                if (i < alarmList.SuppressedAlarms.Count - 1)
                {
                    jsonBuilder.AppendLine(",");
                }
            }

            return jsonBuilder.ToString();
        }

        private bool IsActive(CannedSuppressedAlarmDefinition alarm) => alarm.State?.ToUpper().StartsWith("ACT") ?? false;

        /// <summary>
        /// An alarm is active when its State, upper-cased, starts with "ACT", so "Active" and
        /// "act-unack" match and "Inactive" does not. A null State counts as not active and lands
        /// in inactiveCount.
        /// </summary>
        private bool IsActive(CannedAnnunciatedAlarmDefinition alarm) => alarm.State?.ToUpper().StartsWith("ACT") ?? false;
    }
}

/*
 * Turns canned alarm list definitions into Siren-style JSON documents and saves each one, with its
 * timestamp placeholders, to the demo-data Realm store. GenerateAndSaveAlarmLists maps every
 * definition through GenerateAndSaveList. That method builds the list JSON from per-item builders,
 * annunciated items first and then suppressed ones. It then stores a CannedAlarmList that holds
 * the JSON plus one CannedTagTime for each placeholder tag embedded in the items. Each tag string
 * written into the JSON must match the Tag recorded beside it, or that placeholder has no time
 * modifier.
 */
using Velledex.DeltaVMobile.CannedData.Models;
using Velledex.DeltaVMobile.Utilities.Realm;
using Realms;
using Splat;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Velledex.DeltaVMobile.CannedData.JsonGenerators
{
    [DefaultRegistration]
    public class CannedAlarmListGenerator
    {
        /// <summary>
        /// Select is lazy, so nothing is built or saved until the caller enumerates the result, and
        /// each further enumeration creates the lists again.
        /// </summary>
        public Task<IEnumerable<CannedAlarmListDefinitionWithAlarms>> GenerateAndSaveAlarmLists(IEnumerable<CannedAlarmListDefinitionWithAlarms> definitions)
        {
            return Task.FromResult(definitions.Select(GenerateAndSaveList));
        }

        CannedAlarmListDefinitionWithAlarms GenerateAndSaveList(CannedAlarmListDefinitionWithAlarms definition)
        {

            // The store is resolved from the Splat locator on every call, not cached.
            var store = Locator.Current.GetService<DemoDataRealmStore>();

            string json = BuildAlarmListJson(definition);

            // The delegate fills in the new record that the store creates; the JSON is built
            // beforehand so the delegate only copies values.
            store.Create(delegate (CannedAlarmList list)
            {
                list.Id = definition.Definition.Id;
                list.Json = json;

                // For alarm Id 7 this adds Tag "#ANN_7_TIMESTAMP#" with Modifier TimeIn, matching
                // the annunciatedTimestamp placeholder written by
                // BuildAnnunciatedAlarmListItemJson.
                foreach (var alarm in definition.AnnunciatedAlarms)
                {
                    list.TagTimes.Add(new CannedTagTime
                    {
                        Tag = $"#ANN_{alarm.Id.ToString()}_TIMESTAMP#",
                        Modifier = alarm.TimeIn
                    });
                }

                // Same pairing for suppressed alarms: the "#SUP_{Id}_TIMESTAMP#" tag matches
                // suppressedTimestamp, and TimeSuppressed is its modifier.
                foreach (var alarm in definition.SuppressedAlarms)
                {
                    list.TagTimes.Add(new CannedTagTime
                    {
                        Tag = $"#SUP_{alarm.Id.ToString()}_TIMESTAMP#",
                        Modifier = alarm.TimeSuppressed
                    });
                }
            });

            return definition;
        }

        string BuildAlarmListJson(CannedAlarmListDefinitionWithAlarms alarmList)
        {
            var annunciatedListJson = alarmList.AnnunciatedAlarms.Select(BuildAnnunciatedAlarmListItemJson);
            var suppressedListJson = alarmList.SuppressedAlarms.Select(BuildSuppressedAlarmListItemJson);

            var allListJson = annunciatedListJson.Concat(suppressedListJson);

            // With no alarms at all, the join yields an empty string and entities becomes an empty
            // array.
            var allItemsJsonArray = string.Join(",", allListJson);

            // Values are interpolated as they are, with no JSON escaping. The timestamp uses
            // DateTime.Now formatted by the current culture.
            return $@"
            {{
                ""class"": [ ""AlarmList"" ],
                ""properties"": {{
                    ""id"": {alarmList.Definition.Id},
                    ""name"": ""{alarmList.Definition.Name}""
                }},
                ""entities"": [{allItemsJsonArray}],
                ""timestamp"": ""{DateTime.Now}""
            }}";

        }

        string BuildAnnunciatedAlarmListItemJson(CannedAnnunciatedAlarmDefinition alarm)
        {
            // The id and priorityInt are written unquoted as JSON numbers. The current DeltaV
            // timestamp stays a placeholder, and no tag time is recorded for it here.
            return $@"
            {{
                ""class"": [ ""AlarmListItem"", ""Annunciated"" ],
                ""properties"": {{
                    ""id"": {alarm.Id},
                    ""alarmDescription"": ""{alarm.Description}"",
                    ""funcClassification"" : ""{alarm.FunctionalClassification}"",
                    ""priority"": ""{alarm.Priority}"",
                    ""priorityInt"": {alarm.PriorityInt},
                    ""state"": ""{alarm.State}"",
                    ""icon"": ""{alarm.Icon}"",
                    ""overlay"": ""{alarm.Overlay}"",
                    ""color"": ""{alarm.Color}"",
                    ""moduleDescription"": ""{alarm.ModuleDescription}"",
                    ""moduleTagName"": ""{alarm.Module}"",
                    ""primaryAlarm"": ""{alarm.PrimaryAlarm}"",
                    ""annunciatedTimestamp"": ""#ANN_{alarm.Id}_TIMESTAMP#"",
                    ""currentDeltaVTimestamp"": ""##CURRENT_DELTAV_TIMESTAMP##"",
                    ""claimedBy"": ""{alarm.ClaimedBy}""
                }}
            }}";
        }

        string BuildSuppressedAlarmListItemJson(CannedSuppressedAlarmDefinition alarm)
        {
            // Unlike annunciated items, id is quoted here. IsShelved and IsOutOfService render as
            // the quoted strings "True" or "False".
            return $@"
            {{
                ""class"": [ ""AlarmListItem"", ""Suppressed"" ],
                ""properties"": {{
                    ""id"": ""{alarm.Id}"",
                    ""alarmDescription"": ""{alarm.Description}"",
                    ""funcClassification"" : ""{alarm.FunctionalClassification}"",
                    ""priority"": ""{alarm.Priority}"",
                    ""priorityInt"": {alarm.PriorityInt},
                    ""state"": ""{alarm.State}"",
                    ""icon"": ""{alarm.Icon}"",
                    ""overlay"": ""{alarm.Overlay}"",
                    ""color"": ""{alarm.Color}"",
                    ""moduleDescription"": ""{alarm.ModuleDescription}"",
                    ""moduleTagName"": ""{alarm.Module}"",
                    ""primaryAlarm"": ""{alarm.PrimaryAlarm}"",
                    ""suppressedTimestamp"": ""#SUP_{alarm.Id}_TIMESTAMP#"",
                    ""currentDeltaVTimestamp"": ""##CURRENT_DELTAV_TIMESTAMP##"",
                    ""isShelved"": ""{alarm.IsShelved}"",
                    ""isOutOfService"": ""{alarm.IsOutOfService}"",
                    ""claimedBy"": ""{alarm.ClaimedBy}""
                }}
            }}";
        }
    }
}

/*
 * Stores each canned suppressed-alarm definition as a CannedSuppressedAlarm record with its id,
 * suppression-time modifier, chart bounds, claimant and a Suppressed alarm JSON document.
 * GenerateAndSaveAlarms maps the definitions lazily through GenerateAndSaveAlarm, which resolves
 * the DemoDataRealmStore and fills the record in the Create callback. Records appear only as the
 * returned sequence is enumerated, once per enumeration. Unlike the annunciated alarm record, this
 * record stores no limit or scale value outside its JSON.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Velledex.DeltaVMobile.Utilities.Realm;
using Velledex.DeltaVMobile.CannedData.Models;
using Splat;
using System.Threading.Tasks;

namespace Velledex.DeltaVMobile.CannedData.JsonGenerators
{
    [DefaultRegistration]
    public class CannedSuppressedAlarmGenerator
    {
        public async Task<IEnumerable<CannedSuppressedAlarmDefinition>> GenerateAndSaveAlarms(IEnumerable<CannedSuppressedAlarmDefinition> definitions)
        {
            return await Task.FromResult(definitions.Select(GenerateAndSaveAlarm));
        }

        private CannedSuppressedAlarmDefinition GenerateAndSaveAlarm(CannedSuppressedAlarmDefinition definition)
        {
            Locator.Current.GetService<DemoDataRealmStore>()
                .Create<CannedSuppressedAlarm>(alarm =>
                {
                    alarm.Id = definition.Id;
                    alarm.Json = TranslateToJsonFormat(definition);
                    alarm.TimeSuppressedModifier = definition.TimeSuppressed;
                    // Absent chart bounds default to 0.0, so a definition with neither bound set
                    // gets a 0.0 to 0.0 range.
                    alarm.MinChartValue = definition.MinChartValue ?? 0.0;
                    alarm.MaxChartValue = definition.MaxChartValue ?? 0.0;
                    alarm.ClaimedBy = definition.ClaimedBy;
                    // ClaimedTime starts null even when ClaimedBy is set, which matches the null
                    // claimedTime in the JSON.
                    alarm.ClaimedTime = null;
                });

            return definition;
        }

        private string TranslateToJsonFormat(CannedSuppressedAlarmDefinition alarm)
        {
            // A degree sign is put in front of the unit, so "F" becomes "°F" and a null or empty
            // unit yields just "°". A char plus a string concatenates as text, not as a numeric
            // sum.
            var fullPrimaryUnit = '°' + alarm.PrimaryUnit;

            // The JSON carries suppression fields where the annunciated JSON has timing fields.
            // #SUPTIMESTAMP# stays a quoted literal token, and the shelved, out-of-service and
            // shelved-timer values are written as quoted strings. #DATAHISTORY# goes in bare
            // inside historyData's array, and the closing timestamp is DateTime.Now in
            // current-culture text.
            return
                $@"{{
                    ""class"": [ ""Alarm"", ""Suppressed"" ],
                    ""properties"": {{
                        ""id"": {alarm.Id},
                        ""priority"": ""{alarm.Priority}"",
                        ""priorityInt"": {alarm.PriorityInt},
                        ""state"": ""{alarm.State}"",
                        ""icon"": ""{alarm.Icon}"",
                        ""overlay"": ""{alarm.Overlay}"",
                        ""color"": ""{alarm.Color}"",
                        ""alarmDescription"": ""{alarm.Description}"",
                        ""moduleDescription"": ""{alarm.ModuleDescription}"",
                        ""moduleTagName"": ""{alarm.Module}"",
                        ""primaryAlarm"": ""{alarm.PrimaryAlarm}"",
                        ""funcClassification"": ""{alarm.FunctionalClassification}"",
                        ""primaryRole"": ""{alarm.PrimaryRole}"",
                        ""primaryUnit"": ""{fullPrimaryUnit}"",
                        ""primaryDecimalPoint"": 1,
                        ""primaryHiScaleValue"": {alarm.PrimaryHiScaleValue},
                        ""primaryLoScaleValue"": {alarm.PrimaryLoScaleValue},
                        ""primaryLimitValue"": {alarm.PrimaryLimitValue},
                        ""consequenceOfInaction"": ""{alarm.ConsequenceOfInaction}"",
                        ""recommendedAction"": ""{alarm.RecommendedAction}"",
                        ""suppressedTimestamp"": ""#SUPTIMESTAMP#"",
                        ""isShelved"": ""{alarm.IsShelved}"",
                        ""isOutOfService"": ""{alarm.IsOutOfService}"",
                        ""timeToUnshelved"": ""{alarm.ShelvedTimer}"",
                        ""suppressionReason"": ""{alarm.SuppressionReason}"",
                        ""claimedBy"": ""{alarm.ClaimedBy}"",
                        ""claimedTime"": null,
                        ""canUnclaim"": false
                    }},
                    ""entities"": [{{
                        ""class"": [ ""Parameter"" ],
                        ""properties"": {{
                            ""historyData"": [ {"#DATAHISTORY#"} ]
                        }}
                    }}],
                    ""timestamp"":""{DateTime.Now}""
                }}";
        }
    }
}

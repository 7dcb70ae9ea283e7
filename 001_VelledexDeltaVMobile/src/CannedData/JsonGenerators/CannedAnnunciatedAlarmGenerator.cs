/*
 * Turns each canned annunciated-alarm definition into a stored demo record.
 * GenerateAndSaveAlarmsAsync maps the definitions through GenerateAndSaveAlarm, which resolves the
 * DemoDataRealmStore from Splat's Locator, creates a CannedAnnunciatedAlarm and fills it with
 * scalar fields plus a JSON document built by TranslateToJsonFormat. The JSON keeps the tokens
 * #ANNTIMESTAMP#, #CURRENTTIMESTAMP# and #DATAHISTORY# as literal text, and nothing here replaces
 * them. Each definition is returned unchanged, so callers get back the sequence they passed in.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;
using Velledex.DeltaVMobile.CannedData.Models;
using Velledex.DeltaVMobile.Utilities.Realm;
using Splat;

namespace Velledex.DeltaVMobile.CannedData.JsonGenerators
{
    [DefaultRegistration]
    public class CannedAnnunciatedAlarmGenerator
    {
        public async Task<IEnumerable<CannedAnnunciatedAlarmDefinition>> GenerateAndSaveAlarmsAsync(IEnumerable<CannedAnnunciatedAlarmDefinition> definitions)
        {
            // Select is lazy and Task.FromResult wraps the unevaluated sequence, so no record
            // exists when the task completes. Each definition is saved only as the caller
            // enumerates the result, and every further enumeration runs the Create calls again.
            return await Task.FromResult(definitions.Select(GenerateAndSaveAlarm));
        }

        private CannedAnnunciatedAlarmDefinition GenerateAndSaveAlarm(CannedAnnunciatedAlarmDefinition definition)
        {
            // The store is looked up again for every definition, and Create runs the lambda to
            // populate the new CannedAnnunciatedAlarm.
            Locator.Current.GetService<DemoDataRealmStore>()
                .Create<CannedAnnunciatedAlarm>(alarm =>
                {
                    alarm.Id = definition.Id;
                    alarm.Json = TranslateToJsonFormat(definition);
                    alarm.TimeInModifier = definition.TimeIn;
                    // Missing chart bounds become 0.0, so a definition with neither bound set
                    // stores a 0.0 to 0.0 range.
                    alarm.MinChartValue = definition.MinChartValue ?? 0.0;
                    alarm.MaxChartValue = definition.MaxChartValue ?? 0.0;
                    alarm.Limit = definition.PrimaryLimitValue;
                    alarm.MaxScaleValue = definition.PrimaryHiScaleValue;
                    alarm.ClaimedBy = definition.ClaimedBy;
                    // ClaimedTime is cleared even when ClaimedBy names a claimant, which matches
                    // the null claimedTime written into the JSON.
                    alarm.ClaimedTime = null;
                });

            return definition;
        }

        /// <summary>
        /// Builds the JSON by string interpolation. Quoted properties receive the definition's text
        /// exactly as it is, while id, priorityInt and the scale and limit values go in unquoted.
        /// primaryDecimalPoint, claimedTime and canUnclaim are fixed at 1, null and false. The
        /// {"#DATAHISTORY#"} hole puts the bare token unquoted inside historyData's array. The
        /// closing timestamp is DateTime.Now, formatted with the current culture when the JSON is
        /// built.
        /// </summary>
        private string TranslateToJsonFormat(CannedAnnunciatedAlarmDefinition alarm)
        {
            return
                $@"{{
                    ""class"": [ ""Alarm"", ""Annunciated"" ],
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
                        ""annunciatedTimestamp"":""#ANNTIMESTAMP#"",
                        ""currentDeltaVTimestamp"": ""#CURRENTTIMESTAMP#"",
                        ""primaryRole"": ""{alarm.PrimaryRole}"",
                        ""primaryUnit"": ""{alarm.PrimaryUnit}"",
                        ""primaryDecimalPoint"": 1,
                        ""primaryHiScaleValue"": {alarm.PrimaryHiScaleValue},
                        ""primaryLoScaleValue"": {alarm.PrimaryLoScaleValue},
                        ""primaryLimitValue"": {alarm.PrimaryLimitValue},
                        ""consequenceOfInaction"": ""{alarm.ConsequenceOfInaction}"",
                        ""timeToRespondText"": ""{alarm.TimeToRespondText}"",
                        ""recommendedAction"": ""{alarm.RecommendedAction}"",
                        ""timeToRespond"": ""{alarm.TimeToRespond}"",
                        ""claimedBy"":  ""{alarm.ClaimedBy}"",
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

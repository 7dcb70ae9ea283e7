/*
 * Acts as an offline data service that answers every request from canned JSON stored in a local
 * Realm store rather than from a server. Each call opens a short query on the store, fills
 * placeholder tokens in the stored JSON with times offset from Config.DemoStartTime, random values
 * or the current time, and parses the result into ApiData. Detail calls then attach
 * minute-by-minute history taken from CannedHistoryDataService, which the GrabRoleData family
 * rotates to start at the requested minute, thins and re-dates onto today or earlier days. The
 * alarm helpers join a normal series and a forced-high series at the alarm's start. Claim and
 * unclaim calls replace a stored record with a copy carrying new claim fields, so later detail
 * calls report the claim.
 */
using Velledex.DeltaVMobile.CannedData;
using Velledex.DeltaVMobile.CannedData.Models;
using Velledex.DeltaVMobile.Models;
using MvvmHelpers;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Splat;
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Velledex.DeltaVMobile.Utilities.Realm;
using System.Linq;
using System.Collections.Generic;
using static Velledex.DeltaVMobile.Models.AzureRelayModel;

namespace Velledex.DeltaVMobile.Infrastructure
{
    public class CannedDataService : IDataService
    {
        /// <summary>
        /// Placeholder inside stored role and alarm JSON; the detail builders replace it with a
        /// serialized default CannedDataPoint so the text parses, and history is attached
        /// afterwards as real arrays.
        /// </summary>
        public const string HistoryToken = "#DATAHISTORY#";
        public const int DefaultHistoryTimeFrame = 6;

        /// <summary>
        /// Opened with BeginQuery inside a using block in every method that reads stored JSON; the
        /// claim methods call Create and Delete on it while that query is still open.
        /// </summary>
        private readonly DemoDataRealmStore _store;

        /// <summary>
        /// A single instance serves every random value, so the values drawn one after another in
        /// one call continue the same sequence rather than starting fresh generators.
        /// </summary>
        private Random Rand { get; } = new Random();
        private DateTime[] LastHistoryDataDt { get; } = new DateTime[3];
        private Config Config { get; }
        private CannedHistoryDataService HistoryDataService { get; }

        /// <summary>
        /// All three dependencies come from Splat's Locator.Current, so they must be registered
        /// before this service is constructed; nothing here checks them for null.
        /// </summary>
        public CannedDataService()
        {
            Config = Locator.Current.GetService<Config>();
            _store = Locator.Current.GetService<DemoDataRealmStore>();
            HistoryDataService = Locator.Current.GetService<CannedHistoryDataService>();
        }

        /// <summary>
        /// Builds a fixed three-item watch list from an interpolated verbatim string. Each item's
        /// value is a random number within its own range, rounded to two places, and its trendTail
        /// is a 20-point array drawn from the same range. The timestamp argument is not read, and
        /// the nested JSON is parsed on every call, so each call returns new random values.
        /// </summary>
        public async Task<ApiData> GetActiveCustomNotificationList(DateTime? timestamp = null)
        {
            // Inside this $@ string, doubled braces produce literal braces and doubled quotes
            // produce literal quotes; only single-brace holes are evaluated. For example, a draw
            // of 0.5873 between 0.55 and 0.63 is rounded to 0.59 and written as the quoted string
            // "0.59" in the current culture's number format.
            return JsonConvert.DeserializeObject<ApiData>($@"
{{
   ""class"":[
      ""WatchList""
   ],
   ""properties"":{{
   }},
   ""entities"":[
      {{
         ""class"":[
            ""WatchListItem""
         ],
         ""properties"":{{
            ""id"":2,
            ""index"":2,
            ""status"":""Good"",
            ""name"":""O2 Control"",
            ""tagName"":""AIC-10-401"",
            ""units"":""%"",
            ""decimalPoint"": 1,
            ""value"":""{Math.Round(RandomDouble(0.55, 0.63), 2)}"",
            ""quality"":""Unknown"",
            ""timestamp"":""0001-01-01T00:00:00Z"",
            ""hasActiveAlarm"":false,
            ""hasActiveCustomNotification"":true,
            ""alarmState"":null,
            ""alarmIcon"":null,
            ""trendQuality"":null,
            ""trendTail"":{GetWatchlistTrendTailData(0.55, 0.63)}
         }}
      }},
      {{
         ""class"":[
            ""WatchListItem""
         ],
         ""properties"":{{
            ""id"":3,
            ""index"":3,
            ""status"":""Good"",
            ""name"":""Drum Level"",
            ""tagName"":""LIC-10-501"",
            ""units"":""in"",
            ""decimalPoint"": 1,
            ""value"":""{Math.Round(RandomDouble(-1.54, -1.19), 2)}"",
            ""quality"":""Unknown"",
            ""timestamp"":""0001-01-01T00:00:00Z"",
            ""hasActiveAlarm"":false,
            ""hasActiveCustomNotification"":true,
            ""alarmState"":null,
            ""alarmIcon"":null,
            ""trendQuality"":null,
            ""trendTail"":{GetWatchlistTrendTailData(-1.54, -1.19)}
         }}
      }},
      {{
         ""class"":[
            ""WatchListItem""
         ],
         ""properties"":{{
            ""id"":7,
            ""index"":7,
            ""status"":""Good"",
            ""name"":""Air Flow"",
            ""tagName"":""FIC-10-301"",
            ""units"":""%"",
            ""decimalPoint"": 1,
            ""value"":""{Math.Round(RandomDouble(65.12, 67.88), 2)}"",
            ""quality"":""Unknown"",
            ""timestamp"":""0001-01-01T00:00:00Z"",
            ""hasActiveAlarm"":false,
            ""hasActiveCustomNotification"":true,
            ""alarmState"":null,
            ""alarmIcon"":null,
            ""trendQuality"":null,
            ""trendTail"":{GetWatchlistTrendTailData(65.12, 67.88)}
         }}
      }}
   ],
   ""timestamp"":""2018-06-15T15:48:49.4724332Z""
}}");
        }

        /// <summary>
        /// Returns the home lists from the one CannedHomeList row; Single throws if the store holds
        /// none or more than one. The includeChildrenMetaData flag has no effect.
        /// </summary>
        public Task<ApiData> HomeLists(bool includeChildrenMetaData = false)
        {
            ApiData homeLists;
            using (var db = _store.BeginQuery())
            {
                // The Json text is read and parsed while the query is still open, and only the
                // parsed ApiData leaves the using block.
                homeLists = JsonConvert.DeserializeObject<ApiData>(db.All<CannedHomeList>().Single().Json);
            }

            return Task.FromResult(homeLists);
        }
        public Task<ApiData> GetWatchList(string watchListId, DateTime? lastPollTime = null)
        {
            // The list id arrives as a string and must be numeric; Convert.ToInt32 throws on other
            // text, and on null it returns 0, which then has to match a stored list.
            int id = Convert.ToInt32(watchListId);

            ApiData watchListRequest;
            using (var db = _store.BeginQuery())
            {
                var watchList = db.All<CannedWatchList>().Single(x => x.Id == id);
                // This query is deferred, so it is evaluated again by every Single call in the
                // loop below, each time while the store is still open.
                var parameterList = db.All<CannedParameterDetail>().Where(x => x.ListId == id);
                watchListRequest = JsonConvert.DeserializeObject<ApiData>(watchList.Json);

                // Every entity of the stored list must have an "id" property that matches exactly
                // one CannedParameterDetail of this list, or Single throws.
                foreach (var parameter in watchListRequest.Entities)
                {
                    int detailId = Convert.ToInt32(parameter.Properties["id"]);
                    var parameterDetail = parameterList.Single(x => x.Id == detailId);
                    // Without a lastPollTime, the tail holds 20 points covering the last 100
                    // seconds; with one, it holds a single fresh point, as a poll update.
                    JArray trendTail = GetWatchlistTrendTailData(parameterDetail.MinLineValue, parameterDetail.MaxLineValue, lastPollTime);

                    parameter.Properties["trendTail"] = trendTail;

                    // The flag is stored as the text "true" or "false", depending only on whether
                    // any notification row points at this detail; the ordering and the list are
                    // only used for the count.
                    if (db.All<CannedParameterDetailNotification>().Where(x => x.DetailId == detailId).OrderBy(x => x.Order).ToList().Count > 0)
                    {
                        parameter.Properties["hasActiveCustomNotification"] = "true";
                    }
                    else
                    {
                        parameter.Properties["hasActiveCustomNotification"] = "false";
                    }

                    // On a poll, the displayed value follows the new tail point. Example: a stored
                    // value "0.6" and a tail value of 0.5873 become "0.59" under "F", which uses
                    // the culture's default number of decimals. Values that do not parse as
                    // numbers, such as status text, are left as they are.
                    if (lastPollTime.HasValue == true)
                    {
                        double number;
                        // The tail value was written as a quoted string in
                        // GetWatchlistTrendTailData, so this holds a string and Convert.ToDecimal
                        // parses it with the current culture.
                        object value = (trendTail[0]["value"] as JValue).Value;

                        string valueText = parameter.Properties["value"].ToString();
                        if (double.TryParse(valueText, out number))
                        {
                            valueText = Convert.ToDecimal(value).ToString("F");
                        }

                        parameter.Properties["value"] = valueText;
                    }

                    // The detail with id 6 is given a fixed active alarm state on every call,
                    // whether or not it is a poll.
                    if (detailId == 6)
                    {
                        parameter.Properties["hasActiveAlarm"] = "true";
                        parameter.Properties["alarmIcon"] = "Circle05";
                        parameter.Properties["alarmState"] = "ACTUNACK";

                        double reservoirPressureValue = 0;
                        string reservoirPressure = parameter.Properties["value"].ToString(); ;

                        // As with the poll update, a replacement value between 121 and 140 is only
                        // written when the current value is numeric; this also overrides the poll
                        // value set above.
                        if (double.TryParse(reservoirPressure, out reservoirPressureValue))
                        {
                            reservoirPressure = Convert.ToDecimal(RandomDouble(121, 140)).ToString("F");
                        }

                        parameter.Properties["value"] = reservoirPressure;
                    }
                }
            }

            return Task.FromResult(watchListRequest);
        }
        /// <summary>
        /// Builds parameter details by splicing text into the stored template: the role JSONs go
        /// into #DATAROLES#, the alarms from GetAlarmText go into #ALARMS#, and the notification
        /// JSONs go into #CUSTOMNOTIFICATIONS#; the whole text is then parsed once. When a history
        /// time frame is given, each entity then receives historyData and a rounded value. Ids 6
        /// and 11 follow their own rules, and ids 12 to 16 get fixed text values.
        /// </summary>
        public Task<ApiData> GetParameterDetails(int parameterId, HistoryTimeFrame historyTimeFrame, DateTime? lastPollTime = null)
        {
            ApiData paramDetailRequests;
            using (var db = _store.BeginQuery())
            {
                var paramDetail = db.All<CannedParameterDetail>().Single(x => x.Id == parameterId);
                // Roles are ordered by Order because the entity at position i later takes its
                // history from the role at position i.
                var paramDetailRoleList = db.All<CannedParameterDetailRole>().Where(x => x.DetailId == parameterId).OrderBy(x => x.Order).ToList();
                var paramDetailRoles = paramDetailRoleList
                    .Select((CannedParameterDetailRole role) =>
                    {
                        // #VALUE# becomes 0.00 and the history token becomes an empty data point,
                        // so the role JSON parses; both are replaced later when history is
                        // attached.
                        return role.Json.Replace("#VALUE#", "0.00")
                                        .Replace(HistoryToken, JsonConvert.SerializeObject(new CannedDataPoint()));
                    });

                // Roles are joined with commas only, so the template has to supply the surrounding
                // array brackets; with no roles, the token becomes empty.
                string rolesJson = string.Join(",", paramDetailRoles);
                string completeJson = paramDetail.Json.Replace("#DATAROLES#", rolesJson);
                // GetAlarmText's result starts with a comma, so #ALARMS# must follow another
                // property in the template; for other parameters it returns an empty string and
                // the token disappears.
                completeJson = completeJson.Replace("#ALARMS#", GetAlarmText(completeJson));

                var paramDetailCustomNotifications = db.All<CannedParameterDetailNotification>().Where(x => x.DetailId == parameterId).OrderBy(x => x.Order).ToList();
                completeJson = completeJson.Replace("#CUSTOMNOTIFICATIONS#", string.Join(",", paramDetailCustomNotifications.Select(s => s.Json).ToArray()));

                paramDetailRequests = JsonConvert.DeserializeObject<ApiData>(completeJson);

                // With a null time frame, the parsed template is returned with its placeholder
                // values and empty data points.
                if (historyTimeFrame != null)
                {
                    // Parameter 6 shows an active alarm: entities 0 and 1 combine a normal series
                    // with a forced-high series at the alarm's start, using series index 0 and 1.
                    if (parameterId == 6)
                    {
                        //For forced high parameter details, entities 1 and 2 properties (airflow and furance pressure respectively) need to be modified to have forced high streamData  
                        for (int i = 0; i < 2; i++)
                        {
                            DateTime maxDate = DateTime.UtcNow;
                            // The time frame's Value is used as a number of hours; for example, 6
                            // at 14:30 UTC gives a window from 08:30 to 14:30.
                            DateTime minDate = maxDate.AddHours(-historyTimeFrame.Value);
                            // This is the same 16 min 49 s offset before DemoStartTime that
                            // GetAlarmText gives the HI alarm, so the chart's forced-high section
                            // starts when that alarm was raised.
                            DateTime alarmStartTime = this.Config.DemoStartTime.Subtract(TimeSpan.Parse("0:16:49"));

                            Tuple<JArray, double> roleData = GrabDataPointsForParameterWithActiveAnnAlarm(
                                                                            alarmStartTime,
                                                                            minDate,
                                                                            maxDate,
                                                                            i,
                                                                            i);

                            // The value is taken from the last point of the joined series, which
                            // comes from the forced-high half whenever the alarm started inside
                            // the window.
                            paramDetailRequests.Entities[i].Properties["historyData"] = roleData.Item1;
                            // Math.Round with no mode rounds to the nearest whole number, with
                            // ties going to the even number: 67.6 becomes 68, and 66.5 becomes 66.
                            paramDetailRequests.Entities[i].Properties["value"] = Math.Round(roleData.Item2);
                        }

                        //For forced high parameter details, entity 3 properties (furnance air demand) need to be modified to have forced high streamData
                        int index = paramDetailRoleList[2].Id - 1;
                        // Role ids start at 1 and the stored series list starts at 0, so a role
                        // with Id 3 reads ParameterRoleHistoryData[2]. Parameter 6 therefore needs
                        // at least three roles. This call keeps every minute instead of thinning.
                        var roleData3 = GrabRoleDataUnfiltered(
                            historyTimeFrame,
                            HistoryDataService.ParameterRoleHistoryData[index]);

                        paramDetailRequests.Entities[2].Properties["historyData"] = roleData3.Item1;
                        paramDetailRequests.Entities[2].Properties["value"] = Math.Round(roleData3.Item2);

                    }
                    else if (parameterId == 11)
                    {
                        //For suppressed alarm parameter details, entity 1 need to be modified to have suppressed alarm streamData  
                        var roleData = GrabRoleData(
                            historyTimeFrame,
                            HistoryDataService.SupAlarmHistoryData);

                        // Only entity 0 gets the suppressed-alarm history; any other entities keep
                        // their template placeholders.
                        paramDetailRequests.Entities[0].Properties["historyData"] = roleData.Item1;
                        paramDetailRequests.Entities[0].Properties["value"] = Math.Round(roleData.Item2);
                    }
                    else
                    {
                        // This requires at least as many ordered roles as there are entities,
                        // because role i supplies the series for entity i.
                        for (int i = 0; i < paramDetailRequests.Entities.Count; i++)
                        {
                            var roleData = GrabRoleData(
                            historyTimeFrame,
                            HistoryDataService.ParameterRoleHistoryData[paramDetailRoleList[i].Id - 1]);

                            paramDetailRequests.Entities[i].Properties["historyData"] = roleData.Item1;
                            paramDetailRequests.Entities[i].Properties["value"] = Math.Round(roleData.Item2);
                        }
                    }

                    // These run after history is attached, so for ids 12 to 16 entity 0 shows
                    // fixed text instead of the rounded number; the step is skipped when no time
                    // frame is given.
                    if (parameterId == 12)
                    {
                        paramDetailRequests.Entities[0].Properties["value"] = "OP_BRX";
                    }
                    else if (parameterId == 13)
                    {
                        paramDetailRequests.Entities[0].Properties["value"] = "UP_BRX";
                    }
                    else if (parameterId == 14)
                    {
                        paramDetailRequests.Entities[0].Properties["value"] = "PR_BRX";
                    }
                    else if (parameterId == 15)
                    {
                        paramDetailRequests.Entities[0].Properties["value"] = "Batch123";
                    }
                    else if (parameterId == 16)
                    {
                        paramDetailRequests.Entities[0].Properties["value"] = "Running";
                    }
                }
            }

            return Task.FromResult(paramDetailRequests);
        }
        /// <summary>
        /// Looks up a custom notification and wraps its stored JSON into an object with a class and
        /// a properties section. It returns a completed null result when the id is unknown, and
        /// adds the claim fields when the stored record has been claimed.
        /// </summary>
        public Task<ApiData> GetCustomNotificationDetails(int customNotificationId)
        {
            ApiData globalNotificationRequest;
            string claimedBy = null;
            string claimedTime = null;

            using (var db = _store.BeginQuery())
            {
                var alarm = db.All<CannedParameterDetailNotification>().SingleOrDefault(x => x.Id == customNotificationId);
                if (alarm == null) return Task.FromResult<ApiData>(null);

                // The claim fields are copied into locals while the query is open, because they
                // are used after the using block has closed the store.
                if (alarm.ClaimedBy != null && alarm.ClaimedTime != null)
                {
                    claimedBy = alarm.ClaimedBy;
                    claimedTime = alarm.ClaimedTime;
                }

                string notificationJson = alarm.Json;
                string propertyString = @"
                    ""class"": [""activeCustomNotifications""],
                    ""properties"": {";

                // The stored JSON holds just the property list. Example: {"title":"x"} becomes {
                // "class":[…], "properties": {"title":"x"} }, where the original closing brace
                // closes properties and the appended brace closes the outer object. Text of two
                // characters or fewer, such as {}, is parsed unchanged.
                if (notificationJson.Length > 2)
                {
                    notificationJson = notificationJson.Substring(0, 1) + propertyString + notificationJson.Substring(1) + "}";
                }

                globalNotificationRequest = JsonConvert.DeserializeObject<ApiData>(notificationJson);
            }

            // A claim is reported only when both the name and the time were stored, and once
            // reported it can also be undone.
            if (claimedBy != null && claimedTime != null)
            {
                globalNotificationRequest.Properties["claimedBy"] = claimedBy;
                globalNotificationRequest.Properties["claimedTime"] = claimedTime;
                globalNotificationRequest.Properties["canUnclaim"] = true;
            }

            return Task.FromResult(globalNotificationRequest);
        }
        /// <summary>
        /// Returns the JSON fragment for #ALARMS#, chosen by a plain substring test against the
        /// whole assembled template, so a matching name anywhere in the text selects that set.
        /// Timestamps are written with DateTime.ToString() in the current culture, and the
        /// current-time field uses UtcNow. For other parameters it returns an empty string.
        /// </summary>
        private string GetAlarmText(string json)
        {
            string alarmText = "";
            string currentTimeText = DateTime.UtcNow.ToString();

            if (json.Contains("Fuel Flow"))//Orange alarm on Fuel Flow
            {
                // The leading comma lets the fragment follow the previous property in the
                // template.
                alarmText = @",
                    ""alarms"": [";
                // The first alarm is HI_HI, raised 7 min 18 s before DemoStartTime; the second, HI
                // at 16 min 49 s before, is set later in the list with no comma after it, so the
                // array stays valid.
                alarmText += 
                    @"{
                        ""state"": ""ACTUNACK"",
                        ""icon"": ""Circle05"",
                        ""overlay"": null,
                        ""color"": null,
                        ""alarm"": ""HI_HI"",
                        ""annunciatedTimestamp"": """ + Config.DemoStartTime.Subtract(TimeSpan.Parse("0:07:18")) + @""",
                        ""currentDeltaVTime"": """ + currentTimeText + @"""
                    },";
                alarmText +=
                    @"{
                        ""state"": ""ACTACK"",
                        ""icon"": ""Triangle03"",
                        ""overlay"": null,
                        ""color"": null,
                        ""alarm"": ""HI"",
                        ""annunciatedTimestamp"": """ + Config.DemoStartTime.Subtract(TimeSpan.Parse("0:16:49")) + @""",
                        ""currentDeltaVTime"": """ + currentTimeText + @"""
                    }";
                alarmText += @"]";
            }
            else if (json.Contains("Boiler Feedwater Inlet Temp"))//Suppressed Alarm on Boiler Feedwater Inlet Temp
            {
                // The suppressed alarm has a single entry carrying a Shelved overlay, raised 44
                // min 44 s before DemoStartTime.
                alarmText = @",
                    ""alarms"": [";
                alarmText +=
                    @"{
                        ""state"": ""INACTUNACK"",
                        ""icon"": ""Circle05"",
                        ""overlay"": ""Shelved"",
                        ""color"": null,
                        ""alarm"": ""HI_HI"",
                        ""annunciatedTimestamp"": """ + Config.DemoStartTime.Subtract(TimeSpan.Parse("0:44:44")) + @""",
                        ""currentDeltaVTime"": """ + currentTimeText + @"""
                    }";
                alarmText += @"]";
            }

            return alarmText;
        }
        /// <summary>
        /// Returns a stored alarm list with its time tokens resolved against DemoStartTime. Each
        /// entity's claimedBy is then taken from the annunciated or suppressed alarm record with
        /// the same id, so claims made through ClaimAlarm appear in the list.
        /// </summary>
        public Task<ApiData> GetAlarmList(int alarmListId)
        {
            ApiData annunciatedAlarmListResult;
            using (var db = _store.BeginQuery())
            {
                var alarmList = db.All<CannedAlarmList>().Single(x => x.Id == alarmListId);
                var tempJson = alarmList.Json;

                for (int i = 0; i < alarmList.TagTimes.Count(); i++)
                {
                    var tagTime = alarmList.TagTimes[i];
                    // Each modifier is a TimeSpan text: "0:07:18" gives DemoStartTime minus 7 min
                    // 18 s, written in current-culture format in place of the tag.
                    var timeStamp = Config.DemoStartTime.Subtract(TimeSpan.Parse(tagTime.Modifier));
                    tempJson = tempJson.Replace(tagTime.Tag, timeStamp.ToString());

                    string currentTimeText = DateTime.UtcNow.ToString();
                    // After the first pass, no current-time token remains, so later passes change
                    // nothing; if TagTimes is empty, the token stays in the JSON as it is.
                    tempJson = tempJson.Replace("##CURRENT_DELTAV_TIMESTAMP##", currentTimeText);
                }

                annunciatedAlarmListResult = JsonConvert.DeserializeObject<ApiData>(tempJson);

                if (annunciatedAlarmListResult != null && annunciatedAlarmListResult.Entities != null)
                {
                    foreach (ApiEntity entity in annunciatedAlarmListResult.Entities)
                    {
                        var entityProperties = entity.Properties;
                        if (entityProperties != null)
                        {
                            if (entityProperties.ContainsKey("id"))
                            {
                                var alarmId = Convert.ToInt32(entityProperties["id"]);
                                var claimedBy = string.Empty;
                                // SingleOrDefault returns null when no record has the id, and
                                // throws if more than one record shares it.
                                var annAlarm = db.All<CannedAnnunciatedAlarm>().SingleOrDefault(x => x.Id == alarmId);
                                var supAlarm = db.All<CannedSuppressedAlarm>().SingleOrDefault(x => x.Id == alarmId);

                                if (annAlarm != null)
                                {
                                    claimedBy = annAlarm.ClaimedBy;
                                }

                                // The suppressed record is checked second, so its claim wins when
                                // both kinds exist with the same id; with neither, the claim
                                // becomes an empty string.
                                if (supAlarm != null)
                                {
                                    claimedBy = supAlarm.ClaimedBy;
                                }

                                // The claim is only written over a claimedBy key that the stored
                                // JSON already has; entities without that key receive none.
                                if ((Convert.ToInt32(entityProperties["id"]) == alarmId) && (entityProperties.ContainsKey("claimedBy")))
                                {
                                    entityProperties["claimedBy"] = claimedBy;
                                }
                            }
                        }
                    }
                }
            }

            return Task.FromResult<ApiData>(annunciatedAlarmListResult);
        }
        /// <summary>
        /// Builds annunciated alarm details from the stored JSON, with its annunciation and current
        /// time written in ISO 8601 ("O") format. Ids 4 and 5 lose their entities, ids 2 and 5 get
        /// a fixed claim, and a stored claim overrides both. Ids above 3 are returned without
        /// history. Otherwise entity 0 receives a chart series for the last dataTimeFrame hours, in
        /// which the alarm's stretch shows forced-high values.
        /// </summary>
        public Task<ApiData> GetAnnunciatedAlarmDetails(int alarmId, HistoryTimeFrame dataTimeFrame, DateTime? lastPollTime = null)
        {
            var alarmJson = "";
            string claimedBy = null;
            string claimedTime = null;
            CannedAnnunciatedAlarm alarmDetails;
            DateTime annAlarmTimestamp;
            ApiData annunciatedAlarmDetailsResult;
            using (var db = _store.BeginQuery())
            {
                alarmDetails = db.All<CannedAnnunciatedAlarm>().Single(x => x.Id == alarmId);

                if (alarmDetails.ClaimedBy != null && alarmDetails.ClaimedTime != null)
                {
                    claimedBy = alarmDetails.ClaimedBy;
                    claimedTime = alarmDetails.ClaimedTime;
                }

                // TimeInModifier is parsed as a TimeSpan and taken off DemoStartTime; for example,
                // "0:16:49" puts the annunciation 16 min 49 s earlier.
                annAlarmTimestamp = Config.DemoStartTime.Subtract(TimeSpan.Parse(alarmDetails.TimeInModifier));
                DateTime currentTimestamp = DateTime.UtcNow;
                alarmJson = alarmDetails.Json.Replace(HistoryToken, JsonConvert.SerializeObject(new CannedDataPoint()))
                                        .Replace("#ANNTIMESTAMP#", $"{annAlarmTimestamp:O}")
                                        .Replace("#CURRENTTIMESTAMP#", $"{currentTimestamp:O}");

            }

            annunciatedAlarmDetailsResult = JsonConvert.DeserializeObject<ApiData>(alarmJson);

            if (alarmId == 4 || alarmId == 5)
            {
                // Clearing the entities is the reason these ids must not reach the Entities[0]
                // assignment below; the alarmId > 3 return prevents that.
                annunciatedAlarmDetailsResult.Entities.Clear();
            }

            // The fixed claimant times are 7 and 8 minutes before DemoStartTime; the later block
            // replaces them if the store holds a claim of its own.
            if (alarmId == 2)
            {
                annunciatedAlarmDetailsResult.Properties["claimedBy"] = "Jordan Reyes";
                annunciatedAlarmDetailsResult.Properties["claimedTime"] = Config.DemoStartTime.Subtract(TimeSpan.FromMinutes(7));
            }
            else if (alarmId == 5)
            {
                annunciatedAlarmDetailsResult.Properties["claimedBy"] = "Casey Morgan";
                annunciatedAlarmDetailsResult.Properties["claimedTime"] = Config.DemoStartTime.Subtract(TimeSpan.FromMinutes(8));
            }

            if (claimedBy != null && claimedTime != null)
            {
                annunciatedAlarmDetailsResult.Properties["claimedBy"] = claimedBy;
                annunciatedAlarmDetailsResult.Properties["claimedTime"] = claimedTime;
                annunciatedAlarmDetailsResult.Properties["canUnclaim"] = true;
            }

            if (alarmId > 3)//Don't replace with history data for these alarms (alarmid of 1 and 3 are the need history data versions), just return the result as is
            {
                return Task.FromResult(annunciatedAlarmDetailsResult);
            }

            DateTime maxDate = DateTime.UtcNow; //maxDate to max limit of graph after (Max Connect - Chart Minimize)
            // dataTimeFrame is only dereferenced here, so a null time frame works for ids above 3
            // and throws for the others.
            DateTime minDate = maxDate.AddHours(-dataTimeFrame.Value); //minDate to min limit of graph after (Max Connect - Chart Minimize)
            JArray annAlarmHistoryData = null;

            if (alarmId == 3)
            {
                // Alarm 3 is shown as inactive and lasts exactly 4 minutes after annunciation; its
                // series index is 2.
                DateTime alarmEndsTime = annAlarmTimestamp.AddMinutes(4);
                annAlarmHistoryData = GrabDataPointsForInactiveAnnAlarm(annAlarmTimestamp, alarmEndsTime, minDate, maxDate, 2);
            }
            else
            {
                int index = alarmId - 1;//since active alarms will only be on Air Flow, Furnace Pressure, and Furnace Temp
                // Alarm ids 1 and 2 map to series 0 and 1 in both the normal and the forced-high
                // history lists.
                annAlarmHistoryData = GrabDataPointsForActiveAnnAlarm(annAlarmTimestamp, minDate, maxDate, index);
            }
            annunciatedAlarmDetailsResult.Entities[0].Properties["historyData"] = annAlarmHistoryData;
            return Task.FromResult(annunciatedAlarmDetailsResult);
        }
        /// <summary>
        /// Same as GetAnnunciatedAlarmDetails, but for an explicit range. Both bounds must be
        /// supplied: casting a null DateTime? throws InvalidOperationException. Values of
        /// Unspecified kind are treated as local time by ToUniversalTime. The current-time token
        /// receives the range end.
        /// </summary>
        public Task<ApiData> GetAnnunciatedAlarmDetailsCustomTimespan(int alarmId, DateTime? startTime = null, DateTime? endTime = null, bool includeHistoryData = true)
        {
            startTime = ((DateTime)startTime).ToUniversalTime();
            endTime = ((DateTime)endTime).ToUniversalTime();

            var alarmJson = "";
            string claimedBy = null;
            string claimedTime = null;
            CannedAnnunciatedAlarm alarmDetails;
            DateTime annAlarmTimestamp;
            ApiData annunciatedAlarmDetailsResult;
            using (var db = _store.BeginQuery())
            {
                alarmDetails = db.All<CannedAnnunciatedAlarm>().Single(x => x.Id == alarmId);

                if (alarmDetails.ClaimedBy != null && alarmDetails.ClaimedTime != null)
                {
                    claimedBy = alarmDetails.ClaimedBy;
                    claimedTime = alarmDetails.ClaimedTime;
                }

                annAlarmTimestamp = Config.DemoStartTime.Subtract(TimeSpan.Parse(alarmDetails.TimeInModifier));
                // The range end stands in for the current time, so the details read as of the end
                // of the chart.
                DateTime? currentTimestamp = endTime;
                alarmJson = alarmDetails.Json.Replace(HistoryToken, JsonConvert.SerializeObject(new CannedDataPoint()))
                                        .Replace("#ANNTIMESTAMP#", $"{annAlarmTimestamp:O}")
                                        .Replace("#CURRENTTIMESTAMP#", $"{currentTimestamp:O}");

            }

            annunciatedAlarmDetailsResult = JsonConvert.DeserializeObject<ApiData>(alarmJson);

            if (alarmId == 4 || alarmId == 5)
            {
                annunciatedAlarmDetailsResult.Entities.Clear();
            }

            if (alarmId == 2)
            {
                annunciatedAlarmDetailsResult.Properties["claimedBy"] = "Jordan Reyes";
                annunciatedAlarmDetailsResult.Properties["claimedTime"] = Config.DemoStartTime.Subtract(TimeSpan.FromMinutes(7));
            }
            else if (alarmId == 5)
            {
                annunciatedAlarmDetailsResult.Properties["claimedBy"] = "Casey Morgan";
                annunciatedAlarmDetailsResult.Properties["claimedTime"] = Config.DemoStartTime.Subtract(TimeSpan.FromMinutes(8));
            }

            if (claimedBy != null && claimedTime != null)
            {
                annunciatedAlarmDetailsResult.Properties["claimedBy"] = claimedBy;
                annunciatedAlarmDetailsResult.Properties["claimedTime"] = claimedTime;
                annunciatedAlarmDetailsResult.Properties["canUnclaim"] = true;
            }

            if (alarmId > 3)//Don't replace with history data for these alarms (alarmid of 1 and 3 are the need history data versions), just return the result as is
            {
                return Task.FromResult(annunciatedAlarmDetailsResult);
            }
            JArray annAlarmHistoryData = null;

            if (alarmId == 3)
            {
                DateTime alarmEndsTime = annAlarmTimestamp.AddMinutes(4);

                annAlarmHistoryData = GrabDataPointsForInactiveAnnAlarm(annAlarmTimestamp, alarmEndsTime, (DateTime)startTime, (DateTime)endTime, 2);
            }
            else
            {
                int index = alarmId - 1;//since active alarms will only be on Air Flow, Furnace Pressure, and Furnace Temp

                annAlarmHistoryData = GrabDataPointsForActiveAnnAlarm(annAlarmTimestamp, (DateTime)startTime, (DateTime)endTime, index);
            }

            // When history is not wanted, an empty array is stored; the series has already been
            // computed above.
            if (includeHistoryData)
                annunciatedAlarmDetailsResult.Entities[0].Properties["historyData"] = annAlarmHistoryData;
            else
                annunciatedAlarmDetailsResult.Entities[0].Properties["historyData"] = new JArray();

            return Task.FromResult(annunciatedAlarmDetailsResult);
        }
        /// <summary>
        /// Suppressed-alarm details: the suppression time is DemoStartTime minus
        /// TimeSuppressedModifier, and entity 0 receives the suppressed-alarm series for the last
        /// dataTimeFrame hours, whatever the alarm id. A stored claim is added afterwards. Entity
        /// 0's value is left as it is in the template.
        /// </summary>
        public Task<ApiData> GetSuppressedAlarmDetails(int alarmId, HistoryTimeFrame dataTimeFrame, DateTime? lastPollTime = null)
        {
            string alarmJson;
            string claimedBy = null;
            string claimedTime = null;
            ApiData suppressAlarmResult;
            using (var db = _store.BeginQuery())
            {
                var alarm = db.All<CannedSuppressedAlarm>().Single(x => x.Id == alarmId);

                if (alarm.ClaimedBy != null && alarm.ClaimedTime != null)
                {
                    claimedBy = alarm.ClaimedBy;
                    claimedTime = alarm.ClaimedTime;
                }

                var timestamp = Config.DemoStartTime.Subtract(TimeSpan.Parse(alarm.TimeSuppressedModifier));
                alarmJson = alarm.Json.Replace(HistoryToken, JsonConvert.SerializeObject(new CannedDataPoint()))
                                  .Replace("#SUPTIMESTAMP#", $"{timestamp:O}");
            }

            suppressAlarmResult = JsonConvert.DeserializeObject<ApiData>(alarmJson);

            // The series is thinned for time frames over 6 hours, in the same way as parameter
            // history.
            var roleData = GrabRoleData(
                dataTimeFrame,
                HistoryDataService.SupAlarmHistoryData);

            suppressAlarmResult.Entities[0].Properties["historyData"] = roleData.Item1;

            if (claimedBy != null && claimedTime != null)
            {
                suppressAlarmResult.Properties["claimedBy"] = claimedBy;
                suppressAlarmResult.Properties["claimedTime"] = claimedTime;
                suppressAlarmResult.Properties["canUnclaim"] = true;
            }

            return Task.FromResult(suppressAlarmResult);
        }
        /// <summary>
        /// Marks an alarm as claimed by the demo user by writing a copy of its record with the
        /// claim fields set and then deleting the original. Annunciated records are checked before
        /// suppressed ones. If neither exists, nothing is stored, but a claimed result is still
        /// returned.
        /// </summary>
        public Task<ApiData> ClaimAlarm(int alarmId)
        {
            using (var db = _store.BeginQuery())
            {
                CannedAnnunciatedAlarm annAlarm = db.All<CannedAnnunciatedAlarm>().SingleOrDefault(x => x.Id == alarmId);
                CannedSuppressedAlarm supAlarm = db.All<CannedSuppressedAlarm>().SingleOrDefault(x => x.Id == alarmId);

                if(annAlarm != null)
                {
                    // The copy takes every field from the original before the original is deleted
                    // on the next line, so the deletion has to stay after Create.
                    _store.Create<CannedAnnunciatedAlarm>( newAnnAlarm => {
                        newAnnAlarm.Id = annAlarm.Id;
                        newAnnAlarm.Json = annAlarm.Json;
                        newAnnAlarm.TimeInModifier = annAlarm.TimeInModifier;
                        newAnnAlarm.MinChartValue = annAlarm.MinChartValue;
                        newAnnAlarm.MaxChartValue = annAlarm.MaxChartValue;
                        newAnnAlarm.Limit = annAlarm.Limit;
                        newAnnAlarm.MaxScaleValue = annAlarm.MaxScaleValue;
                        newAnnAlarm.ClaimedBy = "Demo User";
                        // The claim time is stored as current-culture text, and the detail methods
                        // pass it through unchanged.
                        newAnnAlarm.ClaimedTime = DateTime.UtcNow.ToString();

                    });
                    _store.Delete(annAlarm);
                }
                else if(supAlarm != null)
                {
                    _store.Create<CannedSuppressedAlarm>(newSupAlarm => {
                        newSupAlarm.Id = supAlarm.Id;
                        newSupAlarm.Json = supAlarm.Json;
                        newSupAlarm.TimeSuppressedModifier = supAlarm.TimeSuppressedModifier;
                        newSupAlarm.MinChartValue = supAlarm.MinChartValue;
                        newSupAlarm.MaxChartValue = supAlarm.MaxChartValue;
                        newSupAlarm.ClaimedBy = "Demo User";
                        newSupAlarm.ClaimedTime = DateTime.UtcNow.ToString();
                    });
                    _store.Delete(supAlarm);
                }
            }

            ApiData claimedResult = new ApiData();
            claimedResult.Properties = new Dictionary<string, object>();
            claimedResult.Properties["claimedBy"] = "Demo User";
            // This is a second UtcNow reading, so it can differ slightly from the stored claim
            // time.
            claimedResult.Properties["claimedTime"] = DateTime.UtcNow.ToString();
            claimedResult.Properties["canUnclaim"] = true;

            return Task.FromResult(claimedResult);
        }
        /// <summary>
        /// Reverses ClaimAlarm by writing a copy with null claim fields and deleting the original.
        /// With both fields null, the detail methods leave out claimedBy, claimedTime and
        /// canUnclaim. The reply reports no claim even when no record matched.
        /// </summary>
        public Task<ApiData> UnclaimAlarm(int alarmId)
        {
            using (var db = _store.BeginQuery())
            {
                CannedAnnunciatedAlarm annAlarm = db.All<CannedAnnunciatedAlarm>().SingleOrDefault(x => x.Id == alarmId);
                CannedSuppressedAlarm supAlarm = db.All<CannedSuppressedAlarm>().SingleOrDefault(x => x.Id == alarmId);

                if (annAlarm != null)
                {
                    _store.Create<CannedAnnunciatedAlarm>(newAnnAlarm => {
                        newAnnAlarm.Id = annAlarm.Id;
                        newAnnAlarm.Json = annAlarm.Json;
                        newAnnAlarm.TimeInModifier = annAlarm.TimeInModifier;
                        newAnnAlarm.MinChartValue = annAlarm.MinChartValue;
                        newAnnAlarm.MaxChartValue = annAlarm.MaxChartValue;
                        newAnnAlarm.Limit = annAlarm.Limit;
                        newAnnAlarm.MaxScaleValue = annAlarm.MaxScaleValue;
                        newAnnAlarm.ClaimedBy = null;
                        newAnnAlarm.ClaimedTime = null;
                    });
                    _store.Delete(annAlarm);
                }
                else if (supAlarm != null)
                {
                    _store.Create<CannedSuppressedAlarm>(newSupAlarm => {
                        newSupAlarm.Id = supAlarm.Id;
                        newSupAlarm.Json = supAlarm.Json;
                        newSupAlarm.TimeSuppressedModifier = supAlarm.TimeSuppressedModifier;
                        newSupAlarm.MinChartValue = supAlarm.MinChartValue;
                        newSupAlarm.MaxChartValue = supAlarm.MaxChartValue;
                        newSupAlarm.ClaimedBy = null;
                        newSupAlarm.ClaimedTime = null;
                    });
                    _store.Delete(supAlarm);
                }
            }

            ApiData claimedResult = new ApiData();
            claimedResult.Properties = new Dictionary<string, object>();
            claimedResult.Properties["claimedBy"] = null;
            claimedResult.Properties["claimedTime"] = null;
            claimedResult.Properties["canUnclaim"] = false;

            return Task.FromResult(claimedResult);
        }
        /// <summary>
        /// Claims a custom notification by the same copy-then-delete step as ClaimAlarm, carrying
        /// every notification field across; GetCustomNotificationDetails then reports the claim. An
        /// unknown id stores nothing but still returns a claimed result.
        /// </summary>
        public Task<ApiData> ClaimCustomNotification(int customNotificationId)
        {
            using (var db = _store.BeginQuery())
            {
                CannedParameterDetailNotification customNotification = db.All<CannedParameterDetailNotification>().SingleOrDefault(x => x.Id == customNotificationId);

                if (customNotification != null)
                {
                    _store.Create<CannedParameterDetailNotification>(newcustomNotification =>
                    {
                        newcustomNotification.Id = customNotification.Id;
                        newcustomNotification.Json = customNotification.Json;
                        newcustomNotification.DetailId = customNotification.DetailId;
                        newcustomNotification.Order = customNotification.Order;
                        newcustomNotification.TransitionTime = customNotification.TransitionTime;
                        newcustomNotification.NotificationMessage = customNotification.NotificationMessage;
                        newcustomNotification.FriendlyExpression = customNotification.FriendlyExpression;
                        newcustomNotification.Title = customNotification.Title;
                        newcustomNotification.ClaimedBy = "Demo User";
                        newcustomNotification.ClaimedTime = DateTime.UtcNow.ToString();

                    });
                    _store.Delete(customNotification);
                }
            }

            ApiData claimedResult = new ApiData();
            claimedResult.Properties = new Dictionary<string, object>();
            claimedResult.Properties["claimedBy"] = "Demo User";
            claimedResult.Properties["claimedTime"] = DateTime.UtcNow.ToString();
            claimedResult.Properties["canUnclaim"] = true;

            return Task.FromResult(claimedResult);
        }
        /// <summary>
        /// Clears a notification's claim with the same copy-then-delete step, leaving both claim
        /// fields null, so GetCustomNotificationDetails adds no claim properties.
        /// </summary>
        public Task<ApiData> UnclaimCustomNotification(int customNotificationId)
        {
            using (var db = _store.BeginQuery())
            {
                CannedParameterDetailNotification customNotification = db.All<CannedParameterDetailNotification>().SingleOrDefault(x => x.Id == customNotificationId);

                if (customNotification != null)
                {
                    _store.Create<CannedParameterDetailNotification>(newcustomNotification => {
                        newcustomNotification.Id = customNotification.Id;
                        newcustomNotification.Json = customNotification.Json;
                        newcustomNotification.DetailId = customNotification.DetailId;
                        newcustomNotification.Order = customNotification.Order;
                        newcustomNotification.TransitionTime = customNotification.TransitionTime;
                        newcustomNotification.NotificationMessage = customNotification.NotificationMessage;
                        newcustomNotification.FriendlyExpression = customNotification.FriendlyExpression;
                        newcustomNotification.Title = customNotification.Title;
                        newcustomNotification.ClaimedBy = null;
                        newcustomNotification.ClaimedTime = null;
                    });
                    _store.Delete(customNotification);
                }
            }

            ApiData claimedResult = new ApiData();
            claimedResult.Properties = new Dictionary<string, object>();
            claimedResult.Properties["claimedBy"] = null;
            claimedResult.Properties["claimedTime"] = null;
            claimedResult.Properties["canUnclaim"] = false;

            return Task.FromResult(claimedResult);
        }
        /// <summary>
        /// Produces random trend points in [min, max) using local time with offset ("O"). Without a
        /// poll time, it returns 20 points spaced 5 s apart: i = 0 is 100 s ago and i = 19 is 5 s
        /// ago. With a poll time, it returns one point stamped now. Values are written as quoted
        /// current-culture strings, and the quality key is unquoted, which Newtonsoft's
        /// JObject.Parse accepts.
        /// </summary>
        private JArray GetWatchlistTrendTailData(double min, double max, DateTime? lastPollTime = null)
        {
            var ret = new JArray();

            if (lastPollTime.HasValue == true)
            {
                var value = RandomDouble(min, max);
                var jData = JObject.Parse($"{{\"value\": \"{value}\", quality: \"Normal\", \"timestamp\": \"{DateTime.Now:O}\"}}");
                ret.Add(jData);
            }
            else
            {
                var delta = -100;
                for (int i = 0; i < 20; i++)
                {
                    var value = RandomDouble(min, max);
                    var time = DateTime.Now.AddSeconds(delta + i * 5);
                    var jData = JObject.Parse($"{{\"value\": \"{value}\", quality: \"Normal\", \"timestamp\": \"{time:O}\"}}");

                    ret.Add(jData);
                }
            }

            return ret;
        }

        /// <summary>
        /// NextDouble lies in [0, 1), so the result lies in [min, max) and works for negative
        /// ranges as well: min 0.55, max 0.63 and a draw of 0.5 give 0.59.
        /// </summary>
        private double RandomDouble(double min, double max)
        {
            return min + (Rand.NextDouble() * (max - min));
        }

        private string SerializeDataPoint(CannedDataPoint dataPoint)
        {
            // The camel-case resolver writes Value, Quality and Timestamp as value, quality and
            // timestamp, matching the property names the canned JSON uses.
            return JsonConvert.SerializeObject(dataPoint, new JsonSerializerSettings() { ContractResolver = new Newtonsoft.Json.Serialization.CamelCasePropertyNamesContractResolver() });
        }
        /// <summary>
        /// Keeps the stored point's hour and minute but takes today's UTC date, with seconds set to
        /// zero. Example: stored 13:05 and now 14:30 UTC give today 13:05:00. The Timestamp on the
        /// passed point is reassigned before serializing, in current-culture text.
        /// </summary>
        private JObject DataPointWithUpdatedTimestamp(CannedDataPoint dataPoint)
        {
            DateTime utcDate = DateTime.UtcNow;
            DateTime dataPointDate = DateTime.Parse(dataPoint.Timestamp);

            dataPoint.Timestamp = new DateTime(utcDate.Year, utcDate.Month, utcDate.Day, dataPointDate.Hour, dataPointDate.Minute, 0).ToString();
            return JObject.Parse(SerializeDataPoint(dataPoint));
        }
        /// <summary>
        /// Same as DataPointWithUpdatedTimestamp, then shifted by whole days: a modifier of -1
        /// turns a stored 13:05 into 13:05 yesterday.
        /// </summary>
        private JObject DataPointWithUpdatedTimestampWithDayModifier(CannedDataPoint dataPoint, int dayModifier)
        {
            DateTime utcDate = DateTime.UtcNow;
            DateTime dataPointDate = DateTime.Parse(dataPoint.Timestamp);

            dataPoint.Timestamp = new DateTime(utcDate.Year, utcDate.Month, utcDate.Day, dataPointDate.Hour, dataPointDate.Minute, 0).AddDays(dayModifier).ToString();
            return JObject.Parse(SerializeDataPoint(dataPoint));
        }
        /// <summary>
        /// Returns the series for the last historyTimeFrame hours at one point per minute, plus the
        /// value of its last point. It rotates the stored series so that it starts at the window's
        /// first minute, and dates points before midnight as yesterday when the window crosses
        /// midnight.
        /// </summary>
        public Tuple<JArray, double> GrabRoleDataUnfiltered(HistoryTimeFrame historyTimeFrame, List<CannedDataPoint> allRoleData)
        {
            DateTime maxDate = DateTime.UtcNow;
            DateTime minDate = maxDate.AddHours(-historyTimeFrame.Value);

            // True when the window crosses midnight: at 02:30 with 6 hours the window starts at
            // 20:30 the day before, and 2 < 6. At 06:00 with 6 hours it starts at 00:00 the same
            // day, so no points are moved back.
            bool overlap = maxDate.TimeOfDay.Hours < historyTimeFrame.Value;

            // Finds the stored point whose hour and minute match the window start. If none
            // matches, FindIndex gives -1: Skip(-1) then keeps the whole list, and the series is
            // not rotated.
            int minDateIndex = allRoleData.FindIndex(x =>
                DateTime.Parse(x.Timestamp).TimeOfDay.Hours.CompareTo(minDate.TimeOfDay.Hours) == 0
                && DateTime.Parse(x.Timestamp).TimeOfDay.Minutes.CompareTo(minDate.TimeOfDay.Minutes) == 0
            );

            // Rotation: for a start of 20:30, firstHalf runs from 20:30 to the end of the list and
            // secondHalf from the list's start up to 20:29, so joining them gives a series that
            // begins at 20:30.
            var firstHalf = allRoleData.Skip(minDateIndex).Take(allRoleData.Count - minDateIndex).ToList();
            var secondHalf = allRoleData.Take(allRoleData.Count - firstHalf.Count).ToList();
            // Six hours take 6 × 60 + 1 = 361 points, from 20:30 through 02:30; the extra point
            // includes the current minute.
            var timeFrame = firstHalf.Concat(secondHalf).Take(historyTimeFrame.Value * 60 + 1).ToList(); //zoom level of 1, 60 mins, add 1 to be inclusive

            var jArray = new JArray();

            if (overlap)
            {
                var isBeforeMidnight = true;
                foreach (var t in timeFrame)
                {
                    if (isBeforeMidnight)
                    {
                        // Points before the first 23:59 of the rotated run are dated yesterday.
                        // Without thinning, 23:59 itself is always present to clear isBeforeMidnight.
                        jArray.Add(DataPointWithUpdatedTimestampWithDayModifier(t, -1));

                        if (DateTime.Parse(t.Timestamp).Hour == 23)
                        {
                            if (DateTime.Parse(t.Timestamp).Minute == 59)
                            {
                                isBeforeMidnight = false;
                            }
                        }
                    }
                    else
                        jArray.Add(DataPointWithUpdatedTimestamp(t));
                }
            }
            else
            {
                foreach (var t in timeFrame)
                {
                    jArray.Add(DataPointWithUpdatedTimestamp(t));
                }
            }

            // The returned value comes from the last minute taken, or 0 when the series is empty.
            if (timeFrame.Any())
            {
                return new Tuple<JArray, double>(jArray, timeFrame.Last().Value);
            }

            return new Tuple<JArray, double>(jArray, 0);
        }
        /// <summary>
        /// Parses and returns a JSON Array and last data point retrieved from a list of CannedDataPoints by setting timestamps
        /// to the CURRENT UTC datetime's year, month, day respectively and to the CannedDataPoint datetime property's hour 
        /// and minutes respectively. Data collected retrieves data points by datetime range starting at the begin of parameter
        /// list until there is an overlap dependant on the min date chart time frame. This is
        /// time to mimick real data as if it was updated to the CURRENT time frame.
        /// 
        /// ie: if CannedDataPoint DateTime is {2/27/2017 1:05 PM} and CURRENT UTC DateTime is {3/15/2017 2:30 PM} then the data point
        /// returned by this function is Value (double) and JSON Array (single JSON object) => {"value" : value, "quality" : quality, "timestamp" : "15/03/2017 13:05"} 
        /// </summary>
        /// <param name="historyTimeFrame">History Time Frame Length User Requested</param>
        /// <param name="allRoleData">Parameter's List of All Canned Data Points (Property Role only)</param>
        /// <returns></returns>
        public Tuple<JArray, double> GrabRoleData(HistoryTimeFrame historyTimeFrame, List<CannedDataPoint> allRoleData)
        {
            // Differs from GrabRoleDataUnfiltered only by thinning: windows over 6 hours keep
            // every filterValue-th minute, plus the minute matching now.
            DateTime maxDate = DateTime.UtcNow;
            DateTime minDate = maxDate.AddHours(-historyTimeFrame.Value);

            bool overlap = maxDate.TimeOfDay.Hours < historyTimeFrame.Value;
            // Integer division sets the stride: 24 hours gives 4, 12 gives 2, 8 gives 1 (8 / 6 =
            // 1), and 6 or less keeps every minute.
            int filterValue = historyTimeFrame.Value > 6 ? historyTimeFrame.Value / 6 : 1;

            int minDateIndex = allRoleData.FindIndex(x =>
                DateTime.Parse(x.Timestamp).TimeOfDay.Hours.CompareTo(minDate.TimeOfDay.Hours) == 0
                && DateTime.Parse(x.Timestamp).TimeOfDay.Minutes.CompareTo(minDate.TimeOfDay.Minutes) == 0
            );

            var firstHalf = allRoleData.Skip(minDateIndex).Take(allRoleData.Count - minDateIndex).ToList();
            var secondHalf = allRoleData.Take(allRoleData.Count - firstHalf.Count).ToList();
            // With a stride of 4 over 24 hours, the 1441 minutes taken keep the indices 0, 4, …,
            // 1440, which is 361 points.
            var timeFrame = firstHalf
                                .Concat(secondHalf)
                                .Take((historyTimeFrame.Value * 60) + 1)
                                .Where((x, i) => i % filterValue == 0)
                                .ToList(); //zoom level of 1, 60 mins, add 1 to be inclusive

            // The point matching the current hour and minute is appended. FindIndex returns -1
            // when no point matches, and indexing the list with -1 throws
            // ArgumentOutOfRangeException, so the series must contain that minute.
            if (filterValue > 1)//Calculate and add last data point
            {
                var lastDataPointIndex = allRoleData.FindIndex(x =>
                                                                DateTime.Parse(x.Timestamp).TimeOfDay.Hours.CompareTo(maxDate.TimeOfDay.Hours) == 0
                                                                && DateTime.Parse(x.Timestamp).TimeOfDay.Minutes.CompareTo(maxDate.TimeOfDay.Minutes) == 0
                                                            );
                timeFrame.Add(allRoleData[lastDataPointIndex]);
            }

            var jArray = new JArray();

            if (overlap)
            {
                var isBeforeMidnight = true;
                // With a stride, 23:59 may not be kept, but one kept point always falls within the
                // last filterValue minutes of hour 23. With a stride of 4, the test is minute >=
                // 56, which marks where the day changes.
                int midnightWrapMinute = 60 - filterValue;
                foreach (var t in timeFrame)
                {
                    if (isBeforeMidnight)
                    {
                        jArray.Add(DataPointWithUpdatedTimestampWithDayModifier(t, -1));

                        if (DateTime.Parse(t.Timestamp).Hour == 23)
                        {
                            if(DateTime.Parse(t.Timestamp).Minute >= midnightWrapMinute)
                            {
                                isBeforeMidnight = false;
                            }
                        }
                    }
                    else
                        jArray.Add(DataPointWithUpdatedTimestamp(t));
                }
            }
            else
            {
                foreach (var t in timeFrame)
                {
                    jArray.Add(DataPointWithUpdatedTimestamp(t));
                }
            }

            if (timeFrame.Any())
            {
                return new Tuple<JArray, double>(jArray, timeFrame.Last().Value);
            }

            return new Tuple<JArray, double>(jArray, 0);
        }
        /// <summary>
        /// Parses and returns a JSON Array and last data point retrieved from a list of CannedDataPoints by setting timestamps
        /// to the CURRENT UTC datetime's year, month, day respectively and to the CannedDataPoint datetime property's hour 
        /// and minutes respectively. Data collected retrieves data points by datetime range starting at the begin of parameter
        /// list until there is an overlap dependant on the min date chart time frame. This is
        /// time to mimick real data as if it was updated to the CURRENT time frame.
        /// 
        /// ie: if CannedDataPoint DateTime is {2/27/2017 1:05 PM} and CURRENT UTC DateTime is {3/15/2017 2:30 PM} then the data point
        /// returned by this function is Value (double) and JSON Array (single JSON object) => {"value" : value, "quality" : quality, "timestamp" : "15/03/2017 13:05"} 
        /// </summary>
        /// <param name="minDate">Start of the requested range</param>
        /// <param name="maxDate">End of the requested range</param>
        /// <param name="allRoleData">Parameter's List of All Canned Data Points (Property Role only)</param>
        /// <returns></returns>
        public Tuple<JArray, double> GrabRoleData(DateTime minDate, DateTime maxDate, List<CannedDataPoint> allRoleData)
        {            
            // Returns the series between two absolute times, with points dated on the actual
            // calendar days, repeating the stored day as often as the range needs. Both ends are
            // converted to UTC first; a range that ends in the future is cut off at now.
            maxDate = maxDate.ToUniversalTime();
            minDate = minDate.ToUniversalTime();
            TimeSpan dateSpan = maxDate.Subtract(minDate); //find difference in time between both dates

            //Update maxDate if maxDate is greater than compare to our current utctimenow (a range ending in the future stops at the present)
            if (maxDate.CompareTo(DateTime.UtcNow) == 1)
            {
                maxDate = DateTime.UtcNow;
                dateSpan = maxDate.Subtract(minDate);
            }

            // Whole days in the range, rounded down: 50 hours give 2. This number sets both how
            // often the day is repeated and the stride.
            var numOfDays = Convert.ToInt32(Math.Floor(dateSpan.TotalHours/24));

            // Across a new year, DayOfYear starts again at 1, so the days are counted from the
            // dates instead.
            var yearsHaveChanged = maxDate.Year > minDate.Year;
            // Counts calendar days between the range ends, from the dates themselves when the
            // year changes. Example: 22:00 yesterday to 01:00 today gives 1.
            var daysBeforeMaxDate = yearsHaveChanged
                                ? (maxDate.Date - minDate.Date).Days
                                : (maxDate.DayOfYear - minDate.DayOfYear);

            // Calendar days between now and the range end. Points are moved back by this amount when
            // the range lies in the past.
            var maxDateDayOfGraph = (DateTime.UtcNow.Date.Subtract(maxDate.Date)).Days;

            // This is the same hour-and-minute rotation as the other overloads, anchored at
            // minDate; if nothing matches, the list stays unrotated.
            int minDateIndex = allRoleData.FindIndex(x =>
                DateTime.Parse(x.Timestamp).TimeOfDay.Hours.CompareTo(minDate.TimeOfDay.Hours) == 0
                && DateTime.Parse(x.Timestamp).TimeOfDay.Minutes.CompareTo(minDate.TimeOfDay.Minutes) == 0
            );

            var firstHalf = allRoleData.Skip(minDateIndex).Take(allRoleData.Count - minDateIndex).ToList();
            var secondHalf = allRoleData.Take(allRoleData.Count - firstHalf.Count).ToList();
            var timeFrame = firstHalf.Concat(secondHalf);

            // The rotated day is repeated numOfDays more times, giving numOfDays + 1 days of
            // points in total, which is enough to cover a range that short of numOfDays + 1 days.
            for (int i = 0; i < numOfDays; i++)
            {
                timeFrame = timeFrame.Concat(firstHalf).Concat(secondHalf);
            }

            // A range under one hour takes dateSpan.Minutes points, without the extra end point:
            // 30 minutes give 30 points. Longer ranges take every minute plus one and keep every
            // (numOfDays + 1)th: 50 hours take 3001 and keep 1001. Only the second branch has the
            // Where applied.
            timeFrame = dateSpan.TotalHours < 1 
                        ? timeFrame.Take(dateSpan.Minutes)//Gets every minute BETWEEN date range INCLUSIVELY
                        : timeFrame.Take(((int)dateSpan.TotalHours * 60) + dateSpan.Minutes + 1)//Gets Every Minute BETWEEN date range INCLUSIVELY INCLUSIVELY  (add 1) to get the timestamp at the max date
                                    .Where((x, i) => i % (numOfDays + 1) == 0);

            var jArray = new JArray();

            //add to JArray
            if (daysBeforeMaxDate > 0)
            {
                // Example: 22:00 yesterday to 01:00 today, requested today, so daysBeforeMaxDate
                // is 1 and maxDateDayOfGraph is 0. The points up to 23:59 get -1 day, and later
                // points get 0.
                foreach (var t in timeFrame)
                {
                    var dayModifier = -(daysBeforeMaxDate + maxDateDayOfGraph);
                    jArray.Add(DataPointWithUpdatedTimestampWithDayModifier(t, dayModifier));

                    DateTime dataPointDate = DateTime.Parse(t.Timestamp);
                    if (dataPointDate.Hour == 23) 
                    {
                        if (dataPointDate.Minute >= 59 - numOfDays)
                        {
                            // Passing 23:59, or the last point kept before it when every
                            // (numOfDays + 1)th minute is kept, means the following points fall on
                            // the next calendar day, so one day less is subtracted from then on.
                            daysBeforeMaxDate--;
                        }
                    }
                }
            }
            else if (maxDateDayOfGraph != 0)
            {
                // The range lies within one earlier day, so every point moves back by the same
                // number of days: a range ending yesterday gives -1.
                foreach (var t in timeFrame)
                {
                    jArray.Add(DataPointWithUpdatedTimestampWithDayModifier(t, -maxDateDayOfGraph));
                }
            }
            else
            {
                // A range within today only needs today's date on each point.
                foreach (var t in timeFrame)
                {
                    jArray.Add(DataPointWithUpdatedTimestamp(t));
                }
            }

            // timeFrame is a deferred query over the materialized lists, so Any and Last run the
            // chain again; the result is the last point's value, or 0 when the range gives no
            // points.
            if(timeFrame.Any())
            {
                return new Tuple<JArray, double>(jArray, timeFrame.Last().Value);
            }
            
            return new Tuple<JArray, double>(jArray, 0);
        }
        /// <summary>
        /// Walks the stored series in order without rotating it, placing each point at
        /// startDateTime plus the point's time of day. Example: a start at 08:00 places a stored
        /// 01:30 point at 09:30. It stops at the first point past endDateTime or past the local
        /// now, so the stored order must rise through the day. The result holds UTC text timestamps
        /// and the last value kept, or 0.
        /// </summary>
        public Tuple<JArray, double> GrabRoleDataCustomDateTime(DateTime startDateTime, DateTime endDateTime, List<CannedDataPoint> allRoleData)
        {
            var jArray = new JArray();
            double returnValue = 0;

            foreach (var item in allRoleData)
            {
                var dataPointDateTime = DateTime.Parse(item.Timestamp);
                // SpecifyKind relabels the kind without converting the time, so bounds passed as
                // UTC are read as the same clock time in local time.
                startDateTime = DateTime.SpecifyKind(startDateTime, DateTimeKind.Local);
                endDateTime = DateTime.SpecifyKind(endDateTime, DateTimeKind.Local);
                var datapointTimeSpan = new TimeSpan(dataPointDateTime.Hour, dataPointDateTime.Minute, dataPointDateTime.Second);

                var time = startDateTime.Add(datapointTimeSpan);

                if (time > endDateTime)
                    break;

                if (time > DateTime.Now)
                    break;

                // The comparisons above use local time; only the stored timestamp is converted to
                // UTC.
                time = time.ToUniversalTime();

                var newDataPoint = new CannedDataPoint()
                {
                    Quality = item.Quality,
                    Timestamp = time.ToString(),
                    Value = item.Value
                };

                returnValue = newDataPoint.Value;

                jArray.Add(JObject.Parse(SerializeDataPoint(newDataPoint)));
            }

            return new Tuple<JArray, double>(jArray, returnValue);
        }
        /// <summary>
        /// Works like GrabDataPointsForParameterWithActiveAnnAlarm, but on the custom-date walk.
        /// The alarm start is converted to local time so that it compares with minDate and maxDate
        /// as given. It returns the joined series and the value of its forced-high part, or of the
        /// normal series when the alarm starts after the range.
        /// </summary>
        private Tuple<JArray, double> GrabDataPointsForParameterWithActiveAnnAlarmCustomDateTime(DateTime alarmStart, DateTime minDate, DateTime maxDate, int annAlarmIndex, int forcedHighIndex)
        {
            alarmStart = alarmStart.ToLocalTime();

            //Active Alarm Resides On End 
            if (alarmStart.CompareTo(maxDate) == 1)
            {
                return GrabRoleDataCustomDateTime(minDate, maxDate, HistoryDataService.AnnAlarmHistoryData[annAlarmIndex]);
            }
            //Active Alarm Resides In the Middle
            else if (minDate.CompareTo(alarmStart) == -1 && maxDate.CompareTo(alarmStart) != -1)
            {
                var firstHalf = GrabRoleDataCustomDateTime(minDate, alarmStart, HistoryDataService.AnnAlarmHistoryData[annAlarmIndex]).Item1;
                // Both halves contain a point at the alarm start, so the normal half's last point
                // is dropped and the forced-high point stays at that boundary.
                firstHalf.RemoveAt(firstHalf.Count - 1);
                var secondHalf = GrabRoleDataCustomDateTime(alarmStart, maxDate, HistoryDataService.ForcedHighHistoryData[forcedHighIndex]);

                var returnJArray = new JArray();
                foreach (var t in firstHalf)
                    returnJArray.Add(t);

                foreach (var t in secondHalf.Item1)
                    returnJArray.Add(t);

                return new Tuple<JArray, double>(returnJArray, secondHalf.Item2);
            }
            //Active Alarm Resides At Beginning
            else
            {
                return GrabRoleDataCustomDateTime(minDate, maxDate, HistoryDataService.ForcedHighHistoryData[forcedHighIndex]);
            }
        }
        /// <summary>
        /// Picks the series by where alarmStart falls: after maxDate, the chart is all normal;
        /// inside (minDate, maxDate], normal values come before it and forced-high values after; at
        /// or before minDate, all forced-high. One index selects both series. Example: 10:00 to
        /// 14:00 with the alarm at 12:00 gives 120 normal points and then 121 forced-high points.
        /// </summary>
        private JArray GrabDataPointsForActiveAnnAlarm(DateTime alarmStart, DateTime minDate, DateTime maxDate, int index)
        {
            JArray jArrayResult;

            //Active Alarm Resides On End 
            if (alarmStart.CompareTo(maxDate) == 1)
            {
                jArrayResult = GrabRoleData(
                minDate, maxDate,
                HistoryDataService.AnnAlarmHistoryData[index]).Item1;
            }
            //Active Alarm Resides In the Middle
            else if (minDate.CompareTo(alarmStart) == -1 && maxDate.CompareTo(alarmStart) != -1)
            {
                var firstHalf = GrabRoleData(
                                    minDate,
                                    alarmStart,
                                    HistoryDataService.AnnAlarmHistoryData[index]).Item1; //first half of graph full of normal values before alarm is triggered
                // Both halves include the alarm-start minute, so this removal keeps a single point
                // there, taken from the forced-high series.
                firstHalf.RemoveAt(firstHalf.Count - 1);
                var secondHalf = GrabRoleData(
                                    alarmStart,
                                    maxDate,
                                    HistoryDataService.ForcedHighHistoryData[index]).Item1; //second half of graph replaces normal values with forced high values for when alarm is triggered

                jArrayResult = new JArray();
                foreach (var t in firstHalf)
                    jArrayResult.Add(t);

                foreach (var t in secondHalf)
                    jArrayResult.Add(t);
            }
            //Active Alarm Resides At Beginning
            else
            {
                jArrayResult = GrabRoleData(
                 minDate, maxDate,
                    HistoryDataService.ForcedHighHistoryData[index]).Item1;
            }

            return jArrayResult;
        }
        /// <summary>
        /// Has the same three cases as GrabDataPointsForActiveAnnAlarm, but takes separate series
        /// indices and also returns the value, which comes from the forced-high half when the alarm
        /// starts inside the range.
        /// </summary>
        private Tuple<JArray, double> GrabDataPointsForParameterWithActiveAnnAlarm(DateTime alarmStart, DateTime minDate, DateTime maxDate, int annAlarmIndex, int forcedHighIndex)
        {
            //Active Alarm Resides On End 
            if (alarmStart.CompareTo(maxDate) == 1)
            {
                return GrabRoleData(minDate, maxDate, HistoryDataService.AnnAlarmHistoryData[annAlarmIndex]);
            }
            //Active Alarm Resides In the Middle
            else if (minDate.CompareTo(alarmStart) == -1 && maxDate.CompareTo(alarmStart) != -1)
            {
                var firstHalf = GrabRoleData(minDate, alarmStart, HistoryDataService.AnnAlarmHistoryData[annAlarmIndex]).Item1; //first half of graph full of normal values before alarm is triggered
                firstHalf.RemoveAt(firstHalf.Count - 1);
                var secondHalf = GrabRoleData(alarmStart, maxDate, HistoryDataService.ForcedHighHistoryData[forcedHighIndex]); //second half of graph replaces normal values with forced high values for when alarm is triggered

                var returnJArray = new JArray();
                foreach (var t in firstHalf)
                    returnJArray.Add(t);

                foreach (var t in secondHalf.Item1)
                    returnJArray.Add(t);

                return new Tuple<JArray, double>(returnJArray, secondHalf.Item2);
            }
            //Active Alarm Resides At Beginning
            else
            {
                return GrabRoleData(minDate, maxDate, HistoryDataService.ForcedHighHistoryData[forcedHighIndex]);
            }
        }
        /// <summary>
        /// Charts an alarm that was forced high only between alarmStart and alarmEnd. Its position
        /// relative to the chart decides the result: fully inside gives normal, forced-high and
        /// normal parts; covering the chart gives only forced-high points; ending inside gives
        /// forced-high then normal; starting inside gives normal then forced-high; anything else
        /// gives only normal points. Boundary points shared by two parts are removed from one side.
        /// </summary>
        private JArray GrabDataPointsForInactiveAnnAlarm(DateTime alarmStart, DateTime alarmEnd, DateTime graphMinDate, DateTime graphMaxDate, int index)
        {
            JArray jResultArray;

            /*Active Alarm is completely within minDate and maxDate of graph, 
             and this means we are dealing with an incoming inactive/suppressed alarm
             we should also consider inactive/suppressed alarms on the beginning and end of graph
             view only*/
            if (alarmStart.CompareTo(graphMinDate) == 1 && alarmEnd.CompareTo(graphMaxDate) == -1)
            {
                var firstHalf = GrabRoleData(graphMinDate, alarmStart, HistoryDataService.AnnAlarmHistoryData[index]).Item1; //first half of graph full of normal values before alarm is triggered
                firstHalf.RemoveAt(firstHalf.Count - 1);
                var middleHalf = GrabRoleData(alarmStart, alarmEnd, HistoryDataService.ForcedHighHistoryData[index]).Item1; //middle part of graph replaces normal values with forced high values for when alarm is triggered
                var secondHalf = GrabRoleData(alarmEnd, graphMaxDate, HistoryDataService.AnnAlarmHistoryData[index]).Item1; //second half of graphsecond half full of normal values after alarm is triggered (minutes later)
                // The normal part after the alarm begins at alarmEnd, which the forced-high part
                // already contains, so its first point is dropped.
                secondHalf.RemoveAt(0);

                jResultArray = new JArray(firstHalf.Union(middleHalf.Union(secondHalf)));
            }
            //Inactive/Suppressed Alarm Resides In Middle
            else if (graphMinDate.CompareTo(alarmStart) != -1 && graphMaxDate.CompareTo(alarmEnd) != 1)
            {
                // This series covers the alarm's own start and end, not the chart bounds.
                jResultArray = GrabRoleData(alarmStart, alarmEnd, HistoryDataService.ForcedHighHistoryData[index]).Item1;
            }
            //Active Alarm Resides At Beginning
            else if (alarmEnd.CompareTo(graphMinDate) != -1 && alarmStart.CompareTo(graphMinDate) == -1 && alarmEnd.CompareTo(graphMaxDate) == -1)
            {
                var forcedHighHalf = GrabRoleData(graphMinDate, alarmEnd, HistoryDataService.ForcedHighHistoryData[index]).Item1;
                var normalHalf = GrabRoleData(alarmEnd, graphMaxDate, HistoryDataService.AnnAlarmHistoryData[index]).Item1;
                // The forced-high part already ends with the alarmEnd point, so the normal part's
                // first point is dropped.
                normalHalf.RemoveAt(0);

                jResultArray = new JArray(forcedHighHalf.Union(normalHalf));
            }
            //Active Alarm Resides At End
            else if (alarmStart.CompareTo(graphMinDate) != -1 && alarmEnd.CompareTo(graphMaxDate) == 1 && alarmStart.CompareTo(graphMaxDate) != 1)
            {
                var firstHalf = GrabRoleData(graphMinDate, alarmStart, HistoryDataService.AnnAlarmHistoryData[index]).Item1; //first half of graph full of normal values before alarm is triggered
                firstHalf.RemoveAt(firstHalf.Count - 1);
                var secondHalf = GrabRoleData(alarmStart, graphMaxDate, HistoryDataService.ForcedHighHistoryData[index]).Item1; //second half of graph replaces normal values with forced high values for when alarm is triggered

                jResultArray = new JArray(firstHalf.Union(secondHalf));
            }
            else
            {
                jResultArray = GrabRoleData(graphMinDate, graphMaxDate, HistoryDataService.AnnAlarmHistoryData[index]).Item1;
            }

            return jResultArray;
        }

        /// <summary>
        /// Builds parameter details the same way as GetParameterDetails, but fills history for an
        /// explicit range through the custom-date walk, so points lie on the same clock offsets
        /// from startTime. Both ends must be given, since each cast of a null bound throws. Ids 12
        /// to 16 get no fixed text here.
        /// </summary>
        public Task<ApiData> GetWatchListItemDetailsCustomTimespan(int watchListItemId, DateTime? startTime = null, DateTime? endTime = null, bool includeHistoryData = true)
        {
            ApiData paramDetailRequests;
            using (var db = _store.BeginQuery())
            {
                var paramDetail = db.All<CannedParameterDetail>().Single(x => x.Id == watchListItemId);
                var paramDetailRoleList = db.All<CannedParameterDetailRole>().Where(x => x.DetailId == watchListItemId).OrderBy(x => x.Order).ToList();
                var paramDetailRoles = paramDetailRoleList
                    .Select((CannedParameterDetailRole role) =>
                    {
                        return role.Json.Replace("#VALUE#", "0.00")
                                        .Replace(HistoryToken, JsonConvert.SerializeObject(new CannedDataPoint()));
                    });

                string rolesJson = string.Join(",", paramDetailRoles);
                string completeJson = paramDetail.Json.Replace("#DATAROLES#", rolesJson);
                completeJson = completeJson.Replace("#ALARMS#", GetAlarmText(completeJson));

                var paramDetailCustomNotifications = db.All<CannedParameterDetailNotification>().Where(x => x.DetailId == watchListItemId).OrderBy(x => x.Order).ToList();
                completeJson = completeJson.Replace("#CUSTOMNOTIFICATIONS#", string.Join(",", paramDetailCustomNotifications.Select(s => s.Json).ToArray()));

                paramDetailRequests = JsonConvert.DeserializeObject<ApiData>(completeJson);

                // Parameter 6 again splits entities 0 and 1 at the alarm start, 16 min 49 s before
                // DemoStartTime, using series index 0 and 1.
                if (watchListItemId == 6)
                {
                    //For forced high parameter details, entities 1 and 2 properties (airflow and furance pressure respectively) need to be modified to have forced high streamData  
                    for (int i = 0; i < 2; i++)
                    {
                        var max = (DateTime)endTime;
                        var min = (DateTime)startTime;
                        DateTime alarmStartTime = this.Config.DemoStartTime.Subtract(TimeSpan.Parse("0:16:49"));

                        Tuple<JArray, double> roleData = GrabDataPointsForParameterWithActiveAnnAlarmCustomDateTime(
                                                                        alarmStartTime,
                                                                        min,
                                                                        max,
                                                                        i,
                                                                        i);

                        // The series is computed in both cases; the flag only decides whether it
                        // is stored or an empty array takes its place.
                        if (includeHistoryData)
                            paramDetailRequests.Entities[i].Properties["historyData"] = roleData.Item1;
                        else
                            paramDetailRequests.Entities[i].Properties["historyData"] = new JArray();

                        paramDetailRequests.Entities[i].Properties["value"] = Math.Round(roleData.Item2);
                    }

                    //For forced high parameter details, entity 3 properties (furnance air demand) need to be modified to have forced high streamData
                    int index = paramDetailRoleList[2].Id - 1;
                    // Role Id minus 1 picks the series, as in GetParameterDetails, so this needs
                    // at least three ordered roles.
                    var roleData3 = GrabRoleDataCustomDateTime((DateTime)startTime, (DateTime)endTime, HistoryDataService.ParameterRoleHistoryData[index]);

                    if (includeHistoryData)
                        paramDetailRequests.Entities[2].Properties["historyData"] = roleData3.Item1;
                    else
                        paramDetailRequests.Entities[2].Properties["historyData"] = new JArray();

                    paramDetailRequests.Entities[2].Properties["value"] = Math.Round(roleData3.Item2);
                }
                else if (watchListItemId == 11)
                {
                    //For suppressed alarm parameter details, entity 1 need to be modified to have suppressed alarm streamData  
                    var roleData = GrabRoleDataCustomDateTime((DateTime)startTime, (DateTime)endTime, HistoryDataService.SupAlarmHistoryData);

                    // Only entity 0 of parameter 11 gets the suppressed series; its value is
                    // stored as a rounded number, not as text.
                    if (includeHistoryData)
                        paramDetailRequests.Entities[0].Properties["historyData"] = roleData.Item1;
                    else
                        paramDetailRequests.Entities[0].Properties["historyData"] = new JArray();

                    paramDetailRequests.Entities[0].Properties["value"] = Math.Round(roleData.Item2);
                }
                else
                {
                    for (int i = 0; i < paramDetailRequests.Entities.Count; i++)
                    {
                        // Role i supplies entity i's series, so there must be at least as many
                        // roles as entities.
                        var roleData = GrabRoleDataCustomDateTime((DateTime)startTime, (DateTime)endTime, HistoryDataService.ParameterRoleHistoryData[paramDetailRoleList[i].Id - 1]);

                        if (includeHistoryData)
                            paramDetailRequests.Entities[i].Properties["historyData"] = roleData.Item1;
                        else
                            paramDetailRequests.Entities[i].Properties["historyData"] = new JArray();

                        //For getting watchlist item details
                        double number;
                        string valueText = paramDetailRequests.Entities[i].Properties["value"].ToString();
                        // Only numeric values are replaced, and they are stored as text: a last
                        // value of 67.6 becomes "68". Non-numeric template values stay.
                        if (double.TryParse(valueText, out number))
                        {
                            valueText = Math.Round(roleData.Item2).ToString();
                        }
                        paramDetailRequests.Entities[i].Properties["value"] = valueText;
                    }
                }
            }

            return Task.FromResult(paramDetailRequests);
        }
        /// <summary>
        /// Same as GetSuppressedAlarmDetails, but the suppressed series is laid out from startTime
        /// through the custom-date walk; both bounds must be given. The history is stored whatever
        /// includeHistoryData says.
        /// </summary>
        public Task<ApiData> GetSuppressedAlarmDetailsCustomTimespan(int alarmId, DateTime? startTime = null, DateTime? endTime = null, bool includeHistoryData = true)
        {
            string alarmJson;
            string claimedBy = null;
            string claimedTime = null;
            ApiData suppressAlarmResult;
            using (var db = _store.BeginQuery())
            {
                var alarm = db.All<CannedSuppressedAlarm>().Single(x => x.Id == alarmId);

                if (alarm.ClaimedBy != null && alarm.ClaimedTime != null)
                {
                    claimedBy = alarm.ClaimedBy;
                    claimedTime = alarm.ClaimedTime;
                }

                var timestamp = Config.DemoStartTime.Subtract(TimeSpan.Parse(alarm.TimeSuppressedModifier));
                alarmJson = alarm.Json.Replace(HistoryToken, JsonConvert.SerializeObject(new CannedDataPoint()))
                                  .Replace("#SUPTIMESTAMP#", $"{timestamp:O}");
            }

            suppressAlarmResult = JsonConvert.DeserializeObject<ApiData>(alarmJson);

            var roleData = GrabRoleDataCustomDateTime((DateTime)startTime, (DateTime)endTime, HistoryDataService.SupAlarmHistoryData);

            suppressAlarmResult.Entities[0].Properties["historyData"] = roleData.Item1;

            if (claimedBy != null && claimedTime != null)
            {
                suppressAlarmResult.Properties["claimedBy"] = claimedBy;
                suppressAlarmResult.Properties["claimedTime"] = claimedTime;
                suppressAlarmResult.Properties["canUnclaim"] = true;
            }

            return Task.FromResult(suppressAlarmResult);
        }
        /// <summary>
        /// Returns fixed relay connection data, marked valid, without reading the credentials
        /// passed in, so relay setup succeeds with no network call.
        /// </summary>
        public Task<AzureRelayData> GetAzureRelayData(AzureRelayCredentials hybridConnectionData)
        {
            return Task.FromResult(new AzureRelayData() {
                HybridConnection = new HybridConnection {
                    HcName = "DemoHc",
                    HcNamespace = "DemoNamespace",
                    SendKey = new SendKey {
                        Name = "SendKey",
                        PrimaryKey = "DemoSendKey"
                    },
                    State = (int)AzureRelayHcState.Valid
                },
                ResponseState = (int)AzureRelayJsonResponseState.Valid
            });            
        }
    }
}

/*
 * Declares data operations that return ApiData: watch list, parameter, alarm and custom
 * notification reads, claim and unclaim pairs for alarms and custom notifications, home lists, and
 * relay data. Detail reads come in two forms, one taking a HistoryTimeFrame and the other an
 * explicit start and end time.
 */
using System;
using System.Threading.Tasks;

namespace Velledex.DeltaVMobile.Infrastructure
{
    public interface IDataService
    {
        /// <summary>
        /// lastPollTime is optional and defaults to null, as on the other timeframe-based reads.
        /// </summary>
        Task<ApiData> GetWatchList(string watchListId, DateTime? lastPollTime = null);

        Task<ApiData> GetParameterDetails(int parameterId, HistoryTimeFrame timeframe, DateTime? lastPollTime = null);

        /// <summary>
        /// Both bounds default to null and includeHistoryData defaults to true, matching the other
        /// CustomTimespan variants.
        /// </summary>
        Task<ApiData> GetWatchListItemDetailsCustomTimespan(int watchListItemId, DateTime? startTime = null, DateTime? endTime = null, bool includeHistoryData = true);

        Task<ApiData> GetCustomNotificationDetails(int customNotificationId);

        Task<ApiData> GetAlarmList(int alarmListId);

        Task<ApiData> GetAnnunciatedAlarmDetails(int alarmId, HistoryTimeFrame timeframe, DateTime? lastPollTime = null);

        Task<ApiData> GetAnnunciatedAlarmDetailsCustomTimespan(int alarmId, DateTime? startTime = null, DateTime? endTime = null, bool includeHistoryData = true);

        Task<ApiData> GetSuppressedAlarmDetails(int alarmId, HistoryTimeFrame timeframe, DateTime? lastPollTime = null);

        Task<ApiData> GetSuppressedAlarmDetailsCustomTimespan(int alarmId, DateTime? startTime = null, DateTime? endTime = null, bool includeHistoryData = true);

        Task<ApiData> ClaimAlarm(int alarmId);

        Task<ApiData> UnclaimAlarm(int alarmId);

        Task<ApiData> ClaimCustomNotification(int customNotificationId);

        Task<ApiData> UnclaimCustomNotification(int customNotificationId);

        Task<ApiData> GetActiveCustomNotificationList(DateTime? timestamp = null);

        Task<ApiData> HomeLists(bool includeChildrenMetaData = false);

        Task<Models.AzureRelayModel.AzureRelayData> GetAzureRelayData(Models.AzureRelayCredentials hybridConnectionData);
    }
}

/*
 * Builds relative API paths with query strings for watch lists, alarms, custom notifications and
 * the home screen, and hands them to the injected IHttpClientService, which performs each request.
 * Most public methods format an id into a path and issue a GET, including the claim and unclaim
 * actions; the notification device registration and the relay key request are POSTs. Time filters
 * come from three private builders: GetArgs with a HistoryTimeFrame, GetArgs with a start and end,
 * and GetCustomTimespanArgs. All of them write times converted to UTC in invariant "yyyy-MM-dd
 * HH:mm:ss" form. The suppressed and annunciated alarm variants share one private helper per query
 * shape, so each pair sends identical requests.
 */
using Velledex.DeltaVMobile.Models;
using static Velledex.DeltaVMobile.Models.AzureRelayModel;
using Splat;
using System;
using System.Globalization;
using System.Net.Http;
using System.Threading.Tasks;

namespace Velledex.DeltaVMobile.Infrastructure
{
    public class ApiDataService : IDataService, Notifications.IRemoteNotificationService, IAzureDataService
    {
        /// <summary>
        /// Resolved once from the Splat locator in the constructor and used by every request; if no
        /// IHttpClientService is registered, it stays null and each call fails.
        /// </summary>
        private readonly IHttpClientService _httpClientService;

        public ApiDataService()
        {
            _httpClientService = Locator.Current.GetService<IHttpClientService>();
        }

        public Task<bool> RegisterDeviceForRemoteNotifications(DeviceNotificationsRegistrationModel deviceNotificationsRegistrationModel)
        {
            return _httpClientService.PostApiCall("api/notifications/RegisterDevice", deviceNotificationsRegistrationModel);
        }

        /// <summary>
        /// Uses the send-key client rather than the preconfigured one; a null response or a failure
        /// status yields null, and only a success is deserialized into AzureRelayData.
        /// </summary>
        public async Task<AzureRelayData> GetAzureRelayData(AzureRelayCredentials hybridConnectionData)
        {
            var requestUrl = @"api/RelayAccess/requestkey";
            var httpClient = _httpClientService.GetAzureSendKeyHttpClient();
            var response = await _httpClientService.PostApiCall(httpClient, requestUrl, hybridConnectionData);
            if (response == null || !response.IsSuccessStatusCode)
            {
                return null;
            }
            return await _httpClientService.ProcessApiResponse<AzureRelayData>(response, requestUrl);
        }

        public async Task<ApiData> GetWatchList(string watchListId, DateTime? lastPollTime = null)
        {
            var argumentsList = string.Empty;
            argumentsList += $"api/watchlists/{watchListId}";
            return await _httpClientService.GetApiCall(argumentsList).ConfigureAwait(false);
        }


        /// <summary>
        /// With a poll time and a timeframe the path becomes
        /// api/watchlistitems/{id}?timeStamp=&lt;UTC time&gt;&amp;xaxis=&lt;ValueString&gt;; with
        /// no poll time it is api/watchlistitems/{id}?xaxis=&lt;ValueString&gt;.
        /// </summary>
        public async Task<ApiData> GetParameterDetails(int parameterId, HistoryTimeFrame dataTimeFrame, DateTime? lastPollTime = null)
        {
            var args = GetArgs(dataTimeFrame, lastPollTime);
            var argumentsList = string.Empty;
            argumentsList += $"api/watchlistitems/{parameterId}{args}";
            return await _httpClientService.GetApiCall(argumentsList).ConfigureAwait(false);
        }

        public async Task<ApiData> GetAlarmList(int alarmListId)
        {
            var argumentsList = string.Empty;
            argumentsList += $"api/alarmlists/{alarmListId}";
            return await _httpClientService.GetApiCall(argumentsList).ConfigureAwait(false);
        }

        /// <summary>
        /// With a timeframe, maxTime is passed as the poll time, so the public callers, which pass
        /// lastPollTime as minTime and leave maxTime null, get only the xaxis argument. Without a
        /// timeframe, the start/end overload returns an empty string unless both bounds are given
        /// and max is later than min.
        /// </summary>
        private async Task<ApiData> GetAlarmDetails(int alarmId, HistoryTimeFrame dataTimeFrame, DateTime? minTime, DateTime? maxTime = null)
        {
            string args = dataTimeFrame != null ? GetArgs(dataTimeFrame, maxTime) : GetArgs(minTime, maxTime);

            var argumentsList = string.Empty;
            argumentsList += $"api/alarmlistitems/{alarmId}{args}";
            return await _httpClientService.GetApiCall(argumentsList).ConfigureAwait(false);
        }

        /// <summary>
        /// Produces api/alarmlistitems/{id}/customtimespan, followed by a query only when the range
        /// is valid.
        /// </summary>
        private async Task<ApiData> GetAlarmDetailsCustomTimespan(
            int alarmId,
            DateTime? startTime = null,
            DateTime? endTime = null,
            bool includeHistoryData = true)
        {
            var args = GetCustomTimespanArgs(startTime, endTime, includeHistoryData);

            var endpoint = $"api/alarmlistitems/{alarmId}/customtimespan{args}";
            return await _httpClientService.GetApiCall(endpoint).ConfigureAwait(false);
        }

        public async Task<ApiData> GetActiveCustomNotificationList(DateTime? timestamp = null)
        {
            var argumentsList = string.Empty;
            argumentsList += $"api/watchlists/activecustomnotifications/";
            return await _httpClientService.GetApiCall(argumentsList).ConfigureAwait(false);
        }

        /// <summary>
        /// A bool in an interpolated string formats as "True" or "False", so the default call sends
        /// includeChildrenMetaData=False.
        /// </summary>
        public async Task<ApiData> HomeLists(bool includeChildrenMetaData = false)
        {
            var argumentsList = string.Empty;
            argumentsList += $"api/home?includeChildrenMetaData={includeChildrenMetaData}";
            return await _httpClientService.GetApiCall(argumentsList).ConfigureAwait(false);
        }

        /// <summary>
        /// Forwards lastPollTime as the minimum time with no maximum, the same as
        /// GetAnnunciatedAlarmDetails.
        /// </summary>
        public async Task<ApiData> GetSuppressedAlarmDetails(int alarmId, HistoryTimeFrame dataTimeFrame, DateTime? lastPollTime = null)
        {
            return await GetAlarmDetails(alarmId, dataTimeFrame, lastPollTime);
        }

        public async Task<ApiData> GetAnnunciatedAlarmDetails(int alarmId, HistoryTimeFrame dataTimeFrame, DateTime? lastPollTime = null)
        {
            return await GetAlarmDetails(alarmId, dataTimeFrame, lastPollTime);
        }

        /// <summary>
        /// Claim and unclaim are sent as GETs on the item's path, not as POSTs.
        /// </summary>
        public async Task<ApiData> ClaimAlarm(int alarmId)
        {
            var argumentsList = string.Empty;
            argumentsList += $"api/alarmlistitems/{alarmId}/claim";
            return await _httpClientService.GetApiCall(argumentsList).ConfigureAwait(false);
        }

        public async Task<ApiData> UnclaimAlarm(int alarmId)
        {
            var argumentsList = string.Empty;
            argumentsList += $"api/alarmlistitems/{alarmId}/unclaim";
            return await _httpClientService.GetApiCall(argumentsList).ConfigureAwait(false);
        }

        public async Task<ApiData> ClaimCustomNotification(int customNotificationId)
        {
            var argumentsList = string.Empty;
            argumentsList += $"api/notifications/{customNotificationId}/claim";
            return await _httpClientService.GetApiCall(argumentsList).ConfigureAwait(false);
        }

        public async Task<ApiData> UnclaimCustomNotification(int customNotificationId)
        {
            var argumentsList = string.Empty;
            argumentsList += $"api/notifications/{customNotificationId}/unclaim";
            return await _httpClientService.GetApiCall(argumentsList).ConfigureAwait(false);
        }

        public async Task<ApiData> GetCustomNotificationDetails(int customNotificationId)
        {
            var argumentsList = string.Empty;
            argumentsList += $"api/notifications/{customNotificationId}";
            return await _httpClientService.GetApiCall(argumentsList).ConfigureAwait(false);
        }

        /// <summary>
        /// Instance overload used for polling: it emits an optional timeStamp, then a separator,
        /// then an optional xaxis value.
        /// </summary>
        private string GetArgs(HistoryTimeFrame dataTimeFrame, DateTime? lastPollTime)
        {
            // A null or DateTime.MinValue poll time means no timestamp, so the first poll gets the
            // whole timeframe.
            var args = lastPollTime.HasValue && lastPollTime.Value != DateTime.MinValue
                ? $"?timeStamp={lastPollTime.Value.ToUniversalTime().ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture)}"
                : string.Empty;

            // Appends "&" after a timestamp or "?" otherwise so xaxis can follow; when
            // dataTimeFrame is null the result still ends in that separator, and the empty case is
            // just "?".
            args = args.Contains("?") ? args += "&" : args += "?";

            if (dataTimeFrame != null)
            {
                args += "xaxis=" + dataTimeFrame.ValueString;
            }

            return args;
        }

        /// <summary>
        /// Both bounds are required and max must be strictly later than min; equal times, a missing
        /// max, or a MinValue start all give an empty string.
        /// </summary>
        private static string GetArgs(DateTime? minTime, DateTime? maxTime)
        {
            var isValidMin = minTime.HasValue && minTime.Value != DateTime.MinValue;

            if (isValidMin && maxTime.HasValue && maxTime > minTime)
            {
                // %2B00:00 is the URL-encoded "+00:00" offset appended to each UTC time, which
                // keeps the plus sign from being read as a space.
                return $"?start={minTime.Value.ToUniversalTime().ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture)}%2B00:00&end={maxTime.Value.ToUniversalTime().ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture)}%2B00:00";
            }

            return string.Empty;
        }

        /// <summary>
        /// Uses the same validity rule as the start/end GetArgs; includeHistoryData is only sent
        /// when the range is valid, so an invalid range sends no query at all.
        /// </summary>
        private string GetCustomTimespanArgs(DateTime? startTime, DateTime? endTime, bool includeHistoryData)
        {
            var isValidMin = startTime.HasValue && startTime.Value != DateTime.MinValue;

            if (isValidMin && endTime.HasValue && endTime > startTime)
            {
                return $"?startTime={startTime.Value.ToUniversalTime().ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture)}%2B00:00&endTime={endTime.Value.ToUniversalTime().ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture)}%2B00:00&includeHistoryData={includeHistoryData}";
            }
            return string.Empty;
        }


        /// <summary>
        /// Same shape as the alarm custom-timespan helper, but under api/watchlistitems.
        /// </summary>
        public async Task<ApiData> GetWatchListItemDetailsCustomTimespan(
            int watchListItemId,
            DateTime? startTime = null,
            DateTime? endTime = null,
            bool includeHistoryData = true)
        {
            var args = GetCustomTimespanArgs(startTime, endTime, includeHistoryData);

            var endpoint = $"api/watchlistitems/{watchListItemId}/customtimespan{args}";
            return await _httpClientService.GetApiCall(endpoint).ConfigureAwait(false);
        }

        public async Task<ApiData> GetAnnunciatedAlarmDetailsCustomTimespan(
            int alarmId,
            DateTime? startTime = null,
            DateTime? endTime = null,
            bool includeHistoryData = true)
        {
            return await GetAlarmDetailsCustomTimespan(alarmId, startTime, endTime, includeHistoryData);
        }

        public async Task<ApiData> GetSuppressedAlarmDetailsCustomTimespan(
            int alarmId,
            DateTime? startTime = null,
            DateTime? endTime = null,
            bool includeHistoryData = true)
        {
            return await GetAlarmDetailsCustomTimespan(alarmId, startTime, endTime, includeHistoryData);
        }


        public Config Config { get; set; }
        public IDevice Device { get; set; }
        public IAuthService AuthService { get; set; }
    }
}

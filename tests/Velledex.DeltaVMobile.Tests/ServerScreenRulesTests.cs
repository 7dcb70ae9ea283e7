/*
 * Checks rules the app applies to server data, mostly by calling its helpers directly: the query
 * strings the data service builds, alarm ordering, chart number formats, scale limits and value
 * decimals, claim lookups by server version, comma decimals in history, and the pass-through
 * cache. The last tests show that a failing page load or timed action does not stop later ones.
 * Those install the forms platform and build view models on the main thread. A test that changes
 * the shared Config version restores it in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using MvvmHelpers;
using Newtonsoft.Json;
using Splat;
using Newtonsoft.Json.Linq;
using Velledex.DeltaVMobile.Infrastructure;
using Velledex.DeltaVMobile.Infrastructure.Caching;
using Velledex.DeltaVMobile.Utilities;
using Velledex.DeltaVMobile.ViewModels;
using Velledex.DeltaVMobile.ViewModels.Common;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace Velledex.DeltaVMobile.Tests
{
    public class ServerScreenRulesTests
    {
        [Fact]
        public async Task DataRequestsCarryTheirTimeFramePollTimeAndCustomSpanAsQueryArguments()
        {
            // ApiDataService takes the HTTP service from the locator when it is built, since the
            // recorder still gets every call after being unregistered. Unregistering keeps later
            // tests from resolving it.
            var http = new RecordingHttpClientService();
            Locator.CurrentMutable.RegisterConstant<IHttpClientService>(http);
            var service = new ApiDataService();
            Locator.CurrentMutable.UnregisterCurrent(typeof(IHttpClientService));
            // A fixed UTC time makes the query text exact: 03:04:05 is sent as "2024-01-02
            // 03:04:05".
            var poll = new DateTime(2024, 1, 2, 3, 4, 5, DateTimeKind.Utc);

            await service.GetParameterDetails(7, HistoryTimeFrame.OneHour);
            await service.GetParameterDetails(7, HistoryTimeFrame.TwentyFourHours, poll);
            await service.GetParameterDetails(7, null);
            await service.GetAnnunciatedAlarmDetails(3, HistoryTimeFrame.SixHours, poll);
            await service.GetSuppressedAlarmDetailsCustomTimespan(101, poll, poll.AddHours(2), false);
            await service.GetWatchListItemDetailsCustomTimespan(7, poll, poll);
            await service.HomeLists(true);
            await service.GetActiveCustomNotificationList(poll);

            // The addresses are in call order. A null time frame still leaves a bare "?" and sends
            // no xaxis argument.
            Assert.Equal(new[]
            {
                "api/watchlistitems/7?xaxis=One",
                "api/watchlistitems/7?timeStamp=2024-01-02 03:04:05&xaxis=TwentyFour",
                "api/watchlistitems/7?",
                // The poll time is not sent for alarms: every poll asks for the whole frame.
                "api/alarmlistitems/3?xaxis=Six",
                "api/alarmlistitems/101/customtimespan?startTime=2024-01-02 03:04:05%2B00:00&endTime=2024-01-02 05:04:05%2B00:00&includeHistoryData=False",
                // An empty span sends no arguments.
                "api/watchlistitems/7/customtimespan",
                "api/home?includeChildrenMetaData=True",
                "api/watchlists/activecustomnotifications/",
            }, http.Urls);
        }

        [Fact]
        public void AlarmsAreOrderedByStateThenPriorityThenTimeIn()
        {
            var now = DateTime.UtcNow;
            // Local factory so each row below reads as name, state, priority and time in.
            AlarmViewModel Alarm(string name, string state, int priority, DateTime? timeIn)
            {
                return new AlarmViewModel { ModuleTagName = name, State = state, PriorityInt = priority, TimeIn = timeIn };
            }
            var alarms = new[]
            {
                Alarm("acked", "ACTACK", 15, now),
                Alarm("low", "ACTUNACK", 7, now),
                Alarm("older", "actunack", 11, now.AddMinutes(-5)),
                Alarm("newer", "ACTUNACK", 11, now),
                Alarm("no time", "ACTUNACK", 11, null),
                Alarm("inactive", "INACTUNACK", 15, now),
                Alarm("suppressed", "OPSUP", 15, now),
                Alarm("other", "INACTACK", 15, now),
            };

            // The alarm list shows them in descending order.
            Assert.Equal(new[] { "newer", "older", "no time", "low", "inactive", "acked", "suppressed", "other" },
                alarms.OrderByDescending(x => x, new AlarmViewModelComparer()).Select(x => x.ModuleTagName));
        }

        [Fact]
        public void ChartRangesGetTheirNumberFormatsLimitsAndValuesTheirDecimals()
        {
            // A span of 100000 switches to scientific notation; so does -200000 to -199999, where
            // the span is only 1 but the values are large.
            Assert.Equal("0.00E+00;-0.00E+00", ChartFormattingHelper.GetNumericFormatForRange(0, 100000));
            Assert.Equal("0.00E+00;-0.00E+00", ChartFormattingHelper.GetNumericFormatForRange(-200000, -199999));
            // A span of 1000 shows whole numbers on the axis, while the cursor keeps one decimal
            // more.
            Assert.Equal("#0;-#0", ChartFormattingHelper.GetNumericFormatForRange(0, 1000));
            Assert.Equal("#0.0;-#0.0", ChartFormattingHelper.GetNumericFormatForCursor(0, 1000));
            Assert.Equal("#0.00;-#0.00", ChartFormattingHelper.GetNumericFormatForRange(0, 5));
            Assert.Equal("#0.00;-#0.00", ChartFormattingHelper.GetNumericFormatForCursor(0, 5));
            // Below a span of 1 the steps' longest decimal part decides: 0.1 / 5 gives steps of 0.02.
            Assert.Equal("#0.00;-#0.00", ChartFormattingHelper.GetNumericFormatForRange(0, 0.1));
            // A span of 0.0005 with steps of 0.0001 needs four decimals.
            Assert.Equal("#0.0000;-#0.0000", ChartFormattingHelper.GetNumericFormatForRange(1.0001, 1.0006));

            var line1 = Line(double.NaN, 4, 2);
            var line2 = Line(double.NaN, double.NaN);
            var line3 = Line(-3, 9);
            string Limits(double? scaleMin, double? scaleMax, ObservableRangeCollection<TrendViewModel> first, ObservableRangeCollection<TrendViewModel> second, ObservableRangeCollection<TrendViewModel> third)
            {
                return ChartFormattingHelper.GetMinimumLinePointsValue(scaleMin, first, second, third) + " " + ChartFormattingHelper.GetMaximumLinePointsValue(scaleMax, first, second, third);
            }
            // A scale limit wins; without one the lines' values count, NaN gaps left out (a line of gaps only counts 0).
            Assert.Equal("0 100", Limits(0, 100, line1, line2, line3));
            // With no scale limits, line1 gives 2 and 4 and line3 gives -3 and 9, so the overall
            // limits are -3 and 9.
            Assert.Equal("-3 9", Limits(null, null, line1, line2, line3));
            Assert.Equal("2 4", Limits(null, null, line1, null, null));
            Assert.Equal("0 0", Limits(null, null, line2, null, null));

            // Values take the server's decimals from version 3 on (1 when it sends none), and come as sent before.
            Assert.Equal("2.35", ChartFormattingHelper.Convert("2.345", "2", 3));
            // With no decimals sent, the value gets one decimal, so 2.345 shows as 2.3; at two
            // decimals it rounds to 2.35.
            Assert.Equal("2.3", ChartFormattingHelper.Convert("2.345", "", 3));
            Assert.Equal("2.345", ChartFormattingHelper.Convert("2.345", "2", 2));
            // Text that is not a number passes through unchanged.
            Assert.Equal("Open", ChartFormattingHelper.Convert("Open", "2", 3));
        }

        [Fact]
        public async Task NotificationClaimsAreLookedUpAndShownOnlyFromVersionThree()
        {
            AndroidHost.Launch();
            var config = Config.GetInstance();
            // The current version is kept so the finally block can restore it for other tests.
            var version = config.Version;
            // One active notification with id 2 on item 5, and one entity with id 5.
            var data = JsonConvert.DeserializeObject<ApiData>(@"{
                ""properties"": { ""activeCustomNotifications"": [ { ""id"": 2, ""watchListItemId"": 5, ""title"": ""O2 Trim Active"" } ] },
                ""entities"": [ { ""properties"": { ""id"": 5 } } ] }");
            var claims = new Dictionary<int, string> { { 2, "engineer" } };
            var notifications = new ObservableRangeCollection<ParameterNotification>();
            try
            {
                config.Version = 2;
                // Below version 3, no claim lookups are made and every lookup returns empty.
                Assert.Empty(await data.GetNotifClaimUsers());
                Assert.Empty(await ViewModels.WatchListPage.ApiDataExtensions.GetClaimedNotif(data));
                Assert.Empty(await ViewModels.CustomNotificationPage.ApiDataExtensions.GetClaimedNotif(data));
                notifications.GetParameterNotifications(data, claims);
                // Below version 3, the notification is built from the entity alone: id 0, detail
                // 5, no overlay.
                Assert.Equal((0, 5, ""), (notifications[0].Id, notifications[0].DetailId, notifications[0].OverlayPath));

                config.Version = 3;
                // A parameter without active notifications has no claims to look up.
                Assert.Empty(await new ApiData().GetNotifClaimUsers());
                notifications.GetParameterNotifications(data, claims);
                // At version 3 the notification takes id 2, and because the claims map holds id 2
                // it gets the claim overlay and flag. Single shows the call refilled the
                // collection rather than appending to it.
                Assert.Equal((2, 5, "claim_overlay.png", "cn_flag.png"), (notifications.Single().Id, notifications[0].DetailId, notifications[0].OverlayPath, notifications[0].NotificationFlag));
            }
            finally
            {
                config.Version = version;
            }
        }

        [Fact]
        public void ChartHistoryReadsDecimalCommasInEveryValue()
        {
            var chart = new ChartViewModel(1);
            chart.SetChartData(0, JArray.Parse(@"[
                { ""timestamp"": ""2024-01-02T03:04:00Z"", ""value"": ""12"", ""quality"": ""Good"" },
                { ""timestamp"": ""2024-01-02T03:05:00Z"", ""value"": ""12,5"", ""quality"": ""Good"" } ]"));

            // "12,5" is read as 12.5, so a decimal comma is accepted in every value.
            Assert.Equal(new[] { 12, 12.5 }, chart.ChartHistories[0].Select(x => x.Value));
        }

        [Fact]
        public void PassThruCacheAnswersFromTheCacheWhileAnEntryIsStored()
        {
            var cache = new InMemoryCacheService();
            var calls = 0;

            Assert.Equal(1, cache.PassThruCache("7", () => ++calls));
            // The second call with key "7" returns the stored 1 without running the factory, so
            // calls stays at 1.
            Assert.Equal(1, cache.PassThruCache("7", () => ++calls));
            Assert.Equal(1, calls);
        }

        [Fact]
        public void AFailedPageLoadEndsSoThatTheNextRefreshLoadsAgain()
        {
            FormsPlatform.Install();
            var page = FormsPlatform.RunOnMainThread(() => new FailingFirstLoad());

            // The first refresh's load throws, and refreshing must still end; otherwise the second
            // refresh would not load again.
            FormsPlatform.RunOnMainThread(() => page.RefreshCommandHandler());
            AndroidHost.WaitFor(() => page.Loads == 1 && !page.IsRefreshing);
            FormsPlatform.RunOnMainThread(() => page.RefreshCommandHandler());
            // Up to 3 seconds for the second load, as it must wait until the first refresh has
            // fully ended.
            AndroidHost.WaitFor(() => page.Loads == 2 && !page.IsRefreshing, seconds: 3);
        }

        [Fact]
        public void TimedActionsRunAgainAfterOneThrows()
        {
            FormsPlatform.Install();
            var timed = FormsPlatform.RunOnMainThread(() => new FailingFirstTimedAction());

            // At 200 ms a tick, two runs within 3 seconds show the timer kept going after the
            // first run threw.
            AndroidHost.WaitFor(() => timed.Runs >= 2, seconds: 3);
            // Stopping the timer keeps it from ticking into later tests.
            FormsPlatform.RunOnMainThread(() => timed.StopTimer());
        }

        /// <summary>
        /// A page whose first load fails, as on a lost connection.
        /// </summary>
        private class FailingFirstLoad : BaseAppViewModel
        {
            public int Loads { get; private set; }

            public override Task LoadPageCommandHook()
            {
                // Only the first load fails, with the same exception type a lost connection gives.
                return ++Loads == 1 ? Task.FromException(new HttpRequestException()) : Task.CompletedTask;
            }
        }

        /// <summary>
        /// A timed action every 200 ms whose first run fails.
        /// </summary>
        private class FailingFirstTimedAction : BaseTimedViewModel
        {
            public FailingFirstTimedAction()
            {
                // Only the first run fails; later runs succeed and keep counting.
                TimedActions.Add(new TimeSpanAction(false, TimeSpan.FromMilliseconds(200),
                    () => ++Runs == 1 ? Task.FromException(new HttpRequestException()) : Task.CompletedTask));
                StartTimer();
                // The timer is started and then kick-started, so the first run happens without
                // waiting a full interval.
                KickStartTimer();
            }

            public int Runs { get; private set; }

            /// <summary>
            /// The page load itself does nothing, so only the timed action is under test.
            /// </summary>
            public override Task LoadPageCommandHook() => Task.CompletedTask;
        }

        private static ObservableRangeCollection<TrendViewModel> Line(params double[] values)
        {
            // One trend point per value; NaN stands for a gap in the line.
            return new ObservableRangeCollection<TrendViewModel>(values.Select(x => new TrendViewModel { Value = x }));
        }

        /// <summary>
        /// Records the addresses the data service asks for, and answers nothing.
        /// </summary>
        private class RecordingHttpClientService : IHttpClientService
        {
            /// <summary>
            /// Addresses in the order they were requested, for the exact comparison in the first
            /// test.
            /// </summary>
            public List<string> Urls { get; } = new List<string>();

            public Task<ApiData> GetApiCall(string requestUrl, bool autoReauth = true)
            {
                Urls.Add(requestUrl);
                // Answers null for every request, so the data service calls above must accept a
                // null reply without failing.
                return Task.FromResult<ApiData>(null);
            }

            /// <summary>
            /// The remaining members throw, so any use of them outside GetApiCall fails the test.
            /// </summary>
            public Task<bool> PostApiCall<TPostModel>(string url, TPostModel model) => throw new NotSupportedException();

            public Task<HttpResponseMessage> PostApiCall<TPostModel>(HttpClient client, string url, TPostModel model) => throw new NotSupportedException();

            public Task<TResponseModel> ProcessApiResponse<TResponseModel>(HttpResponseMessage rawResponse, string requestUrl) => throw new NotSupportedException();

            public HttpClient GetPreconfiguredHttpClient() => throw new NotSupportedException();

            public HttpClient GetAzureSendKeyHttpClient() => throw new NotSupportedException();

            public string GetAppendedUrl(string url) => throw new NotSupportedException();
        }
    }
}

/*
 * Starts a local API server, logs in through the Login page and drives the app's pages from there:
 * home lists, alarm lists, alarm details, watch lists, parameter details and custom notifications.
 * Each check compares what the view models show with the server's plant data. Each test owns its
 * server and reaches its pages only by tapping list rows and clicking buttons on the main thread.
 * AndroidHost.WaitFor then holds the test until the asynchronous loads and polls have settled.
 * Tests change server.State.Plant so that the next poll brings something new, and read
 * server.State.Requests through Requests to see which API calls the app made. Helpers such as
 * LogIn, OpenAlarmList and BackToTheSuppressedAlarm retrace the same navigation, so every test
 * starts from a known page stack.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using ApiServer;
using Plugin.Connectivity;
using Velledex.DeltaVMobile.Custom;
using Velledex.DeltaVMobile.ViewModels;
using Velledex.DeltaVMobile.ViewModels.HomePage;
using Velledex.DeltaVMobile.Views;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace Velledex.DeltaVMobile.Tests
{
    public class ServerScreensTests
    {
        [Fact]
        public void HomeListShowsBothKindsOfListsWithCountsAndSearchesFiltersRefreshesAndOpensThem()
        {
            // A fresh server per test, disposed when the test ends, so plant changes made here
            // never reach another test.
            using var server = ServerHost.Start();
            var home = LogIn(server);
            var vm = home.ViewModel;
            // Subscribed before the filter, search and refresh below, so the check read near the
            // end covers every change they cause.
            var onMainThread = ChangedOnMainThreadOnly(vm.FilteredListViewModels);

            // Two watch lists come first, then two alarm lists; the alarm filter below leaves
            // exactly the last two.
            Assert.Equal(new[] { "Boiler Overview", "Feedwater", "Boiler Alarms", "Feedwater Alarms" }, vm.FilteredListViewModels.Select(x => x.ListName));
            var boiler = vm.FilteredListViewModels[0];
            // Counts joins each status count as JsonKey=Value. A watch list reports four counts,
            // and an alarm list reports the three below.
            Assert.Equal("itemCount=6 alarmCount=3 activeCustomNotificationCount=4 abnormalCount=1", Counts(boiler));
            Assert.Equal("cn_list", boiler.IconPath);
            var alarms = vm.FilteredListViewModels[2];
            Assert.Equal("activeCount=3 inactiveCount=1 suppressedCount=1", Counts(alarms));
            Assert.Equal(("Alarm_List", "Circle05_active"), (alarms.IconPath, alarms.OverlayPath));

            // The filter is applied asynchronously, so the count is awaited rather than read at
            // once.
            Click(home, "BtnAlarmLists");
            AndroidHost.WaitFor(() => vm.FilteredListViewModels.Count == 2);
            Assert.All(vm.FilteredListViewModels, x => Assert.Equal("Alarm", x.ListViewType));
            // Back to all lists before searching, so the search result is not narrowed by the
            // alarm filter as well.
            Click(home, "BtnAllLists");
            // TI-10-601 is a watch item of Feedwater and the tag of a suppressed alarm of Feedwater Alarms.
            FormsPlatform.RunOnMainThread(() => vm.SearchText = "ti-10-601");
            // The lower-case query finds the upper-case tag, so the search ignores case. It
            // matches one watch list and one alarm list.
            AndroidHost.WaitFor(() => vm.FilteredListViewModels.Count == 2);
            Assert.Equal(new[] { "Feedwater", "Feedwater Alarms" }, vm.FilteredListViewModels.Select(x => x.ListName));
            FormsPlatform.RunOnMainThread(() => vm.SearchText = "");
            AndroidHost.WaitFor(() => vm.FilteredListViewModels.Count == 4);

            // Counts home requests before the refresh. One refresh must add exactly two, and
            // IsRefreshing must be off again before the wait ends.
            var homeRequests = Requests(server, "/api/home?").Length;
            FormsPlatform.RunOnMainThread(() => vm.RefreshCommand.Execute(null));
            AndroidHost.WaitFor(() => Requests(server, "/api/home?").Length == homeRequests + 2 && !vm.IsRefreshing);
            Assert.True(onMainThread());

            // The fourth row is Feedwater Alarms, and the page it opens carries that row's list
            // id, 2.
            Tap(home, "HomeLv", vm.FilteredListViewModels[3]);
            var list = Open<AlarmListPage>().ViewModel;
            Assert.Equal(2, list.AlarmListId);
            Assert.Equal("Feedwater Alarms", list.PageTitle);
        }

        [Fact]
        public void AlarmListShowsAnnunciatedAndSuppressedAlarmsSearchesPollsAndOpensDetails()
        {
            using var server = ServerHost.Start();
            var page = OpenAlarmList(server);
            var vm = page.ViewModel;
            // Subscribed after the initial load, so only the search, tab switch and poll changes
            // are checked.
            var onMainThread = ChangedOnMainThreadOnly(vm.FilteredAlarms);

            // Each tab's label carries its count: four annunciated alarms and one suppressed.
            Assert.Equal(new[] { "Annunciated (4)", "Suppressed (1)" }, vm.SwitchViewModel.SwitchOptions.Select(x => x.Label));
            Assert.Equal("3 active 1 inactive", $"{vm.LblOneNum} {vm.LblOneText} {vm.LblTwoNum} {vm.LblTwoText}");
            // Unacknowledged active alarms first, by priority, then the inactive one, then the acknowledged one.
            Assert.Equal(new[] { 1, 4, 3, 2 }, vm.FilteredAlarms.Select(x => x.Id));
            var first = vm.FilteredAlarms[0];
            Assert.Equal(("Fuel flow high high", "FIC-10-301", "HI_HI", "Circle05_active", "7m"),
                (first.AlarmOrModuleDescription, first.ModuleTagName, first.PrimaryAlarm, first.IconPath, first.Timer));
            // Only alarm 2's row is checked for the claim overlay.
            Assert.Equal("claim_overlay.png", vm.FilteredAlarms.Single(x => x.Id == 2).OverlayPath);

            // Searching for drum leaves alarm 3 alone.
            FormsPlatform.RunOnMainThread(() => vm.SearchText = "drum");
            AndroidHost.WaitFor(() => vm.FilteredAlarms.Count == 1);
            Assert.Equal(3, vm.FilteredAlarms[0].Id);
            FormsPlatform.RunOnMainThread(() => vm.SearchText = "");
            // The search is cleared first, so the tab switch filters the full list. The wait also
            // checks the label, because a count of 1 could still come from the drum search before
            // the clear is applied.
            Click(page, "BtnSuppressed");
            AndroidHost.WaitFor(() => vm.FilteredAlarms.Count == 1 && vm.LblOneText == "shelved");
            Assert.Equal("1 shelved 0 OOS", $"{vm.LblOneNum} {vm.LblOneText} {vm.LblTwoNum} {vm.LblTwoText}");
            // The suppressed alarm 101 is shelved, so its row shows the clock overlay.
            Assert.Equal((101, "clock_overlay.png"), (vm.FilteredAlarms[0].Id, vm.FilteredAlarms[0].OverlayPath));

            // Polls every Config.PollingIntervalInSeconds (3 s) while the page is shown, and shows what they bring:
            // here Feedwater's out-of-service alarm joins the list.
            var polls = Requests(server, "/api/alarmlists/1").Length;
            // AlarmLists[0] is the list opened by OpenAlarmList, whose polls request
            // /api/alarmlists/1.
            var list = server.State.Plant.AlarmLists[0];
            list.AlarmIds = list.AlarmIds.Append(102).ToList();
            // Waits for one poll first, so the stopwatch starts on a poll. Two more polls at 3 s
            // each take about 6 s, asserted loosely as 4 to 10 s.
            AndroidHost.WaitFor(() => Requests(server, "/api/alarmlists/1").Length == polls + 1);
            var watch = Stopwatch.StartNew();
            AndroidHost.WaitFor(() => Requests(server, "/api/alarmlists/1").Length == polls + 3);
            Assert.InRange(watch.Elapsed.TotalSeconds, 4, 10);
            // Alarm 102 raises the Suppressed count to 2 and the out-of-service label to 1.
            Assert.Equal(new[] { "Annunciated (4)", "Suppressed (2)" }, vm.SwitchViewModel.SwitchOptions.Select(x => x.Label));
            Assert.Equal("1 shelved 1 OOS", $"{vm.LblOneNum} {vm.LblOneText} {vm.LblTwoNum} {vm.LblTwoText}");
            // The rows are sorted before comparing, because the order of the suppressed rows is
            // not what is checked here.
            Assert.Equal(new[] { 101, 102 }, vm.FilteredAlarms.Select(x => x.Id).OrderBy(x => x));
            Assert.True(onMainThread());

            Tap(page, "AlarmLv", vm.FilteredAlarms.Single(x => x.Id == 101));
            // A row on the Suppressed tab opens the suppressed-alarm details, not the annunciated
            // one.
            Assert.Equal(101, Open<SupAlarmDetailsPage>().ViewModel.Id);

            // Back from the details, the list polls on: the out-of-service alarm leaves it again.
            Back<AlarmListPage>();
            // Waits until no load is running, so the removal below is seen by a load that starts
            // after it.
            AndroidHost.WaitFor(() => !vm.RunLoad);
            list.AlarmIds = list.AlarmIds.Where(x => x != 102).ToList();
            // Alarm 102 leaves, which shows polling resumed after coming back from the details.
            AndroidHost.WaitFor(() => vm.FilteredAlarms.Count == 1);
        }

        [Fact]
        public void AlarmDetailsShowFieldsTimesAndATrendForEachTimeFrameAndACustomSpan()
        {
            using var server = ServerHost.Start();
            var list = OpenAlarmList(server);
            // FilteredAlarms[0] is alarm 1, the first in the sorted list, so the annunciated
            // details open.
            Tap(list, "AlarmLv", list.ViewModel.FilteredAlarms[0]);
            var page = Open<AnnAlarmDetailsPage>();
            var vm = page.ViewModel;
            // ShowLoading turns off only after the first load, so the fields read below are
            // filled.
            AndroidHost.WaitFor(() => !vm.ShowLoading);

            Assert.Equal(("FIC-10-301 - HI_HI", "HI_HI : PV", "Fuel gas flow control", "FIC-10-301 / PV"),
                (vm.TagAndAlarmDisplay, vm.AlarmNameAndAttribute, vm.AlarmOrModuleDescription, vm.TagAndRoleDisplay));
            // The alarm came in 7 minutes ago and has 15 minutes to respond. That leaves about 8
            // minutes, so the countdown starts with 00:0.
            Assert.Equal(("7m ago", "(15 minutes)"), (vm.TimeInCountDownDisplay, vm.TimeToRespondText));
            Assert.StartsWith("00:0", vm.TimeLeftToRespondDisplay);
            Assert.True(vm.ShowTimeToRespondPanel && vm.ShowRecommendedAction && vm.ShowClaimAlarmButton);
            Assert.Equal("Reduce firing rate and check the fuel valve.", vm.RecommendedAction);
            // The first trend request asks for the one-hour axis, named One in its query.
            Assert.Contains("/api/alarmlistitems/1?xaxis=One", Requests(server, "/api/alarmlistitems/"));
            AssertTrend(vm.ChartVm, TimeSpan.FromHours(1));
            // The second chart line holds the value 85 at every point.
            Assert.All(vm.ChartVm.ChartHistories[1], x => Assert.Equal(85, x.Value));

            // The wait covers both the six-hour request and a reloaded first line. The request
            // alone could be seen while the chart still holds the old data.
            Click(page, "Btn6hr");
            AndroidHost.WaitFor(() => Requests(server, "/api/alarmlistitems/1?xaxis=Six").Any() && vm.ChartVm.ChartHistories[0].Count > 1);
            AssertTrend(vm.ChartVm, TimeSpan.FromHours(6));

            // A two-hour span starting three hours back. The query built by SpanQuery must match
            // the app's request exactly.
            var start = ApplyCustomSpan(page, hours: 2);
            AndroidHost.WaitFor(() => Requests(server, "/api/alarmlistitems/1/customtimespan?" + SpanQuery(start, 2)).Any() && !vm.ShowLoading);
            // The custom span sets the axis to exactly the chosen start and end.
            Assert.Equal((start, start.AddHours(2)), (vm.ChartVm.XAxisMin, vm.ChartVm.XAxisMax));
            AssertTrend(vm.ChartVm, TimeSpan.FromHours(2));

            var suppressed = BackToTheSuppressedAlarm(list);
            Assert.Equal(("Sensor replacement scheduled", true, "30m ago", "clock_overlay.png"),
                (suppressed.SuppressionReason, suppressed.IsShelved, suppressed.TimeSuppressedCountDownDisplay, suppressed.OverlayPath));
            // Only the leading digits are compared, because the remaining time keeps counting down
            // while the test runs.
            Assert.StartsWith("00:01:2", suppressed.TimeLeftTillUnshelvedDisplay);
            AssertTrend(suppressed.ChartVm, TimeSpan.FromHours(1));
        }

        [Fact]
        public void AlarmDetailsFollowTheAlarmsDescriptionStateAndSuppression()
        {
            using var server = ServerHost.Start();
            var plant = server.State.Plant;
            // With the module description removed, the title falls back to the alarm's own
            // description, as asserted below.
            plant.FindAlarm(1).ModuleDescription = null;
            // Unshelved, so the suppressed alarm has neither the shelved nor the out-of-service
            // state checked at the end.
            plant.FindAlarm(101).IsShelved = false;
            var list = OpenAlarmList(server);
            Tap(list, "AlarmLv", list.ViewModel.FilteredAlarms.Single(x => x.Id == 1));
            var page = Open<AnnAlarmDetailsPage>();
            var vm = page.ViewModel;
            // Starts true and follows LoadPageCommand.IsExecuting, so the wait below cannot pass
            // before the command reports its first value.
            var loading = true;
            vm.LoadPageCommand.IsExecuting.Subscribe(x => loading = x);
            // The first load ends before the refresh below, which a running load would swallow.
            AndroidHost.WaitFor(() => !vm.ShowLoading && !loading);
            // Without a module description the title is the alarm's own description.
            Assert.Equal(("Fuel flow high high", "Circle05_active"), (page.Title, vm.IconPath));

            // The server reads plant state on its own threads. Holding State.Lock keeps this
            // change out of the middle of a request.
            lock (server.State.Lock)
            {
                // The alarm turns inactive and unacknowledged, which the refresh must show as the
                // inactive icon.
                plant.FindAlarm(1).State = "INACTUNACK";
            }
            FormsPlatform.RunOnMainThread(() => vm.RefreshCommand.Execute(null));
            // RunLoad turns off once the refresh's load has finished, so the icon read next is the
            // reloaded one.
            AndroidHost.WaitFor(() => !vm.RunLoad);
            Assert.Equal("Circle05_inactive", vm.IconPath);

            // Suppressed, but neither shelved nor out of service: the server's overlay, no clock.
            var suppressed = BackToTheSuppressedAlarm(list);
            // Overlay is empty here, where a shelved alarm would show the clock.
            Assert.Equal((101, ""), (suppressed.Id, suppressed.Overlay));
        }

        [Fact]
        public void ClaimingAndUnclaimingAnAlarmAndANotificationChangesTheServerAndShowsWhoClaimed()
        {
            using var server = ServerHost.Start();
            var list = OpenAlarmList(server);
            Tap(list, "AlarmLv", list.ViewModel.FilteredAlarms[0]);
            var alarm = Open<AnnAlarmDetailsPage>().ViewModel;
            AndroidHost.WaitFor(() => !alarm.ShowLoading);

            // The cast to ICommand runs the command the way a bound button would.
            FormsPlatform.RunOnMainThread(() => ((ICommand)alarm.ClaimAlarmCommand).Execute(null));
            AndroidHost.WaitFor(() => alarm.ClaimedByUser == "operator");
            // The server keys alarm claims by alarm id, and the user is the name logged in with.
            Assert.Equal("operator", server.State.AlarmClaims[1].User);
            Assert.True(alarm.ShowClaimAlarm && alarm.ShowClaimedAlarmInfo && alarm.ShowUnclaimAlarmButton && !alarm.ShowClaimAlarmButton);
            // Claiming turns on the claim overlay on the details page itself.
            Assert.Equal("claim", alarm.Overlay);
            FormsPlatform.RunOnMainThread(() => ((ICommand)alarm.UnclaimAlarmCommand).Execute(null));
            AndroidHost.WaitFor(() => alarm.ClaimedByUser == "");
            // Unclaiming removes the server's entry, rather than leaving it with an empty user.
            Assert.False(server.State.AlarmClaims.ContainsKey(1));
            Assert.True(alarm.ShowClaimAlarmButton && !alarm.ShowClaimedAlarmInfo);

            // OpenO2Notification leaves the alarm details through the alarm list and the home
            // page, then opens O2 Control's O2 Low notification.
            var notification = OpenO2Notification("O2 Low");
            FormsPlatform.RunOnMainThread(() => ((ICommand)notification.ClaimCommand).Execute(null));
            AndroidHost.WaitFor(() => notification.ClaimedByUser == "operator");
            // Notification claims are kept apart from alarm claims. O2 Low is key 1.
            Assert.Equal("operator", server.State.NotificationClaims[1].User);
            Assert.True(notification.ShowClaimedNotificationInfo && notification.ShowUnclaimButton);
            FormsPlatform.RunOnMainThread(() => ((ICommand)notification.UnclaimCommand).Execute(null));
            AndroidHost.WaitFor(() => notification.ClaimedByUser == "");
            Assert.False(server.State.NotificationClaims.ContainsKey(1));
            Assert.True(notification.ShowClaimButton);
        }

        [Fact]
        public void WatchListAndParameterDetailsShowValuesTrendsScalesConditionsAlarmsAndNotifications()
        {
            using var server = ServerHost.Start();
            var home = LogIn(server);
            // The first row is Boiler Overview, whose six parameters the wait below expects.
            Tap(home, "HomeLv", home.ViewModel.FilteredListViewModels[0]);
            var page = Open<WatchListPage>();
            var watch = page.ViewModel;
            AndroidHost.WaitFor(() => watch.FilteredParameterViewModels.Count == 6);
            // Subscribed once the six rows are in, so only the search and poll changes are
            // checked.
            var onMainThread = ChangedOnMainThreadOnly(watch.FilteredParameterViewModels);

            Assert.Equal("Boiler Overview", watch.PageTitle);
            var o2 = watch.FilteredParameterViewModels[1];
            // Each row keeps a trend tail of 20 points.
            Assert.Equal(("O2 Control", "AIC-10-401", "%", "Circle05_active", 20), (o2.FriendlyName, o2.TagId, o2.Unit, o2.IconPath, o2.TrendTail.Count));
            // The live value is shown with one decimal.
            Assert.Matches(@"^\d+\.\d$", o2.Value);
            Assert.Equal(new[] { "Triangle03_active", "Circle05_active", "cn_flag", "Circle05_active", "cn_flag", "abnormal_sign" },
                watch.FilteredParameterViewModels.Select(x => x.IconPath));
            // A poll looks up the notifications' claims: O2 Control's second one is claimed.
            AndroidHost.WaitFor(() => o2.OverlayPath == "claim_overlay.png");
            // The search matches two tags. One of them belongs to Air Flow, item 7, which is
            // removed from the list next.
            FormsPlatform.RunOnMainThread(() => watch.ParameterSearchText = "fic-10-30");
            AndroidHost.WaitFor(() => watch.FilteredParameterViewModels.Count == 2);
            // Air Flow leaves the list: a poll drops its row, and it stays gone when the search is cleared.
            var list = server.State.Plant.WatchLists[0];
            // Removes item 7 from the watch list on the server, so the next poll drops its row.
            list.ItemIds = list.ItemIds.Where(x => x != 7).ToList();
            AndroidHost.WaitFor(() => watch.FilteredParameterViewModels.Count == 1);
            FormsPlatform.RunOnMainThread(() => watch.ParameterSearchText = "");
            // Waits for at least five rows, then asserts exactly five names, so a returning sixth
            // row would fail the assert.
            AndroidHost.WaitFor(() => watch.FilteredParameterViewModels.Count >= 5);
            Assert.Equal(new[] { "Steam Header Pressure", "O2 Control", "Drum Level", "Fuel Flow", "Stack Temperature" },
                watch.FilteredParameterViewModels.Select(x => x.FriendlyName));
            Assert.True(onMainThread());

            Tap(page, "ParameterLv", o2);
            var details = Open<ParameterDetailsPage>();
            var vm = details.ViewModel;
            // The wait needs both the details and every chart line holding more than one point
            // before the fields are read.
            AndroidHost.WaitFor(() => vm.DetailsLoaded && vm.ChartVm.ChartHistories.All(x => x.Count > 1));
            Assert.Equal(("O2 Control", "BOILER10:Plant/Area10/Boiler10", "CAS/AUTO"), (vm.ParameterName, vm.TagPath, vm.DisplayMode));
            // The three process values come in the order PV, SP, OUT.
            Assert.Equal(new[] { "PV %", "SP %", "OUT %" }, vm.ProcessDatas.Select(x => x.Label + " " + x.Unit));
            Assert.Equal("3.0", vm.ProcessDatas[1].Value);
            Assert.Equal(("PV Scale", "0 - 10"), (vm.ScaleLabel, vm.ScaleValue));
            Assert.Equal(new[] { "Trim at high limit" }, vm.ParameterConditions.Select(x => x.ConditionName));
            Assert.True(vm.ShowAlarms);
            Assert.Equal("DEV Circle05_active 3m ago", string.Join(",", vm.ParametersAlarmsAndTimeNew.Select(x => $"{x.AlarmNameNew} {x.Icon} {x.TimeAgo}")));
            // O2 Low shows a trailing space because it has no overlay, while O2 Trim Active is
            // claimed.
            Assert.Equal(new[] { "O2 Low ", "O2 Trim Active claim_overlay.png" }, vm.ParameterNotifications.Select(x => x.Title + " " + x.OverlayPath));
            AssertTrend(vm.ChartVm, TimeSpan.FromHours(1));

            // The argument "2" picks the third process value, OUT. The label, scale text and
            // chart's Y axis all follow it.
            FormsPlatform.RunOnMainThread(() => ((ICommand)vm.ChangeScaleCommand).Execute("2"));
            AndroidHost.WaitFor(() => vm.ScaleLabel == "OUT Scale");
            Assert.Equal(("0 - 100", 100d), (vm.ScaleValue, vm.ChartVm.YAxisMax));

            Click(details, "Btn24hr");
            // The wait covers both the 24-hour request and a reloaded first line.
            AndroidHost.WaitFor(() => Requests(server, "/api/watchlistitems/2?xaxis=TwentyFour").Any() && vm.ChartVm.ChartHistories[0].Count > 1);
            AssertTrend(vm.ChartVm, TimeSpan.FromHours(24));
            // A four-hour span starting five hours back. It must reach the watch-list item's
            // customtimespan endpoint with the same query.
            var start = ApplyCustomSpan(details, hours: 4);
            AndroidHost.WaitFor(() => Requests(server, "/api/watchlistitems/2/customtimespan?" + SpanQuery(start, 4)).Any() && !vm.ShowLoading);
            Assert.Equal((start, start.AddHours(4)), (vm.ChartVm.XAxisMin, vm.ChartVm.XAxisMax));
            AssertTrend(vm.ChartVm, TimeSpan.FromHours(4));

            // Runs the command with the first notification, O2 Low, the way selecting its row
            // would.
            FormsPlatform.RunOnMainThread(() => ((ICommand)vm.NotificationSelectedCommand).Execute(vm.ParameterNotifications[0]));
            Assert.Equal("O2 Low", Open<CustomNotificationDetailsPage>().ViewModel.NotificationName);
        }

        [Fact]
        public void ActiveCustomNotificationsAreListedSearchedAndOpenTheirDetails()
        {
            using var server = ServerHost.Start();
            var home = LogIn(server);
            Click(home, "BtnActiveNotification");
            var page = Open<CustomNotificationListPage>();
            var vm = page.ViewModel;
            // Three of the plant's watch items have an active custom notification.
            AndroidHost.WaitFor(() => vm.FilteredParameterViewModels.Count == 3);
            var onMainThread = ChangedOnMainThreadOnly(vm.FilteredParameterViewModels);

            Assert.Equal("Active Notifications", page.Title);
            Assert.Equal(new[] { "O2 Control", "Drum Level", "Air Flow" }, vm.FilteredParameterViewModels.Select(x => x.FriendlyName));
            // Air Flow has no icon, so its IconPath is empty.
            Assert.Equal(new[] { "Circle05_active", "Triangle03_inactive", "" }, vm.FilteredParameterViewModels.Select(x => x.IconPath));
            Assert.All(vm.FilteredParameterViewModels, x => Assert.Equal(20, x.TrendTail.Count));
            // The claim overlay arrives with a later poll, so it is awaited rather than read at
            // once.
            AndroidHost.WaitFor(() => vm.FilteredParameterViewModels[0].OverlayPath == "claim_overlay.png");
            FormsPlatform.RunOnMainThread(() => vm.SearchText = "air");
            AndroidHost.WaitFor(() => vm.FilteredParameterViewModels.Count == 1);
            Assert.True(onMainThread());

            Tap(page, "ParameterLv", vm.FilteredParameterViewModels[0]);
            var parameter = Open<ParameterDetailsPage>().ViewModel;
            // A parameter reached from the notification list loads its notifications as well.
            AndroidHost.WaitFor(() => parameter.ParameterNotifications.Count == 1);
            Assert.Equal("Air Flow", parameter.ParameterName);
            FormsPlatform.RunOnMainThread(() => ((ICommand)parameter.NotificationSelectedCommand).Execute(parameter.ParameterNotifications[0]));
            var details = Open<CustomNotificationDetailsPage>().ViewModel;
            AndroidHost.WaitFor(() => !details.ShowLoading);
            // Notification 4 is Air Flow Trim, on the detail with id 7.
            Assert.Equal((4, 7, "Air Flow Trim", "FIC-10-302/PV > 67 %", "Air flow above the trim band."),
                (details.Id, details.DetailId, details.NotificationName, details.Expression, details.Message));
            // The notification occurred five minutes before the server started. The assert allows
            // up to one second of difference.
            Assert.InRange(server.State.StartTime.AddMinutes(-5) - details.TimeOccurred, TimeSpan.Zero, TimeSpan.FromSeconds(1));
            Assert.True(details.ShowClaimButton && !details.ShowClaimedNotificationInfo);
        }

        [Fact]
        public void ActiveCustomNotificationsPollOnAfterAFailedPollAndAReloadShowsWhenNoneAreLeft()
        {
            using var server = ServerHost.Start();
            Click(LogIn(server), "BtnActiveNotification");
            var vm = Open<CustomNotificationListPage>().ViewModel;
            AndroidHost.WaitFor(() => vm.FilteredParameterViewModels.Count == 3);
            var plant = server.State.Plant;
            // The original lists are saved so they can be put back after the failing poll.
            var (items, notifications) = (plant.WatchItems, plant.CustomNotifications);

            // A notification on a parameter without roles makes the server fail the list's request.
            var polls = Requests(server, "/api/watchlists/activecustomnotifications").Length;
            // Item 99 is given no roles. Together with a notification on it, this makes the server
            // fail the list's request.
            plant.WatchItems = items.Append(new WatchItemDefinition { Id = 99 }).ToList();
            plant.CustomNotifications = notifications.Append(new CustomNotificationDefinition { Id = 99, WatchItemId = 99 }).ToList();
            // Waits for at least one poll that sees the bad data.
            AndroidHost.WaitFor(() => Requests(server, "/api/watchlists/activecustomnotifications").Length > polls);
            (plant.WatchItems, plant.CustomNotifications) = (items, notifications);
            // Needs more than two further requests past the mark, so polling went on after the
            // failure.
            AndroidHost.WaitFor(() => Requests(server, "/api/watchlists/activecustomnotifications").Length > polls + 2);

            // With no active notifications left, a reload shows none.
            plant.CustomNotifications = new List<CustomNotificationDefinition>();
            // A refresh on the main thread. IsRefreshing turning off marks its end.
            FormsPlatform.RunOnMainThread(() => vm.RefreshCommand.Execute(null));
            AndroidHost.WaitFor(() => !vm.IsRefreshing);
            // With no notifications on the server, the reload leaves the list empty instead of
            // keeping the old rows.
            Assert.Empty(vm.FilteredParameterViewModels);
        }

        [Fact]
        public async Task AFailedPollShowsTheConnectionBannerAndLostConnectivityAnAlert()
        {
            using var server = ServerHost.Start();
            var list = OpenAlarmList(server).ViewModel;
            Assert.False(list.ShowConnectionError);

            // Stopping the server's host makes the next poll fail, which turns on the connection
            // banner.
            await server.App.StopAsync();
            AndroidHost.WaitFor(() => list.ShowConnectionError);

            try
            {
                // Turning the connectivity flag off raises the alert checked below.
                FormsPlatform.RunOnMainThread(() => CrossConnectivity.Current.IsConnected = false);
                AndroidHost.WaitFor(() => FormsPlatform.Alerts.Any());
                var alert = FormsPlatform.Alerts.Last();
                Assert.Equal(("Internet Connectivity", "The internet connectivity is lost. Please check the connection."), (alert.Title, alert.Message));
            }
            finally
            {
                // Restored in finally, so a failed assert does not leave the device offline for
                // later tests.
                FormsPlatform.RunOnMainThread(() => CrossConnectivity.Current.IsConnected = true);
            }
        }

        /// <summary>
        /// Launches the app, fills the Login page on the main thread and runs its command. Returns
        /// once the home page shows its four lists.
        /// </summary>
        private static HomePage LogIn(ServerHost server)
        {
            // Launch is expected to leave the Login page current, as the cast below assumes.
            AndroidHost.Launch();
            var vm = ((Login)FormsPlatform.CurrentPage).ViewModel;
            FormsPlatform.RunOnMainThread(() =>
            {
                vm.Username = "operator";
                vm.Password = "operator1";
                vm.Server = server.Address;
                ((ICommand)vm.LoginCommand).Execute(null);
            });
            var home = Open<HomePage>();
            AndroidHost.WaitFor(() => home.ViewModel.FilteredListViewModels.Count == 4);
            return home;
        }

        /// <summary>
        /// Logs in and opens Boiler Alarms, returning once its four annunciated alarms are shown.
        /// </summary>
        private static AlarmListPage OpenAlarmList(ServerHost server)
        {
            var home = LogIn(server);
            Tap(home, "HomeLv", home.ViewModel.FilteredListViewModels.Single(x => x.ListName == "Boiler Alarms"));
            var page = Open<AlarmListPage>();
            AndroidHost.WaitFor(() => page.ViewModel.FilteredAlarms.Count == 4);
            return page;
        }

        private static ViewModels.CustomNotificationPage.CustomNotificationDetailsViewModel OpenO2Notification(string title)
        {
            // Expects the annunciated details on top of the alarm list, as in the claim test. Each
            // Back pops one page.
            Back<AlarmListPage>();
            var home = Back<HomePage>();
            // Waits for the home load to finish, so the tap does not land on a list being rebuilt.
            AndroidHost.WaitFor(() => !home.ViewModel.RunLoad && home.ViewModel.FilteredListViewModels.Count == 4);
            Tap(home, "HomeLv", home.ViewModel.FilteredListViewModels[0]);
            var watch = Open<WatchListPage>();
            AndroidHost.WaitFor(() => watch.ViewModel.FilteredParameterViewModels.Count == 6);
            // Row 1 is O2 Control, which has two notifications.
            Tap(watch, "ParameterLv", watch.ViewModel.FilteredParameterViewModels[1]);
            var parameter = Open<ParameterDetailsPage>().ViewModel;
            AndroidHost.WaitFor(() => parameter.ParameterNotifications.Count == 2);
            FormsPlatform.RunOnMainThread(() => ((ICommand)parameter.NotificationSelectedCommand).Execute(parameter.ParameterNotifications.Single(x => x.Title == title)));
            var notification = Open<CustomNotificationDetailsPage>().ViewModel;
            AndroidHost.WaitFor(() => !notification.ShowLoading);
            return notification;
        }

        /// <summary>
        /// Goes back to the alarm list and opens the one alarm on its Suppressed tab, once loaded.
        /// </summary>
        private static SupAlarmDetailsViewModel BackToTheSuppressedAlarm(AlarmListPage list)
        {
            // Pops the details page, then waits for the list's load to finish before switching
            // tabs.
            Back<AlarmListPage>();
            AndroidHost.WaitFor(() => !list.ViewModel.RunLoad);
            Click(list, "BtnSuppressed");
            // On the Suppressed tab exactly one alarm is expected.
            AndroidHost.WaitFor(() => list.ViewModel.FilteredAlarms.Count == 1);
            Tap(list, "AlarmLv", list.ViewModel.FilteredAlarms[0]);
            var suppressed = Open<SupAlarmDetailsPage>().ViewModel;
            AndroidHost.WaitFor(() => !suppressed.ShowLoading);
            return suppressed;
        }

        /// <summary>
        /// Waits until the navigation has made a page of that type current, then returns it.
        /// </summary>
        private static TPage Open<TPage>() where TPage : Page
        {
            AndroidHost.WaitFor(() => FormsPlatform.CurrentPage is TPage);
            return (TPage)FormsPlatform.CurrentPage;
        }

        /// <summary>
        /// Pops the top page on the main thread and waits for the page expected beneath it.
        /// </summary>
        private static TPage Back<TPage>() where TPage : Page
        {
            FormsPlatform.RunOnMainThread(() => Application.Current.MainPage.Navigation.PopAsync());
            return Open<TPage>();
        }

        /// <summary>
        /// Settings icon, a start an hour more than the duration before now, a duration button, Apply; returns the start.
        /// </summary>
        private static DateTime ApplyCustomSpan(Page page, int hours)
        {
            // Seconds are dropped so the start equals what the pickers can hold. For example, with
            // two hours at 14:37:45, the start becomes 11:37:00.
            var start = DateTime.Now.AddHours(-hours - 1);
            start = start.Date + new TimeSpan(start.Hour, start.Minute, 0);
            Click(page, "ImageSettings");
            var filter = Open<ChartFilterPage>();
            FormsPlatform.RunOnMainThread(() =>
            {
                // The filter page has a single DateTimePicker, so any match will do.
                var picker = Find<DateTimePicker>(filter, x => true);
                picker.DatePicker.Date = start.Date;
                picker.TimePicker.Time = start.TimeOfDay;
                ((IButtonController)Find<ChartFilterDurationButton>(filter, x => x.Duration == hours)).SendClicked();
            });
            // Apply closes the filter, and the calling page reloads its chart for the chosen span.
            Click(filter, "BtnApply");
            return start;
        }

        /// <summary>
        /// Converts local start and end to UTC and writes them with a literal +00:00 offset. For
        /// example, 11:37:00 local in a zone two hours ahead becomes 09:37:00+00:00. The result
        /// compares with the unescaped request paths that Requests returns.
        /// </summary>
        private static string SpanQuery(DateTime start, int hours)
        {
            const string format = "yyyy-MM-dd HH:mm:ss+00:00";
            return $"startTime={start.ToUniversalTime().ToString(format)}&endTime={start.AddHours(hours).ToUniversalTime().ToString(format)}&includeHistoryData=True";
        }

        /// <summary>
        /// The first line spans the chart's time axis, which is as long as the frame.
        /// </summary>
        private static void AssertTrend(ViewModels.Common.ChartViewModel chart, TimeSpan frame)
        {
            // The axis length must equal the frame, such as 1, 6, 24, or the custom span's hours.
            Assert.Equal(frame, chart.XAxisMax - chart.XAxisMin);
            var history = chart.ChartHistories[0];
            // Between 100 and 121 points, whatever the frame.
            Assert.InRange(history.Count, 100, 121);
            // The first point lies from one second before the axis start to one sixtieth of the
            // frame after it. That allows one minute for an hour, or 24 minutes for 24 hours.
            Assert.InRange(history.First().Timestamp, chart.XAxisMin.Value.AddSeconds(-1), chart.XAxisMin.Value.Add(frame / 60));
            Assert.InRange(history.Last().Timestamp, chart.XAxisMax.Value.Add(-frame / 60), chart.XAxisMax.Value);
        }

        /// <summary>
        /// Whether every change of the list shown so far came on the main thread, where its list view reads it.
        /// </summary>
        private static Func<bool> ChangedOnMainThreadOnly(INotifyCollectionChanged list)
        {
            var offMainThread = false;
            // The flag can only be set, never cleared, so one change off the main thread makes the
            // check fail for good.
            list.CollectionChanged += (sender, e) => offMainThread |= !FormsPlatform.IsMainThread;
            return () => !offMainThread;
        }

        private static string Counts(HomeViewModel list)
        {
            // Joins each status count as JsonKey=Value in the order the view model holds them.
            return string.Join(" ", list.StatusCounts.Select(x => x.JsonKey + "=" + x.Value));
        }

        private static string[] Requests(ServerHost server, string prefix)
        {
            // The server appends requests on its own threads, so the list is read under its lock.
            lock (server.State.Lock)
            {
                // Each path is unescaped before matching, so prefixes can be written with plain
                // characters such as the spaces and plus signs from SpanQuery.
                return server.State.Requests.Select(Uri.UnescapeDataString).Where(x => x.StartsWith(prefix)).ToArray();
            }
        }

        /// <summary>
        /// A tap on a list's row, as the list's renderer reports it.
        /// </summary>
        private static void Tap(Page page, string listName, object item)
        {
            // Reports the tap by the item's index in ItemsSource, which is how the list's renderer
            // reports one.
            FormsPlatform.RunOnMainThread(() =>
            {
                var list = (ListView)page.FindByName(listName);
                ((IListViewController)list).NotifyRowTapped(list.ItemsSource.Cast<object>().ToList().IndexOf(item), null);
            });
        }

        private static void Click(Page page, string automationId)
        {
            // Finds the first button with that AutomationId and sends the click as its renderer
            // would.
            FormsPlatform.RunOnMainThread(() => ((IButtonController)Find<Button>(page, x => x.AutomationId == automationId)).SendClicked());
        }

        private static T Find<T>(Element element, Func<T, bool> match) where T : Element
        {
            // Checks the element itself first, so a match on the root is returned before any
            // child.
            if (element is T found && match(found))
            {
                return found;
            }
            // Searches depth-first through logical children and returns the first match in
            // pre-order, or null when none matches.
            return ((IElementController)element).LogicalChildren.Select(x => Find(x, match)).FirstOrDefault(x => x != null);
        }
    }
}

/*
 * Drives the app's demo mode end to end through a hosted Android activity. Each test starts at the
 * login page and runs the demo command. It then taps rows, flips switches and executes commands on
 * the main thread, and waits with AndroidHost.WaitFor until the polled view models settle before
 * asserting on what they show. The last three tests call the demo data service and its realm store
 * directly to check the rules behind the screens: history windows, thinning and claims. Every test
 * must call StartDemo first, because the helpers read the page it leaves on screen and the
 * activity it stores.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows.Input;
using Velledex.DeltaVMobile.CannedData.Models;
using Velledex.DeltaVMobile.Custom;
using Velledex.DeltaVMobile.D.Droid;
using Velledex.DeltaVMobile.Extensions;
using Velledex.DeltaVMobile.Infrastructure;
using Velledex.DeltaVMobile.Utilities.Realm;
using Velledex.DeltaVMobile.ViewModels;
using Velledex.DeltaVMobile.ViewModels.CustomNotificationPage;
using Velledex.DeltaVMobile.ViewModels.HomePage;
using Velledex.DeltaVMobile.Views;
using Newtonsoft.Json.Linq;
using ReactiveUI;
using Splat;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace Velledex.DeltaVMobile.Tests
{
    /// <summary>
    /// Demo mode from the Login page's VIEW DEMO, one test per job, then the rules the demo data rests on.
    /// </summary>
    public class DemoTests
    {
        /// <summary>
        /// Set by each StartDemo so that the stop-and-resume test drives the same activity the demo
        /// runs in; xUnit runs a class's tests one at a time, so each test replaces it before use.
        /// </summary>
        private static MainActivity _activity;

        [Fact]
        public void HomeListShowsTheListsWithTheirCountsAndSearchAndTheSwitchFilterIt()
        {
            // StartDemo returns only after all three lists have loaded, so the names and counts
            // below are read from settled data.
            var home = StartDemo();
            var page = (HomePage)FormsPlatform.CurrentPage;

            Assert.Equal(new[] { "Boiler 1 Overview", "Batch Reactor R-201", "Boiler 1 Alarms" }, home.FilteredListViewModels.Select(x => x.ListName));
            // Each list's counts are joined as key=value; the alarm list reports other keys than
            // the two watch lists.
            Assert.Equal(new[]
            {
                "itemCount=5 activeCustomNotificationCount=3 abnormalCount=2 activeCount=2",
                "itemCount=5 activeCustomNotificationCount=3 abnormalCount=0 activeCount=2",
                "activeCount=4 inactiveCount=1 suppressedCount=1",
            }, home.FilteredListViewModels.Select(x => string.Join(" ", x.StatusCounts.Select(c => c.JsonKey + "=" + c.Value))));

            // Forms elements are changed on the main thread, and the filter applies
            // asynchronously, which is why a wait follows.
            FormsPlatform.RunOnMainThread(() => page.FindByName<SearchBar>("Search").Text = "drum");
            // The search "drum" drops the reactor list and keeps the other two.
            AndroidHost.WaitFor(() => home.FilteredListViewModels.Count == 2);
            Assert.Equal(new[] { "Boiler 1 Overview", "Boiler 1 Alarms" }, home.FilteredListViewModels.Select(x => x.ListName));

            // With the search still set, option 2 of the home switch leaves a single list, so the
            // count falls from 2 to 1.
            Select(page.FindByName<CustomSwitch<HomeViewModel>>("HomeListViewSwitch"), 2);
            AndroidHost.WaitFor(() => home.FilteredListViewModels.Count == 1);
            Assert.Equal("Boiler 1 Alarms", home.FilteredListViewModels.Single().ListName);
        }

        [Fact]
        public void AlarmListShowsTheAlarmsWithTheirTimesAndATapOpensTheirDetails()
        {
            StartDemo();
            // Row 2 of the home list is the alarm list, the third name asserted at the top of the
            // first test.
            Tap(FormsPlatform.CurrentPage.FindByName<ListView>("HomeLv"), 2);
            var page = Shown<AlarmListPage>();
            var alarms = page.ViewModel;
            // LblOneNum reads "4" only once the alarms have loaded, so the checks below see the
            // full list.
            AndroidHost.WaitFor(() => alarms.LblOneNum == "4");

            Assert.Equal("Boiler 1 Alarms", page.Title);
            // The labels carry counts: 5 annunciated, which splits into the 4 active and 1
            // inactive shown in the next check, and 1 suppressed.
            Assert.Equal(new[] { "Annunciated (5)", "Suppressed (1)" }, alarms.SwitchViewModel.SwitchOptions.Select(x => x.Label));
            Assert.Equal("4 active 1 inactive", $"{alarms.LblOneNum} {alarms.LblOneText} {alarms.LblTwoNum} {alarms.LblTwoText}");
            // Timers show minutes alone under an hour and hours and minutes above it, for example
            // 7m and 1h 12m.
            Assert.Equal(new[] { "FIC350112 HI_HI 7m", "PIC-10-601 HI 25m", "LIC-10-501 HI 38m", "FIC350112 HI 16m", "AIC-10-401 LO 1h 12m" },
                alarms.FilteredAlarms.Select(x => $"{x.ModuleTagName} {x.PrimaryAlarm} {x.Timer}"));

            // Option 1 moves to the suppressed alarms, and the labels change to shelved and OOS,
            // which is what the wait looks for.
            Select(page.FindByName<CustomSwitch<AlarmViewModel>>("AlarmTypeSwitch"), 1);
            AndroidHost.WaitFor(() => alarms.LblOneText == "shelved");
            Assert.Equal("TI-10-111 HI_HI 44m", alarms.FilteredAlarms.Select(x => $"{x.ModuleTagName} {x.PrimaryAlarm} {x.Timer}").Single());
            Assert.Equal("1 shelved 0 OOS", $"{alarms.LblOneNum} {alarms.LblOneText} {alarms.LblTwoNum} {alarms.LblTwoText}");

            // The single suppressed row opens its details, and id 6 is the suppressed alarm that
            // the later tests also use.
            Tap(page.FindByName<ListView>("AlarmLv"), 0);
            Assert.Equal(6, Shown<SupAlarmDetailsPage>().ViewModel.Id);
        }

        [Fact]
        public void AlarmDetailsShowTrendsForEachTimeFrameAndForACustomSpan()
        {
            StartDemo();
            // Opened by id through the navigation service instead of by a tap; ViewModel sets the
            // Id before the push so that the page loads that record.
            var annunciated = Open<AnnAlarmDetailsPage>(ViewModel<AnnAlarmDetailsViewModel>(1)).ViewModel;
            Assert.Equal("FIC350112 - HI_HI", annunciated.TagAndAlarmDisplay);
            Assert.Equal("(10 minutes)", annunciated.TimeToRespondText);
            // Annunciated trends keep one point a minute in every frame: 60 for one hour up to
            // 1440 for 24 hours.
            ShowsTrends(annunciated, new[] { 60, 120, 360, 720, 1440 });

            var suppressed = Open<SupAlarmDetailsPage>(ViewModel<SupAlarmDetailsViewModel>(6)).ViewModel;
            Assert.Equal("Shelved during transmitter maintenance", suppressed.SuppressionReason);
            // Suppressed trends are thinned above six hours: 12 hours at every 2nd minute gives
            // 361 or 362 points, and 24 hours at every 4th gives 361.
            ShowsTrends(suppressed, new[] { 61, 121, 361, 362, 361 });
        }

        [Fact]
        public void ClaimsOfAnAlarmAndOfACustomNotificationStayOverTheNextPoll()
        {
            StartDemo();
            var alarm = Open<AnnAlarmDetailsPage>(ViewModel<AnnAlarmDetailsViewModel>(1)).ViewModel;
            // The claim buttons are only valid once the alarm has loaded and can be claimed.
            AndroidHost.WaitFor(() => alarm.ShowClaimAlarm);
            ClaimsAndUnclaims(() => alarm.ClaimedByUser, () => alarm.ShowClaimAlarmButton, () => alarm.ShowUnclaimAlarmButton,
                alarm.ClaimAlarmCommand, alarm.UnclaimAlarmCommand);

            // Unlike the alarm, this view model is built with new rather than taken from the
            // locator, but still on the main thread.
            var notification = Open<CustomNotificationDetailsPage>(FormsPlatform.RunOnMainThread(() => new CustomNotificationDetailsViewModel { Id = 1 })).ViewModel;
            // The name arrives only after the load, so waiting for it shows the record is in place
            // before claiming.
            AndroidHost.WaitFor(() => notification.NotificationName == "Low Excess Oxygen");
            ClaimsAndUnclaims(() => notification.ClaimedByUser, () => notification.ShowClaimButton, () => notification.ShowUnclaimButton,
                notification.ClaimCommand, notification.UnclaimCommand);
        }

        [Fact]
        public void WatchListValuesMoveOnEachPollAndAParameterShowsItsDetails()
        {
            StartDemo();
            Tap(FormsPlatform.CurrentPage.FindByName<ListView>("HomeLv"), 0);
            var page = Shown<WatchListPage>();
            var watchList = page.ViewModel;
            AndroidHost.WaitFor(() => watchList.FilteredParameterViewModels.Count == 5);

            Assert.Equal(new[] { "Fuel Flow kscfh Circle05_active", "Air Flow % cn_flag", "O2 Control % cn_flag", "Drum Level in cn_flag", "Boiler Feedwater Inlet Temp °F abnormal_sign" },
                watchList.FilteredParameterViewModels.Select(x => $"{x.FriendlyName} {x.Unit} {x.IconPath}"));
            // Each parameter comes with a 20-point trend tail for its row.
            Assert.All(watchList.FilteredParameterViewModels, x => Assert.Equal(20, x.TrendTail.Count));
            // ToList takes a snapshot now; a lazy query would read the values after the poll and
            // compare them with themselves.
            var values = watchList.FilteredParameterViewModels.Select(x => x.Value).ToList();
            WaitForPoll();
            // The demo moves each value on every poll, so the snapshot and the current values must
            // differ.
            Assert.NotEqual(values, watchList.FilteredParameterViewModels.Select(x => x.Value));

            Tap(page.FindByName<ListView>("ParameterLv"), 0);
            var details = Shown<ParameterDetailsPage>().ViewModel;
            // More than 50 points in every history means the details have finished loading before
            // the fields are read.
            AndroidHost.WaitFor(() => details.ChartVm.ChartHistories.All(x => x.Count > 50));
            Assert.Equal("Fuel Flow FIC350112 Process Control:Boiler 1/Combustion/FIC350112 CAS/CAS",
                $"{details.ParameterName} {details.TagName} {details.TagPath} {details.DisplayMode}");
            Assert.Equal("PV Scale 0 - 150 kscfh", $"{details.ScaleLabel} {details.ScaleValue} {details.ScaleUnit}");
            Assert.Equal(new[] { "PV kscfh", "SP kscfh", "OUT %" }, details.ProcessDatas.Select(x => $"{x.Label} {x.Unit}"));
            // The value is parsed with the invariant culture, so the decimal point reads the same
            // whatever the device locale.
            Assert.True(double.Parse(details.ProcessDatas[0].Value, CultureInfo.InvariantCulture) > 121);
            Assert.Equal("High High Alarm Active", details.ParameterConditions.Single().ConditionName);
            // These are the same FIC350112 alarms, with the same ages, that the alarm list test
            // shows.
            Assert.Equal(new[] { "HI_HI 7m ago", "HI 16m ago" }, details.ParametersAlarmsAndTimeNew.Select(x => $"{x.AlarmNameNew} {x.TimeAgo}"));
            // This parameter has no custom notification, unlike the first row of the notification
            // list below.
            Assert.Empty(details.ParameterNotifications);
        }

        [Fact]
        public void ActiveCustomNotificationsListAndDetails()
        {
            StartDemo();
            // The button is found by its AutomationId through a walk of the page's logical tree.
            var button = Descendants<Button>(FormsPlatform.CurrentPage).Single(x => x.AutomationId == "BtnActiveNotification");
            // SendClicked raises Clicked and runs the button's command, just as a real tap does.
            FormsPlatform.RunOnMainThread(() => ((IButtonController)button).SendClicked());
            var page = Shown<CustomNotificationListPage>();
            // Three rows match the activeCustomNotificationCount=3 on the home page.
            AndroidHost.WaitFor(() => page.ViewModel.FilteredParameterViewModels.Count == 3);
            Assert.Equal(new[] { "O2 Control AIC-10-401 %", "Drum Level LIC-10-501 in", "Air Flow FIC-10-301 %" },
                page.ViewModel.FilteredParameterViewModels.Select(x => $"{x.FriendlyName} {x.TagId} {x.Unit}"));

            Tap(page.FindByName<ListView>("ParameterLv"), 0);
            var parameter = Shown<ParameterDetailsPage>().ViewModel;
            AndroidHost.WaitFor(() => parameter.ParameterNotifications.Count == 1);
            var notification = parameter.ParameterNotifications.Single();
            Assert.Equal("Low Excess Oxygen O2 Control PV < 1.0 %", $"{notification.Title} {notification.FriendlyExpression}");

            // The command gets the notification item as its parameter, as selecting it on the page
            // would pass it.
            FormsPlatform.RunOnMainThread(() => ((ICommand)parameter.NotificationSelectedCommand).Execute(notification));
            var details = Shown<CustomNotificationDetailsPage>().ViewModel;
            // The fields below are only filled once loading ends.
            AndroidHost.WaitFor(() => !details.ShowLoading);
            Assert.Equal(1, details.Id);
            Assert.Equal("Excess oxygen is below 1 percent. Check the air damper and burner tuning.", details.Message);
            // The time occurred is a fixed canned value, not one relative to now.
            Assert.Equal(new DateTime(2025, 11, 3, 7, 42, 15), details.TimeOccurred);
            Assert.True(details.ShowClaimButton);
        }

        [Fact]
        public void DemoModeEndsOnTheFirstResumeAfterTheAppWasStopped()
        {
            StartDemo();
            // Captured once, so every lifecycle call below goes to the activity the demo runs in.
            var activity = _activity;
            var config = Config.GetInstance();

            // A pause and resume without a stop keeps demo mode.
            FormsPlatform.RunOnMainThread(() => { activity.PerformPause(); activity.PerformResume(); });
            Assert.True(config.IsInDemoMode);

            // A stop followed by a start and resume ends demo mode and recreates the activity
            // exactly once.
            FormsPlatform.RunOnMainThread(() => { activity.PerformPause(); activity.PerformStop(); activity.PerformStart(); activity.PerformResume(); });
            Assert.False(config.IsInDemoMode);
            Assert.Equal(1, activity.RecreateCount);
        }

        [Fact]
        public void HistoryWindowEndsAtTheCurrentMinuteAndIsThinnedOverSixHours()
        {
            StartDemo();
            // Taken from the data factory, so these calls bypass the pages and the polling.
            var dataService = Locator.Current.GetService<IDataFactory>().GetDataService();
            var now = DateTime.UtcNow;
            // Each row is a frame, its step in minutes and its point count. For example, 12 hours
            // at a 2-minute step gives 720 / 2 + 1 = 361 points, and the final point at the
            // current minute makes 362.
            foreach (var (frame, step, count) in new[] { (HistoryTimeFrame.SixHours, 1, 361), (HistoryTimeFrame.TwelveHours, 2, 362), (HistoryTimeFrame.TwentyFourHours, 4, 361) })
            {
                // Result blocks until the call completes; the first entity holds the points under
                // historyData.
                var history = (JArray)dataService.GetSuppressedAlarmDetails(6, frame).Result.Entities[0].Properties["historyData"];
                var times = history.Select(x => DateTime.Parse((string)x["timestamp"])).ToList();

                Assert.Equal(count, times.Count);
                // The window ends within a minute and a half of now.
                Assert.InRange(times.Last(), now.AddMinutes(-1.5), now);
                // The first point is no earlier than the frame start minus a minute and a half,
                // and no later than one step after it.
                Assert.InRange(times.First(), now.AddHours(-frame.Value).AddMinutes(-1.5), now.AddHours(-frame.Value).AddMinutes(step));
                // Every gap except the last equals the step, because the final point sits at the
                // current minute, which need not fall on the step.
                Assert.All(times.Take(times.Count - 1).Zip(times.Skip(1)).SkipLast(1), x => Assert.Equal(step, (x.Second - x.First).TotalMinutes));
            }
        }

        [Fact]
        public void AnnunciatedAlarmHistoryOfACustomSpanKeepsToTheSpanAndEndsNow()
        {
            StartDemo();
            var dataService = Locator.Current.GetService<IDataFactory>().GetDataService();
            // DateTime.Today is local midnight, so the spans below are given in local time.
            var yesterday = DateTime.Today.AddDays(-1);
            // A span of a day or more keeps every (days + 1)th minute.
            foreach (var (start, end, last, step) in new[]
            {
                (yesterday.AddHours(20), yesterday.AddHours(23), yesterday.AddHours(23), 1),
                (yesterday, DateTime.Today, DateTime.Today, 2),
                (DateTime.Today, DateTime.Today.AddDays(1), DateTime.Now, 1),
            })
            {
                // The span is passed in local time, but the timestamps come back in UTC, so the
                // checks convert the expected times with ToUniversalTime.
                var history = (JArray)dataService.GetAnnunciatedAlarmDetailsCustomTimespan(1, start, end).Result.Entities[0].Properties["historyData"];
                var times = history.Select(x => DateTime.Parse((string)x["timestamp"])).ToList();

                // The first point lands exactly on the span's start.
                Assert.Equal(start.ToUniversalTime(), times.First());
                // The last point lies within three minutes before the expected end; when the span
                // reaches into tomorrow, that end is now.
                Assert.InRange(times.Last(), last.ToUniversalTime().AddMinutes(-3), last.ToUniversalTime());
                // Unlike the fixed frames, here every gap equals the step, including the last one.
                Assert.All(times.Zip(times.Skip(1)), x => Assert.Equal(step, (x.Second - x.First).TotalMinutes));
            }
        }

        [Fact]
        public void ClaimsCopyTheRecordAndDeleteTheOldOne()
        {
            StartDemo();
            var dataService = Locator.Current.GetService<IDataFactory>().GetDataService();
            // The store is resolved from the locator so the records can be read directly, outside
            // the data service.
            var store = Locator.Current.GetService<DemoDataRealmStore>();
            // Both records are read before claiming so that their canned fields can be compared
            // afterwards.
            var alarm = store.BeginQuery().All<CannedAnnunciatedAlarm>().Single(x => x.Id == 3);
            var notification = store.BeginQuery().All<CannedParameterDetailNotification>().Single(x => x.Id == 2);

            // This claims one annunciated alarm (3), the suppressed alarm (6) and one custom
            // notification (2).
            dataService.ClaimAlarm(3).Wait();
            dataService.ClaimAlarm(6).Wait();
            dataService.ClaimCustomNotification(2).Wait();

            // The record is queried again after the claim; every canned field must match the
            // record read before, and only ClaimedBy is added.
            var claimed = store.BeginQuery().All<CannedAnnunciatedAlarm>().Single(x => x.Id == 3);
            Assert.Equal($"{alarm.Json}{alarm.TimeInModifier}{alarm.MinChartValue}{alarm.MaxChartValue}{alarm.Limit}{alarm.MaxScaleValue} Demo User",
                $"{claimed.Json}{claimed.TimeInModifier}{claimed.MinChartValue}{claimed.MaxChartValue}{claimed.Limit}{claimed.MaxScaleValue} {claimed.ClaimedBy}");
            Assert.Equal("Demo User", store.BeginQuery().All<CannedSuppressedAlarm>().Single().ClaimedBy);
            // The count stays at 5, so the claimed copy replaces the old record instead of sitting
            // beside it.
            Assert.Equal(5, store.BeginQuery().All<CannedAnnunciatedAlarm>().Count());
            var list = dataService.GetAlarmList(1).Result;
            // Alarm list 1 reports both claimed alarms, with their ids as strings.
            Assert.Equal(new[] { "3", "6" }, list.Entities.Where(x => x.Properties.GetStringValueByPropertyName("claimedBy") == "Demo User").Select(x => x.Properties.GetStringValueByPropertyName("id")));

            // Parameter 3's details still list notification 2 after the claim, with the same
            // title.
            var notifications = (JArray)dataService.GetParameterDetails(3, null).Result.Properties["activeCustomNotifications"];
            Assert.Equal(notification.Title, (string)notifications.Single()["title"]);
            Assert.Equal("Demo User", dataService.GetCustomNotificationDetails(2).Result.Properties["claimedBy"]);

            dataService.UnclaimCustomNotification(2).Wait();
            // Unclaiming sets ClaimedBy back to null on the replacement record.
            Assert.Null(store.BeginQuery().All<CannedParameterDetailNotification>().Single(x => x.Id == 2).ClaimedBy);
            // The notification count stays at 3 through the claim and the unclaim.
            Assert.Equal(3, store.BeginQuery().All<CannedParameterDetailNotification>().Count());
        }

        /// <summary>
        /// Launches the app as Android does and taps VIEW DEMO.
        /// </summary>
        internal static HomeListViewModel StartDemo()
        {
            // Replaces the shared activity, so the lifecycle calls in the other test reach this
            // launch.
            _activity = AndroidHost.Launch();
            var login = ((Login)FormsPlatform.CurrentPage).ViewModel;
            FormsPlatform.RunOnMainThread(() => ((ICommand)login.DemoModeCommand).Execute(null));
            var home = Shown<HomePage>().ViewModel;
            // Every test relies on this wait, because the later asserts assume all three lists are
            // present.
            AndroidHost.WaitFor(() => home.FilteredListViewModels.Count == 3);
            return home;
        }

        /// <summary>
        /// The page on screen once it is TPage.
        /// </summary>
        internal static TPage Shown<TPage>() where TPage : Page
        {
            // WaitFor polls until the page on screen has the type, so the cast below sees it
            // unless the page changes in between.
            AndroidHost.WaitFor(() => FormsPlatform.CurrentPage is TPage);
            return (TPage)FormsPlatform.CurrentPage;
        }

        /// <summary>
        /// Pushes the view model through the navigation service, as the app's pages do.
        /// </summary>
        internal static TPage Open<TPage>(ReactiveObject viewModel) where TPage : Page
        {
            // PushAsync is not awaited here; the wait that follows covers the navigation.
            FormsPlatform.RunOnMainThread(() => Locator.Current.GetService<INavigationService<ReactiveObject>>().PushAsync(viewModel));
            // The wait matches this exact view model, so an earlier page of the same type can't be
            // taken for the new one.
            AndroidHost.WaitFor(() => FormsPlatform.CurrentPage is IViewFor view && view.ViewModel == viewModel);
            return Shown<TPage>();
        }

        /// <summary>
        /// The view model for the id, made on the main thread as the app's pages make it.
        /// </summary>
        internal static T ViewModel<T>(int id) where T : BaseAppViewModel
        {
            return FormsPlatform.RunOnMainThread(() =>
            {
                // The instance comes from the locator, and its Id is set before the push so that
                // the page loads that record.
                var viewModel = Locator.Current.GetService<T>();
                viewModel.Id = id;
                return viewModel;
            });
        }

        /// <summary>
        /// The page's elements, read on the main thread, where the pages change them.
        /// </summary>
        internal static IEnumerable<T> Descendants<T>(Element element) where T : Element
        {
            // ToList runs inside the main-thread call, so the whole walk happens there and not
            // lazily on the test thread.
            return FormsPlatform.RunOnMainThread(() => Walk(element).OfType<T>().ToList());
        }

        private static IEnumerable<Element> Walk(Element element)
        {
            // Depth-first, with each child before its descendants; the element passed in is not
            // included.
            return ((IElementController)element).LogicalChildren.SelectMany(child => new[] { child }.Concat(Walk(child)));
        }

        internal static void Tap(ListView list, int row)
        {
            // A null cell with the row index raises the list's tap for that row's item, as a user
            // tap does.
            FormsPlatform.RunOnMainThread(() => list.NotifyRowTapped(row, null));
        }

        internal static void Select<T>(CustomSwitch<T> control, int option)
        {
            // The button is looked up off the main thread, but its command runs on the main thread
            // with the button's own parameter, as a press does.
            var button = control.GetOptionButton(option);
            FormsPlatform.RunOnMainThread(() => button.Command.Execute(button.CommandParameter));
        }

        private static void WaitForPoll()
        {
            // The sleep is one second longer than the polling interval, so at least one poll has
            // run; for example, a 5-second interval sleeps 6 seconds. Flush then drains the
            // main-thread work that the poll queued.
            Thread.Sleep(TimeSpan.FromSeconds(Config.GetInstance().PollingIntervalInSeconds + 1));
            FormsPlatform.Flush();
        }

        /// <summary>
        /// Each time frame's trend runs from that many hours ago to now with the given number of points; the
        /// chart filter's default span (today from midnight, 24 hours) shows today up to now.
        /// </summary>
        private static void ShowsTrends(BaseAlarmDetailViewModel viewModel, int[] points)
        {
            var page = FormsPlatform.CurrentPage;
            // The first history is read only once, so each switch must refill this same collection
            // for the waits below to see it.
            var trend = viewModel.ChartVm.ChartHistories[0];
            // The hours for each switch option, by index.
            var hours = new[] { 1, 2, 6, 12, 24 };
            for (var option = 0; option < hours.Length; option++)
            {
                Select(Descendants<ChartFilterWithCustomFilter>(page).Single().CustomSwitch, option);
                // The wait ends when the oldest point reaches to within five minutes of the frame
                // start, which shows the new frame has loaded; for option 2 that is a point older
                // than six hours less five minutes.
                AndroidHost.WaitFor(() => trend.Count > 1 && trend[0].Timestamp < DateTime.Now.AddHours(-hours[option]).AddMinutes(5));
                // The count may fall up to three short of the expected number of points.
                Assert.InRange(trend.Count, points[option] - 3, points[option]);
                Assert.InRange(trend[0].Timestamp, DateTime.Now.AddHours(-hours[option]).AddMinutes(-2), DateTime.Now);
                Assert.InRange(trend.Last().Timestamp, DateTime.Now.AddMinutes(-3), DateTime.Now);
            }

            // This opens the filter page, and Apply is pressed with its defaults, which are today
            // from midnight.
            FormsPlatform.RunOnMainThread(() => ((ICommand)viewModel.CustomChartFilterVm.ChartFilterCommand).Execute(null));
            var filter = Shown<ChartFilterPage>().ViewModel;
            FormsPlatform.RunOnMainThread(() => ((ICommand)filter.ApplyButtonCommand).Execute(null));
            AndroidHost.WaitFor(() => viewModel.CustomChartFilterVm.IsUsingCustomPeriod && !viewModel.ShowLoading);
            Assert.Equal(DateTime.Today, viewModel.ChartVm.XAxisMin);
            // The trend has one point a minute since midnight; at 10:00 it expects 596 to 601
            // points.
            Assert.InRange(trend.Count, (DateTime.Now - DateTime.Today).TotalMinutes - 4, (DateTime.Now - DateTime.Today).TotalMinutes + 1);
            Assert.InRange(trend[0].Timestamp, DateTime.Today, DateTime.Today.AddMinutes(1));
            Assert.InRange(trend.Last().Timestamp, DateTime.Now.AddMinutes(-3), DateTime.Now);
        }

        /// <summary>
        /// Claims, waits for a poll, unclaims and waits for a poll: the claimed-by line and buttons follow each step.
        /// </summary>
        private static void ClaimsAndUnclaims(Func<string> claimedBy, Func<bool> showClaim, Func<bool> showUnclaim, IReactiveCommand claim, IReactiveCommand unclaim)
        {
            // The item must start unclaimed, with only the claim button shown.
            Assert.True(string.IsNullOrEmpty(claimedBy()) && showClaim() && !showUnclaim());

            FormsPlatform.RunOnMainThread(() => ((ICommand)claim).Execute(null));
            // The claim is shown at once, and the poll after it must not undo it.
            AndroidHost.WaitFor(() => claimedBy() == "Demo User");
            WaitForPoll();
            Assert.True(claimedBy() == "Demo User" && !showClaim() && showUnclaim());

            FormsPlatform.RunOnMainThread(() => ((ICommand)unclaim).Execute(null));
            // The unclaim must also hold over the next poll, with the buttons back as they
            // started.
            AndroidHost.WaitFor(() => string.IsNullOrEmpty(claimedBy()));
            WaitForPoll();
            Assert.True(string.IsNullOrEmpty(claimedBy()) && showClaim() && !showUnclaim());
        }
    }
}

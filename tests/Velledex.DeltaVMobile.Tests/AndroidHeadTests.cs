/*
 * Drives the Android head end to end in one process. AndroidHost.Launch starts MainActivity on the
 * stubbed platform, every step that touches Forms elements, commands or native views runs through
 * FormsPlatform.RunOnMainThread, and AndroidHost.WaitFor polls until navigation or loading has
 * caught up. The tests cover the demo notification and how its intent brings the activity back,
 * the Preferences links and logout, the alerts shown when no link can be opened, action bar titles
 * with screen orientation, which renderers draw which views, and how the SciChart surface follows
 * a chart's line points. Config, Launcher and NotificationManager are reached through static
 * members and outlive a test, so a test that enters demo mode or changes Launcher.CanOpen undoes
 * it in a finally block.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Input;
using Android.Content.PM;
using Android.Support.V7.Widget;
using Android.Widget;
using Velledex.DeltaVMobile.Custom;
using Velledex.DeltaVMobile.D.Droid;
using Velledex.DeltaVMobile.D.Droid.Custom;
using Velledex.DeltaVMobile.Infrastructure;
using Velledex.DeltaVMobile.Utilities.Realm;
using Velledex.DeltaVMobile.ViewModels;
using Velledex.DeltaVMobile.Views;
using MvvmHelpers;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Visuals;
using SciChart.Charting.Visuals.Axes;
using Splat;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;
using Xunit;
using Button = Xamarin.Forms.Button;
using ListView = Xamarin.Forms.ListView;
using NotificationManager = Android.App.NotificationManager;

namespace Velledex.DeltaVMobile.Tests
{
    public class AndroidHeadTests
    {
        [Fact]
        public void TheDemoNotificationFromNotificationSettingsOpensAlarmListOne()
        {
            var activity = AndroidHost.Launch();
            // Clears earlier records so that Posted.Single() below sees only the notification this
            // test triggers; it throws if none or several were posted.
            NotificationManager.ClearRecords();
            try
            {
                var login = ((Login)FormsPlatform.CurrentPage).ViewModel;
                // Demo mode reaches Home without a server. The command runs on the main thread,
                // like every UI action here.
                FormsPlatform.RunOnMainThread(() => ((ICommand)login.DemoModeCommand).Execute(null));
                var preferences = OpenPreferences();
                TapRow(preferences, "Notifications");
                AndroidHost.WaitFor(() => FormsPlatform.CurrentPage is NotificationSettings);

                var settings = (NotificationSettings)FormsPlatform.CurrentPage;
                // SendClicked raises the button's Clicked event as a tap would, without any
                // renderer or touch.
                FormsPlatform.RunOnMainThread(() => ((IButtonController)settings.FindByName<Button>("TriggerDemoNotification")).SendClicked());
                var banner = NotificationManager.Posted.Single().Notification;
                Assert.Equal("DeltaV Mobile Alarm", banner.ContentTitle);

                // Tapped from the notification shade while the app is in the background.
                FormsPlatform.RunOnMainThread(() =>
                {
                    // The activity is paused and stopped before the intent arrives, then started
                    // and resumed, so the intent reaches an existing activity that is stopped.
                    activity.PerformPause();
                    activity.PerformStop();
                    activity.PerformNewIntent(banner.ContentIntent.Intent);
                    activity.PerformStart();
                    activity.PerformResume();
                });
                AndroidHost.WaitFor(() => FormsPlatform.CurrentPage is AlarmListPage);

                // The demo banner is expected to open alarm list 1 and keep demo mode on. A
                // RecreateCount of 0 means the activity was reused rather than recreated.
                Assert.Equal(1, ((AlarmListPage)FormsPlatform.CurrentPage).ViewModel.AlarmListId);
                Assert.True(Config.GetInstance().IsInDemoMode);
                Assert.Equal(0, activity.RecreateCount);
            }
            finally
            {
                // Demo mode is held on the shared Config object, so it is turned off even when an
                // assertion fails.
                Config.GetInstance().TurnOffDemoMode();
            }
        }

        [Fact]
        public void PreferencesOpenFeedbackAndSupportShowTheDeviceAndLogOut()
        {
            // The server is disposed when the method returns, after the logout step.
            using var server = ServerHost.Start();
            AndroidHost.Launch();
            PushTests.LogIn(server);
            // OpenedUris keeps growing across tests, so the two new URIs are read at indexes
            // offset from this count.
            var opened = Launcher.OpenedUris.Count;

            var preferences = OpenPreferences();
            var device = Locator.Current.GetService<IDevice>();
            Assert.Equal(device.GetAppVersion(), preferences.ViewModel.Version);
            Assert.Equal(device.GetId(), preferences.ViewModel.DeviceId);
            // After a real login there is no Notifications row. In demo mode there is one, since
            // the first test taps it.
            Assert.DoesNotContain(preferences.ViewModel.PreferencesLinkViewModels, link => link.LinkName == "Notifications");

            TapRow(preferences, "Send Feedback");
            TapRow(preferences, "Support Page");
            // Waits until both taps have opened a URI: the feedback mail first, then the support
            // page.
            AndroidHost.WaitFor(() => Launcher.OpenedUris.Count == opened + 2);
            // Unescaped so that the device lines, newlines included, can be matched as plain text.
            var mail = Uri.UnescapeDataString(Launcher.OpenedUris[opened].ToString());
            Assert.StartsWith("mailto:feedback@mobile.example", mail);
            Assert.Contains($"Device: {device.GetDeviceType()}\nOS: {device.GetOsVersion()}\nVersion: {device.GetAppVersion()}", mail);
            Assert.Equal("support.example", Launcher.OpenedUris[opened + 1].Host);

            // Logout is expected to return to Login and clear the auth token.
            FormsPlatform.RunOnMainThread(() => ((ICommand)preferences.ViewModel.LogoutCommand).Execute(null));
            AndroidHost.WaitFor(() => FormsPlatform.CurrentPage is Login);
            Assert.Null(Config.GetInstance().AuthToken);
        }

        [Fact]
        public void WhenNothingCanOpenTheLinksAnAlertSaysSo()
        {
            AndroidHost.Launch();
            var login = ((Login)FormsPlatform.CurrentPage).ViewModel;
            FormsPlatform.RunOnMainThread(() => ((ICommand)login.DemoModeCommand).Execute(null));
            var preferences = OpenPreferences();
            // With CanOpen false no link opens. It is set back in the finally block so that later
            // tests can open links again.
            Launcher.CanOpen = false;
            try
            {
                TapRow(preferences, "Send Feedback");
                // Waiting for the first alert before the second tap keeps the alerts in tap order,
                // which the assertion below compares.
                AndroidHost.WaitFor(() => FormsPlatform.Alerts.Any());
                TapRow(preferences, "Support Page");
                AndroidHost.WaitFor(() => FormsPlatform.Alerts.Count() == 2);

                Assert.Equal(new[] { "Unable to Send Feedback", "Unable to view Support Page" }, FormsPlatform.Alerts.Select(alert => alert.Title));
            }
            finally
            {
                Launcher.CanOpen = true;
                Config.GetInstance().TurnOffDemoMode();
            }
        }

        [Fact]
        public void EachPageTitleReachesTheActionBarAndOnlyUnlockedPagesMayTurn()
        {
            var activity = AndroidHost.Launch();
            var login = ((Login)FormsPlatform.CurrentPage).ViewModel;
            try
            {
                FormsPlatform.RunOnMainThread(() => ((ICommand)login.DemoModeCommand).Execute(null));
                // Home may follow the sensor, while the notification list and Preferences are held
                // in portrait. Each title must reach the toolbar's title view.
                AndroidHost.WaitFor(() => ActionBarTitle(activity) == "Home");
                Assert.Equal(("Home", ScreenOrientation.Sensor), (ActionBarTitle(activity), activity.RequestedOrientation));

                var notificationsButton = DemoTests.Descendants<Button>(FormsPlatform.CurrentPage).Single(b => b.AutomationId == "BtnActiveNotification");
                FormsPlatform.RunOnMainThread(() => ((IButtonController)notificationsButton).SendClicked());
                AndroidHost.WaitFor(() => ActionBarTitle(activity) == "Active Notifications");
                Assert.IsType<CustomNotificationListPage>(FormsPlatform.CurrentPage);
                Assert.Equal(("Active Notifications", ScreenOrientation.Portrait), (ActionBarTitle(activity), activity.RequestedOrientation));

                // Popping back to Home restores its title and sensor orientation, which shows the
                // portrait lock applies per page.
                FormsPlatform.RunOnMainThread(() => FormsPlatform.CurrentPage.Navigation.PopAsync());
                AndroidHost.WaitFor(() => ActionBarTitle(activity) == "Home");
                Assert.Equal(("Home", ScreenOrientation.Sensor), (ActionBarTitle(activity), activity.RequestedOrientation));

                OpenPreferences();
                AndroidHost.WaitFor(() => ActionBarTitle(activity) == "Preferences");
                Assert.Equal(("Preferences", ScreenOrientation.Portrait), (ActionBarTitle(activity), activity.RequestedOrientation));
            }
            finally
            {
                Config.GetInstance().TurnOffDemoMode();
            }
        }

        [Fact]
        public void TheExportedRenderersDrawTheViewsOfThePagesShown()
        {
            AndroidHost.Launch();
            var loginButton = ((Login)FormsPlatform.CurrentPage).FindByName<CustomButton>("LoginButton");
            // The background is read on the main thread from the native control of the renderer
            // the platform made for the login button.
            Assert.Equal(Resource.Drawable.clicked_rectangle, FormsPlatform.RunOnMainThread(() => Renderer<CustomButtonRenderer>(loginButton).Control.BackgroundResource));
            var login = ((Login)FormsPlatform.CurrentPage).ViewModel;
            try
            {
                FormsPlatform.RunOnMainThread(() => ((ICommand)login.DemoModeCommand).Execute(null));
                DemoTests.Shown<HomePage>();
                var viewModel = DemoTests.ViewModel<ParameterDetailsViewModel>(2);
                var page = DemoTests.Open<ParameterDetailsPage>(viewModel);
                // Waits for loading to end so that the chart view model holds its lines before the
                // surface is read.
                AndroidHost.WaitFor(() => !viewModel.ShowLoading);

                // The page's chart view hands its lines to the SciChart surface the renderer made.
                var surface = (SciChartSurface)Renderer<DvSciChartAndroid>(page.FindByName<DvSciChart>("Chart")).Control;
                var trend = viewModel.ChartVm.ChartHistories[0];
                // After option 1 of the filter switch is chosen, waits until the first line holds
                // more than 100 points and the first series on the surface has the same count,
                // which shows the surface has caught up.
                DemoTests.Select(DemoTests.Descendants<ChartFilterWithCustomFilter>(page).Single().CustomSwitch, 1);
                AndroidHost.WaitFor(() => trend.Count > 100 && FormsPlatform.RunOnMainThread(() => surface.RenderableSeries[0].DataSeries.Count) == trend.Count);
                FormsPlatform.RunOnMainThread(() =>
                {
                    // Each line is expected on the surface as one series of the same length, in
                    // the same order.
                    Assert.Equal(viewModel.ChartVm.ChartHistories.Select(line => line.Count), surface.RenderableSeries.Select(series => series.DataSeries.Count));
                    var xAxis = Assert.IsType<DateAxis>(surface.XAxes.Single());
                    Assert.Equal("HH:mm", xAxis.TextFormatting);
                    // The axis minimum is a Java Date whose Time is milliseconds since the Unix
                    // epoch. It is turned into local time and compared with XAxisMin to within one
                    // second.
                    Assert.Equal(viewModel.ChartVm.XAxisMin.Value, DateTimeOffset.FromUnixTimeMilliseconds(((Java.Util.Date)xAxis.VisibleRange.Min).Time).LocalDateTime, TimeSpan.FromSeconds(1));
                    Assert.IsType<NumericAxis>(surface.YAxes.Single());
                });

                FormsPlatform.RunOnMainThread(() => ((IButtonController)DemoTests.Descendants<Button>(page).Single(x => x.AutomationId == "ImageSettings")).SendClicked());
                var buttons = DemoTests.Descendants<ChartFilterDurationButton>(DemoTests.Shown<ChartFilterPage>());
                // Tapping the duration-4 button is expected to turn its text white, while every
                // other duration button stays grey (155, 155, 155).
                FormsPlatform.RunOnMainThread(() => ((IButtonController)buttons.Single(x => x.Duration == 4)).SendClicked());
                // The colours are keyed by Duration, so two buttons with the same duration would
                // make ToDictionary throw.
                var textColors = FormsPlatform.RunOnMainThread(() => buttons.ToDictionary(x => x.Duration, x => Renderer<ChartFilterDurationButtonRenderer>(x).Control.CurrentTextColor));
                Assert.Equal((int)Android.Graphics.Color.White, textColors[4]);
                Assert.All(textColors.Where(x => x.Key != 4), x => Assert.Equal((int)Android.Graphics.Color.Rgb(155, 155, 155), x.Value));
            }
            finally
            {
                Config.GetInstance().TurnOffDemoMode();
            }
        }

        [Fact]
        public void AChartGivenNewLinePointsShowsThemInPlaceOfTheOldOnes()
        {
            var activity = AndroidHost.Launch();
            // Builds count points one minute apart, ending one minute before now, with values 0 to
            // count-1. For example, Trend(5) spans now-5 to now-1 minutes with values 0 to 4.
            ObservableRangeCollection<TrendViewModel> Trend(int count) => new ObservableRangeCollection<TrendViewModel>(
                Enumerable.Range(0, count).Select(i => new TrendViewModel { Timestamp = DateTime.Now.AddMinutes(i - count), Value = i }));
            var chart = new DvSciChart { LineSeries = new ObservableCollection<DvSciChartLineSeries> { new DvSciChartLineSeries() }, LinePoints1 = Trend(20) };
            var renderer = new DvSciChartAndroid(activity);
            // Setting the element makes the renderer build its surface from the 20 starting
            // points.
            FormsPlatform.RunOnMainThread(() => renderer.SetElement(chart));

            FormsPlatform.RunOnMainThread(() => chart.LinePoints1 = Trend(5));

            // The count is 5, not 20 or 25, because the new points replace the old series data
            // instead of being added to it.
            Assert.Equal(5, FormsPlatform.RunOnMainThread(() => ((SciChartSurface)renderer.Control).RenderableSeries[0].DataSeries.Count));
        }

        private static T Renderer<T>(VisualElement element) where T : IVisualElementRenderer
        {
            // Assert.IsType checks the exact type, so a subclass of T or a missing renderer fails
            // the test.
            return Assert.IsType<T>(FormsPlatform.GetRenderer(element));
        }

        private static string ActionBarTitle(MainActivity activity)
        {
            // The title is read from the toolbar_title text view inside the toolbar, not from the
            // toolbar's own title.
            var toolbar = activity.FindViewById<Toolbar>(Resource.Id.toolbar);
            return ((TextView)toolbar.FindViewById(Resource.Id.toolbar_title)).Text;
        }

        internal static Preferences OpenPreferences()
        {
            // Starts from Home, whose only toolbar item opens Preferences. The wait also needs the
            // binding context to be set so that the caller can use ViewModel.
            AndroidHost.WaitFor(() => FormsPlatform.CurrentPage is HomePage);
            var home = (HomePage)FormsPlatform.CurrentPage;
            FormsPlatform.RunOnMainThread(() => ((IMenuItemController)home.ToolbarItems.Single()).Activate());
            AndroidHost.WaitFor(() => FormsPlatform.CurrentPage is Preferences page && page.BindingContext != null);
            return (Preferences)FormsPlatform.CurrentPage;
        }

        private static void TapRow(Preferences preferences, string name)
        {
            var list = preferences.FindByName<ListView>("PreferencesList");
            // The row index is the link's position in PreferencesLinkViewModels, and this relies
            // on it matching the list's row order; FindIndex gives -1 for a name that is not
            // there.
            var index = preferences.ViewModel.PreferencesLinkViewModels.ToList().FindIndex(link => link.LinkName == name);
            FormsPlatform.RunOnMainThread(() => list.NotifyRowTapped(index, null));
        }
    }
}

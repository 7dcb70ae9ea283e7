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
            NotificationManager.ClearRecords();
            try
            {
                var login = ((Login)FormsPlatform.CurrentPage).ViewModel;
                FormsPlatform.RunOnMainThread(() => ((ICommand)login.DemoModeCommand).Execute(null));
                var preferences = OpenPreferences();
                TapRow(preferences, "Notifications");
                AndroidHost.WaitFor(() => FormsPlatform.CurrentPage is NotificationSettings);

                var settings = (NotificationSettings)FormsPlatform.CurrentPage;
                FormsPlatform.RunOnMainThread(() => ((IButtonController)settings.FindByName<Button>("TriggerDemoNotification")).SendClicked());
                var banner = NotificationManager.Posted.Single().Notification;
                Assert.Equal("DeltaV Mobile Alarm", banner.ContentTitle);

                // Tapped from the notification shade while the app is in the background.
                FormsPlatform.RunOnMainThread(() =>
                {
                    activity.PerformPause();
                    activity.PerformStop();
                    activity.PerformNewIntent(banner.ContentIntent.Intent);
                    activity.PerformStart();
                    activity.PerformResume();
                });
                AndroidHost.WaitFor(() => FormsPlatform.CurrentPage is AlarmListPage);

                Assert.Equal(1, ((AlarmListPage)FormsPlatform.CurrentPage).ViewModel.AlarmListId);
                Assert.True(Config.GetInstance().IsInDemoMode);
                Assert.Equal(0, activity.RecreateCount);
            }
            finally
            {
                Config.GetInstance().TurnOffDemoMode();
            }
        }

        [Fact]
        public void PreferencesOpenFeedbackAndSupportShowTheDeviceAndLogOut()
        {
            using var server = ServerHost.Start();
            AndroidHost.Launch();
            PushTests.LogIn(server);
            var opened = Launcher.OpenedUris.Count;

            var preferences = OpenPreferences();
            var device = Locator.Current.GetService<IDevice>();
            Assert.Equal(device.GetAppVersion(), preferences.ViewModel.Version);
            Assert.Equal(device.GetId(), preferences.ViewModel.DeviceId);
            Assert.DoesNotContain(preferences.ViewModel.PreferencesLinkViewModels, link => link.LinkName == "Notifications");

            TapRow(preferences, "Send Feedback");
            TapRow(preferences, "Support Page");
            AndroidHost.WaitFor(() => Launcher.OpenedUris.Count == opened + 2);
            var mail = Uri.UnescapeDataString(Launcher.OpenedUris[opened].ToString());
            Assert.StartsWith("mailto:feedback@mobile.example", mail);
            Assert.Contains($"Device: {device.GetDeviceType()}\nOS: {device.GetOsVersion()}\nVersion: {device.GetAppVersion()}", mail);
            Assert.Equal("support.example", Launcher.OpenedUris[opened + 1].Host);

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
            Launcher.CanOpen = false;
            try
            {
                TapRow(preferences, "Send Feedback");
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
                AndroidHost.WaitFor(() => ActionBarTitle(activity) == "Home");
                Assert.Equal(("Home", ScreenOrientation.Sensor), (ActionBarTitle(activity), activity.RequestedOrientation));

                var notificationsButton = DemoTests.Descendants<Button>(FormsPlatform.CurrentPage).Single(b => b.AutomationId == "BtnActiveNotification");
                FormsPlatform.RunOnMainThread(() => ((IButtonController)notificationsButton).SendClicked());
                AndroidHost.WaitFor(() => ActionBarTitle(activity) == "Active Notifications");
                Assert.IsType<CustomNotificationListPage>(FormsPlatform.CurrentPage);
                Assert.Equal(("Active Notifications", ScreenOrientation.Portrait), (ActionBarTitle(activity), activity.RequestedOrientation));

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
        public void TheExportedRenderersAttachAndTheTrendChartDrawsTheChartViewsLines()
        {
            var activity = AndroidHost.Launch();
            var loginButton = ((Login)FormsPlatform.CurrentPage).FindByName<CustomButton>("LoginButton");
            var durationButton = new ChartFilterDurationButton { IsSelected = true };
            var list = new CustomListView();
            var chart = new DvSciChart
            {
                XAxis = new ObservableCollection<DvSciChartXAxis> { new DvSciChartXAxis { ShowXAxis = true } },
                YAxis = new ObservableCollection<DvSciChartYAxis> { new DvSciChartYAxis { LineThickness = 1f } },
                LineSeries = new ObservableCollection<DvSciChartLineSeries> { new DvSciChartLineSeries(), new DvSciChartLineSeries(), new DvSciChartLineSeries() }
            };

            FormsPlatform.RunOnMainThread(() =>
            {
                Assert.Equal(Resource.Drawable.clicked_rectangle, Attach<CustomButtonRenderer>(loginButton, activity).Control.BackgroundResource);
                var duration = Attach<ChartFilterDurationButtonRenderer>(durationButton, activity);
                Assert.Equal((int)Android.Graphics.Color.White, duration.Control.CurrentTextColor);
                durationButton.IsSelected = false;
                Assert.Equal((int)Android.Graphics.Color.Rgb(155, 155, 155), duration.Control.CurrentTextColor);
                Assert.Same(list, Attach<CustomListViewRenderer>(list, activity).Element);
            });

            // The renderer is made when the page shows; the page's bindings then hand the chart its lines.
            var surface = FormsPlatform.RunOnMainThread(() => (SciChartSurface)Attach<DvSciChartAndroid>(chart, activity).Control);
            var end = DateTime.Now;
            FormsPlatform.RunOnMainThread(() =>
            {
                chart.LinePoints1 = Trend(end, 10, 20);
                chart.LinePoints2 = Trend(end, 50, 20);
                chart.LinePoints3 = Trend(end, 90, 5);
            });
            FormsPlatform.Flush();

            Assert.Equal(new[] { 20, 20, 5 }, surface.RenderableSeries.Select(series => ((XyDataSeries<DateTime, double>)series.DataSeries).Count));
            var xAxis = Assert.IsType<DateAxis>(surface.XAxes.Single());
            Assert.Equal("HH:mm", xAxis.TextFormatting);
            Assert.Equal(end.AddMinutes(-19), DateTimeOffset.FromUnixTimeMilliseconds(((Java.Util.Date)xAxis.VisibleRange.Min).Time).LocalDateTime, TimeSpan.FromSeconds(1));
            Assert.IsType<NumericAxis>(surface.YAxes.Single());

            FormsPlatform.RunOnMainThread(() => chart.LinePoints1.AddRange(Trend(end.AddMinutes(1), 30, 1), NotifyCollectionChangedAction.Reset));
            var first = (XyDataSeries<DateTime, double>)surface.RenderableSeries[0].DataSeries;
            Assert.Equal(21, first.Count);
            Assert.Equal(30, first.YValues[20]);
        }

        private static MvvmHelpers.ObservableRangeCollection<TrendViewModel> Trend(DateTime end, double value, int count)
        {
            return new MvvmHelpers.ObservableRangeCollection<TrendViewModel>(Enumerable.Range(0, count)
                .Select(i => new TrendViewModel { Timestamp = end.AddMinutes(i - count + 1), Value = value + i % 3 }));
        }

        private static T Attach<T>(VisualElement element, MainActivity activity) where T : IVisualElementRenderer
        {
            var renderer = Assert.IsType<T>(Registrar.Registered.GetHandlerForObject<IVisualElementRenderer>(element, activity));
            renderer.SetElement(element);
            return renderer;
        }

        private static string ActionBarTitle(MainActivity activity)
        {
            var toolbar = activity.FindViewById<Toolbar>(Resource.Id.toolbar);
            return ((TextView)toolbar.FindViewById(Resource.Id.toolbar_title)).Text;
        }

        private static Preferences OpenPreferences()
        {
            AndroidHost.WaitFor(() => FormsPlatform.CurrentPage is HomePage);
            var home = (HomePage)FormsPlatform.CurrentPage;
            FormsPlatform.RunOnMainThread(() => ((IMenuItemController)home.ToolbarItems.Single()).Activate());
            AndroidHost.WaitFor(() => FormsPlatform.CurrentPage is Preferences page && page.BindingContext != null);
            return (Preferences)FormsPlatform.CurrentPage;
        }

        private static void TapRow(Preferences preferences, string name)
        {
            var list = preferences.FindByName<ListView>("PreferencesList");
            var index = preferences.ViewModel.PreferencesLinkViewModels.ToList().FindIndex(link => link.LinkName == name);
            FormsPlatform.RunOnMainThread(() => list.NotifyRowTapped(index, null));
        }
    }
}

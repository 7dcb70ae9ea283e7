/*
 * Launches the Android host activity and checks the startup results: the root page, the services
 * registered in the Splat locator, the demo data seeded into the realm store, and the toolbar
 * title. A second test marks the device as physical and expects a rooted-device alert instead of
 * the navigation page.
 */
using System.Linq;
using System.Net.Http;
using Android.Support.V7.Widget;
using Android.Widget;
using Velledex.DeltaVMobile.CannedData.Models;
using Velledex.DeltaVMobile.D.Droid;
using Velledex.DeltaVMobile.Infrastructure;
using Velledex.DeltaVMobile.Utilities.Realm;
using Velledex.DeltaVMobile.Views;
using ModernHttpClient;
using Splat;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace Velledex.DeltaVMobile.Tests
{
    public class StartTests
    {
        [Fact]
        public void LaunchShowsTheLoginPageWithItsTitleAndSeedsTheDemoData()
        {
            var activity = AndroidHost.Launch();

            var navigationPage = Assert.IsType<NavigationPage>(Application.Current.MainPage);
            Assert.IsType<Login>(navigationPage.RootPage);
            Assert.IsType<AndroidDevice>(Locator.Current.GetService<IDevice>());
            Assert.IsType<NativeMessageHandler>(Locator.Current.GetService<HttpMessageHandler>());
            Assert.Same(activity, Locator.Current.GetService<ICustomActionBar>());
            // Single requires exactly one CannedHomeList row, so seeding twice on launch would
            // fail here.
            Assert.Single(Locator.Current.GetService<DemoDataRealmStore>().BeginQuery().All<CannedHomeList>());

            var toolbar = activity.FindViewById<Toolbar>(Resource.Id.toolbar);
            Assert.Equal("Log In", ((TextView)toolbar.FindViewById(Resource.Id.toolbar_title)).Text);
        }

        [Fact]
        public void APhysicalDeviceWithSignsOfRootIsRefused()
        {
            // Set before launch so startup sees a physical device; the finally block restores
            // Virtual for the other tests.
            DeviceInfo.DeviceType = DeviceType.Physical;
            try
            {
                AndroidHost.Launch();
                // Waits until an alert is raised instead of asserting straight after launch.
                AndroidHost.WaitFor(() => FormsPlatform.Alerts.Any());

                Assert.Equal("Rooted Device Detected", FormsPlatform.Alerts.Single().Title);
                Assert.IsNotType<NavigationPage>(Application.Current.MainPage);
            }
            finally
            {
                DeviceInfo.DeviceType = DeviceType.Virtual;
            }
        }
    }
}

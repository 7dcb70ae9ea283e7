/*
 * Tests sharing a view and opening a shared link. The share icon on a parameter page starts an
 * Android chooser around a send intent that carries the page's link and a screenshot file. A view
 * intent opened while logged out fills in the login's server and opens the linked page after
 * login. A demo link, or a link to the server in use, opens its page directly, and a link to any
 * other host opens nothing. ShareViewHelper must read back from a link the same server the login
 * stored.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Input;
using Android.Content;
using Android.Support.V4.Content;
using Velledex.DeltaVMobile.Infrastructure;
using Velledex.DeltaVMobile.ViewModels;
using Velledex.DeltaVMobile.Views;
using ReactiveUI;
using Splat;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace Velledex.DeltaVMobile.Tests
{
    public class ShareTests
    {
        [Fact]
        public void TheShareIconHandsTheLinkAndAScreenshotToTheShareSheet()
        {
            using var server = ServerHost.Start();
            AndroidHost.Launch();
            PushTests.LogIn(server);
            // Cleared so that the one activity started by the share icon is the only one checked
            // below.
            Context.ClearStartedActivities();
            var detailsVm = Locator.Current.GetService<ParameterDetailsViewModel>();
            // Set before the push, so the page shows parameter 3 and the shared link ends in 3.
            detailsVm.Id = 3;
            FormsPlatform.RunOnMainThread(() => Locator.Current.GetService<INavigationService<ReactiveObject>>().PushAsync(detailsVm));
            AndroidHost.WaitFor(() => FormsPlatform.CurrentPage is ParameterDetailsPage);

            var share = DemoTests.Descendants<Image>(FormsPlatform.CurrentPage).Single(image => image.AutomationId == "Share.png");
            // Runs the share image's only gesture recognizer, as a tap would.
            FormsPlatform.RunOnMainThread(() => ((TapGestureRecognizer)share.GestureRecognizers.Single()).Command.Execute(null));
            AndroidHost.WaitFor(() => Context.StartedActivities.Any());

            var chooser = Context.StartedActivities.Single();
            Assert.Equal(Intent.ActionChooser, chooser.Action);
            var send = (Intent)chooser.GetParcelableExtra(Intent.ExtraIntent);
            Assert.Equal(Intent.ActionSend, send.Action);
            Assert.Equal($"http://shared-views.example/{server.Address}/parameterdetails/3", send.GetStringExtra(Intent.ExtraText));
            // FileProvider maps the stream's content URI back to the screenshot file, which must
            // not be empty.
            var screenshot = FileProvider.GetFileForUri((Android.Net.Uri)send.GetParcelableExtra(Intent.ExtraStream));
            Assert.True(new FileInfo(screenshot.Path).Length > 0);
        }

        [Fact]
        public void ALinkOpenedWhileLoggedOutPrefillsLoginAndOpensThePageAfterLogin()
        {
            using var server = ServerHost.Start();
            AndroidHost.Launch(ViewIntent($"http://shared-views.example/{server.Address}/annalarmdetails/2"));
            // The link is stored in Config before the login shows. Flush then runs the pending
            // main-thread work.
            AndroidHost.WaitFor(() => !string.IsNullOrEmpty(Config.GetInstance().ShareViewUrl));
            FormsPlatform.Flush();

            var login = Assert.IsType<Login>(FormsPlatform.CurrentPage);
            Assert.Equal(server.Address, login.ViewModel.Server);
            // Only the server comes from the link, and the username stays empty.
            Assert.Equal("", login.ViewModel.Username);

            PushTests.LogIn(server);
            AndroidHost.WaitFor(() => FormsPlatform.CurrentPage is AnnAlarmDetailsPage);

            Assert.Equal(2, ((AnnAlarmDetailsPage)FormsPlatform.CurrentPage).ViewModel.Id);
            // After login the home page is the root, so going back from the linked page leads
            // home.
            Assert.IsType<HomePage>(((NavigationPage)Application.Current.MainPage).RootPage);
        }

        [Fact]
        public void ADemoLinkOrALinkToTheServerInUseOpensThePageDirectly()
        {
            var activity = AndroidHost.Launch(ViewIntent("http://shared-views.example/demo/parameterdetails/3"));
            AndroidHost.WaitFor(() => FormsPlatform.CurrentPage is ParameterDetailsPage);
            Assert.True(Config.GetInstance().IsInDemoMode);
            Assert.Equal(3, ((ParameterDetailsPage)FormsPlatform.CurrentPage).ViewModel.Id);
            // Turned off so the server login below does not run in demo mode.
            Config.GetInstance().TurnOffDemoMode();

            // Logins are stored only on a physical device (the launch's root check refuses one on this host).
            using var server = ServerHost.Start();
            activity = AndroidHost.Launch();
            // Disposed at the end of the test, which ends the physical-device setting.
            using var physicalDevice = AndroidHost.UsePhysicalDevice();
            PushTests.LogIn(server);
            // Simulates a link arriving at the running activity rather than starting a new one.
            FormsPlatform.RunOnMainThread(() => activity.PerformNewIntent(ViewIntent($"http://shared-views.example/{server.Address}/supalarmdetails/101")));
            AndroidHost.WaitFor(() => FormsPlatform.CurrentPage is SupAlarmDetailsPage);

            Assert.Equal(101, ((SupAlarmDetailsPage)FormsPlatform.CurrentPage).ViewModel.Id);
            Assert.IsType<HomePage>(((NavigationPage)Application.Current.MainPage).RootPage);
        }

        [Fact]
        public void ALinkToAnotherHostIsNoSharedViewThoughItsPathNamesTheSharedViewsHost()
        {
            // The host differs, so a path that names the shared-views host does not make it a
            // shared view.
            AndroidHost.Launch(ViewIntent("http://plant.example/shared-views.example/demo/parameterdetails/3"));

            Assert.IsType<Login>(FormsPlatform.CurrentPage);
            Assert.False(Config.GetInstance().IsInDemoMode);
        }

        [Fact]
        public void ALinkNamesItsServerAsTheLoginStoresIt()
        {
            AndroidHost.Launch();
            var config = Config.GetInstance();
            var helper = new ShareViewHelper();
            try
            {
                // A plain name, a name with a port, and a scheme-prefixed address all must
                // round-trip.
                foreach (var server in new[] { "plant", "plant:8443", "sb://plant-relay.planthc" })
                {
                    config.SetApiBaseUrl(server);
                    var link = helper.GetConstructedUrl(helper.GetAppModeIndicator(config), "parameterdetails", 3);
                    Assert.Equal(config.GetBaseUrl(), helper.GetServer(link));
                }
            }
            finally
            {
                // Puts the default server back, so other tests are not affected.
                config.SetApiBaseUrl("localhost");
            }
        }

        private static Intent ViewIntent(string link)
        {
            // An ACTION_VIEW intent with the link as its data, the way a link opened from another
            // app arrives.
            return new Intent(Intent.ActionView) { Data = Android.Net.Uri.Parse(link) };
        }
    }
}

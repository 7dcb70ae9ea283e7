/*
 * Sets up the application shell. The constructor asks the registered AStartupCheck whether to
 * start, and only then shows Login inside a dark-blue NavigationPage and listens for connectivity
 * changes. Lifecycle events are passed on to AppRuntimeGlobals, and resuming also clears the
 * Config flag IsOpeningFromUrl.
 */
using Velledex.DeltaVMobile.Infrastructure;
using Velledex.DeltaVMobile.Utilities;
using Velledex.DeltaVMobile.Views;
using Plugin.Connectivity;
using Plugin.Connectivity.Abstractions;
using Splat;
using Xamarin.Forms;

namespace Velledex.DeltaVMobile
{
    public class App : Application
    {
        public static readonly string AppDarkBlue = "#004B8D";

        public App()
        {
            // When the check fails, no page is set here, because PerformStartupCheck has already
            // set a blank page and raised its own alert.
            if(ShouldStart())
            {
                SetLoginAsRootPage();

                // Monitor internet connectivity
                CrossConnectivity.Current.ConnectivityChanged += delegate (object sender, ConnectivityChangedEventArgs e) 
                {
                    // Only a lost connection raises an alert; getting the connection back is
                    // ignored.
                    if (!e.IsConnected)
                        Current.MainPage.DisplayAlert("Internet Connectivity", "The internet connectivity is lost. Please check the connection.", "OK");
                };
            }
        }

        public static bool ShouldStart()
        {
            // The platform's AStartupCheck must be registered with the Splat locator before App is
            // constructed.
            return Locator.Current.GetService<AStartupCheck>().PerformStartupCheck();
        }

        public static void SetLoginAsRootPage()
        {
            SetMainPage(new Login());
        }

        /// <summary>
        /// Assigning MainPage replaces the previous navigation stack.
        /// </summary>
        public static void SetMainPage(Page rootContentPage)
        {
            Current.MainPage = GetNavigationPage(rootContentPage);
        }

        private static NavigationPage GetNavigationPage(Page contentPage)
        {
            return new NavigationPage(contentPage)
            {
                BarBackgroundColor = Color.FromHex(App.AppDarkBlue),
                BarTextColor = Color.White
            };
        }

        protected override void OnStart()
        {
            // Handle when your app starts
            AppRuntimeGlobals.OnStart();
        }

        protected override void OnSleep()
        {
            // Handle when your app sleeps
            AppRuntimeGlobals.OnSleep();
        }

        protected override void OnResume()
        {
            // Handle when your app resumes
            AppRuntimeGlobals.OnResume();
            Locator.Current.GetService<Config>().IsOpeningFromUrl = false;
        }
    }
}

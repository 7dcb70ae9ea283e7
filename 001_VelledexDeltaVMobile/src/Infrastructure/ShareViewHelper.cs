/*
 * Builds and opens shareable links to parameter and alarm detail views. GetShareViewUrl builds a
 * link with three trailing segments: a mode segment, a view segment and an id. The mode segment is
 * "demo", a dash-encoded relay url, or the API authority; the view segment comes from the view
 * model's type name. OpenShareView reads those segments back by position after splitting on "/".
 * Demo links turn on demo mode and navigate at once. Server links navigate only when the stored
 * login's server matches and the user is logged in. Otherwise the url is parked in
 * Config.ShareViewUrl. After login, ModifyLoginCredsIfNeeded and LoginRedirect use it.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Velledex.DeltaVMobile.Custom;
using Velledex.DeltaVMobile.Models;
using Velledex.DeltaVMobile.ViewModels;
using Velledex.DeltaVMobile.ViewModels.HomePage;
using ReactiveUI;
using Splat;

namespace Velledex.DeltaVMobile.Infrastructure
{
    public class ShareViewHelper
    {
        /// <summary>
        /// Appears as its own path segment; IsDemoUrl looks for it with a slash on each side.
        /// </summary>
        public static readonly string DemoModeIndicator = "demo";
        private const string SHAREVIEW_OPA_PREFIX = "http://shared-views.example/-";

        public ShareViewHelper()
        {
            Config = Locator.Current.GetService<Config>();
            ShareView = Locator.Current.GetService<ICustomShareView>();
            Device = Locator.Current.GetService<IDevice>();
            NavService = Locator.Current.GetService<INavigationService<ReactiveObject>>();
        }

        public Config Config { get; set; }
        public ICustomShareView ShareView { get; set; }
        public IDevice Device { get; set; }
        public INavigationService<ReactiveObject> NavService { get; set; }

        public void OpenShareView(string url)
        {
            if (IsDemoUrl(url))
            {
                HandleDemoUrl(url);
                return;
            }

            HandleServerUrl(url);
        }

        public void LoginRedirect()
        {
            // The stored url is cleared before navigating, so a second call has nothing to
            // redirect to. NavigateToView swallows errors, so an empty or malformed url simply
            // does nothing.
            var url = Config.ShareViewUrl;
            Config.ShareViewUrl = "";
            NavigateToView(url);
        }

        private void HandleServerUrl(string url)
        {
            var authService = Locator.Current.GetService<IAuthService>();

            // Both conditions are needed: a logged-in session on a different server than the link
            // falls through to the login path.
            if (StoredLoginMatchesUrl(url) && authService.IsUserLoggedIn())
            {
                NavigateToView(url);
            }
            else
            {
                // The url is kept so that login can finish with LoginRedirect or
                // ModifyLoginCredsIfNeeded; a new Login page is built so it is prefilled from it.
                Config.ShareViewUrl = url;
                App.SetLoginAsRootPage();
                NavService.PopToRootAsync(true);
            }
        }

        public string GetRebuiltShareViewUrl(string url)
        {
            return new Regex("-").Replace(url.Substring(1), "://", 1);
        }

        private bool StoredLoginMatchesUrl(string url)
        {
            var urlServer = GetServer(url);
            var storedServer = Device.GetCredentials().Server;
            // Contains rather than equality, so a stored server that carries a scheme or path
            // around the url's server still matches; an empty urlServer matches any non-empty
            // stored server.
            return !string.IsNullOrEmpty(storedServer) && storedServer.Contains(urlServer);
        }

        public string GetServer(string url)
        {
            // The scheme's double slash yields an empty element, so after splitting index 2 is the
            // host, 3 the mode segment, 4 the view and 5 the id; fewer than four parts gives an
            // empty server.
            var urlArray = url.Split('/');
            var urlServer = string.Empty;
            if (urlArray.Length >= 4)
            {
                // The default port is stripped before comparing against the stored server.
                urlServer = urlArray[3];
                // The separator-and-default-port text is removed so a url that names the default
                // port compares equal to a stored server without one.
                if (urlServer.Contains($"{Config.PORT_SEPARATOR}{Config.DEFAULT_PORT}"))
                {
                    urlServer = urlServer.Replace($"{Config.PORT_SEPARATOR}{Config.DEFAULT_PORT}", "");
                }
                if (urlServer.StartsWith("-"))
                {
                    urlServer = GetRebuiltShareViewUrl(urlServer);
                }
            }

            return urlServer;
        }

        private void HandleDemoUrl(string url)
        {
            Config.TurnOnDemoMode();
            Config.IsOpeningFromUrl = true;
            NavigateToView(url);
        }

        private static bool IsDemoUrl(string url)
        {
            // Any "/demo/" segment anywhere in the url counts, not only in the mode position.
            return url.Contains("/" + DemoModeIndicator + "/");
        }

        private void NavigateToView(string url)
        {
            try
            {
                var vm = GetUrlsViewModel(url);
                var id = GetUrlsId(url);

                // The view segment is tested by Contains in this order, and a segment matching
                // none of the three is ignored.
                if (vm.Contains("parameterdetails"))
                {
                    NavigateToParameterDetails(id);
                }
                else if (vm.Contains("annalarmdetails"))
                {
                    NavigateToAnnAlarmDetails(id);
                }
                else if (vm.Contains("supalarmdetails"))
                {
                    NavigateToSupAlarmDetails(id);
                }
            }
            catch (Exception) { }
        }

        private static int GetUrlsId(string url)
        {
            var parts = url.Split('/');
            // A non-numeric id throws FormatException, and a short url throws on the index;
            // NavigateToView catches both.
            return Convert.ToInt32(parts[5]);
        }

        private static string GetUrlsViewModel(string url)
        {
            var parts = url.Split('/');
            return parts[4];
        }

        private void NavigateToParameterDetails(int routeId)
        {
            var detailVm = Locator.Current.GetService<ParameterDetailsViewModel>();
            detailVm.Id = routeId;

            var homeVm = Locator.Current.GetService<HomeListViewModel>();

            // The view model resolved from the locator gets the route id and is pushed under a new
            // main page with the home list view model; the returned task is not awaited.
            NavService.PushWithNewMainPageFromShareViewAsync(detailVm, homeVm);
        }

        private void NavigateToAnnAlarmDetails(int routeId)
        {
            var detailVm = Locator.Current.GetService<AnnAlarmDetailsViewModel>();
            detailVm.Id = routeId;

            var homeVm = Locator.Current.GetService<HomeListViewModel>();

            NavService.PushWithNewMainPageFromShareViewAsync(detailVm, homeVm);
        }

        private void NavigateToSupAlarmDetails(int routeId)
        {
            var detailVm = Locator.Current.GetService<SupAlarmDetailsViewModel>();
            detailVm.Id = routeId;

            var homeVm = Locator.Current.GetService<HomeListViewModel>();

            NavService.PushWithNewMainPageFromShareViewAsync(detailVm, homeVm);
        }

        public LoginCredentials ModifyLoginCredsIfNeeded(LoginCredentials loginCreds)
        {
            var url = Config.ShareViewUrl;

            // Credentials change only when a parked url points at a different server: username and
            // password are blanked and the server is taken from the url, so the login page opens
            // on that server.
            if (!string.IsNullOrWhiteSpace(url) && !StoredLoginMatchesUrl(url))
            {
                loginCreds.Username = "";
                loginCreds.Password = "";
                loginCreds.Server = GetServer(url);
            }

            return loginCreds;
        }

        public string GetShareViewUrl(BaseAppViewModel vm)
        {
            // With the default ToString, which returns the full type name, the view segment is
            // derived from the view model's type.
            var viewToShare = GetViewToShare(vm.ToString());
            var serverOrDemoMode = GetAppModeIndicator(Config);
            return GetConstructedUrl(serverOrDemoMode, viewToShare, vm.Id);
        }

        public string GetConstructedUrl(string serverOrDemoMode, string viewToShare, int id)
        {
            return $"http://shared-views.example/{serverOrDemoMode}/{viewToShare}/{id}";
        }

        public string GetViewToShare(string vmString)
        {
            // Turns the view model type name into the path segment. For example
            // "Velledex.DeltaVMobile.ViewModels.ParameterDetailsViewModel" becomes
            // "parameterdetails".
            return vmString.ToLower().Replace("velledex.deltavmobile.viewmodels.", "").Replace("viewmodel", "");
        }

        public string GetAppModeIndicator(Config config)
        {
            string serverOrDemoMode;
            if (config.IsInDemoMode)
            {
                serverOrDemoMode = DemoModeIndicator;
            }
            else if (config.IsARelayUrl)
            {
                serverOrDemoMode = $"-{config.RelayUrl.Replace("://", "-")}";
            }
            else
            {
                // Authority is the host plus any non-default port.
                serverOrDemoMode = config.ApiBaseUrl.Authority;
            }

            return serverOrDemoMode;
        }
    }
}

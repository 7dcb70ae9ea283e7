/*
 * Drives the login screen: the constructor gets its services from the Splat locator, builds the
 * commands, and loads the saved credentials and server history from the device. LoginCall checks
 * the fields and the server URL, points Config at that server, leaves demo mode, authenticates and
 * fetches app info. OnAuthenticationComplete then either sends a LoginFailure through
 * LogInteraction for the view to handle, or navigates. On success, a share-view URL or
 * notification ids held in Config pick the first page, and each id is reset to zero once used.
 * Demo mode navigates straight to the home list without authenticating.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using ReactiveUI;
using Splat;
using Velledex.DeltaVMobile.Infrastructure;
using Velledex.DeltaVMobile.Models;
using Velledex.DeltaVMobile.Custom;
using Velledex.DeltaVMobile.Infrastructure.Notifications;

namespace Velledex.DeltaVMobile.ViewModels
{
    [DefaultRegistration]
    public class LoginViewModel : ReactiveObject
    {
        private IDevice _device;
        private readonly Config _config;
        private readonly IRegisterForRemoteNotifications _registerForRemoteNotifications;
        private ShareViewHelper _shareViewHelper;
        private LoginCredentials _loginCreds;
        /// <summary>
        /// Saved logins. ServerFieldOnUnfocused indexes this with the already lower-cased Server
        /// value, so that lookup only succeeds when an entry's key equals its server in lower case.
        /// </summary>
        private Dictionary<string, LoginCredentials> _loginInfo;
        private List<string> _serverList = new List<string>();

        private string _username;
        public string Username
        {
            get => _username;

            set => this.RaiseAndSetIfChanged(ref _username, value);
        }

        private string _password;
        public string Password
        {
            get => _password;

            set => this.RaiseAndSetIfChanged(ref _password, value);
        }

        private string _server;
        public string Server
        {
            get => _server;

            // Lower-cases on every assignment and leaves null as null, so "ABC" is stored as
            // "abc"; this includes values set from history and stored credentials.
            set => this.RaiseAndSetIfChanged(ref _server, value?.ToLower());
        }

        public List<string> ServerList
        {
            get => _serverList;
            // Notification only fires when a different list instance is assigned;
            // PrepareLoginCredentials changes the existing list in place with Clear and Add, which
            // raises no change for this property.
            set => this.RaiseAndSetIfChanged(ref _serverList, value);
        }

        private int _selectedIndex;
        public int SelectedIndex
        {
            get => _selectedIndex;
            set => this.RaiseAndSetIfChanged(ref _selectedIndex, value);
        }

        private bool _serverHistoryVisibility;
        public bool ServerHistoryVisibility
        {
            get => _serverHistoryVisibility;
            set => this.RaiseAndSetIfChanged(ref _serverHistoryVisibility, value);
        }

        private bool _showLoading;
        public bool ShowLoading
        {
            get => _showLoading;

            set => this.RaiseAndSetIfChanged(ref _showLoading, value);
        }

        public IReactiveCommand LoginCommand { get; private set; }
        public ICommand ServerFieldOnUnfocusedCommand { get; private set; }
        public IReactiveCommand DemoModeCommand { get; private set; }

        public IDataService DataService { get; set; }
        public IAuthService AuthService { get; set; }
        public AppInfoService ApiVersionService { get; set; }
        public Interaction<LoginFailure, bool> LogInteraction { get; set; }
        public ICustomStoreCert StoreCert { get; set; }

        public LoginViewModel()
        {
            // Commands built with CreateFromTask report that they cannot execute while their task
            // is running, so a second tap does not start a second login.
            LoginCommand = ReactiveCommand.CreateFromTask(LoginCall);
            ServerFieldOnUnfocusedCommand = new Command(ServerFieldOnUnfocused);
            DemoModeCommand = ReactiveCommand.CreateFromTask(StartDemoMode);
            DataService = Locator.Current.GetService<IDataFactory>().GetDataService();
            AuthService = Locator.Current.GetService<IAuthService>();
            ApiVersionService = Locator.Current.GetService<AppInfoService>();
            _device = Locator.Current.GetService<IDevice>();
            _config = Locator.Current.GetService<Config>();
            _registerForRemoteNotifications = Locator.Current.GetService<IRegisterForRemoteNotifications>();
            _shareViewHelper = Locator.Current.GetService<ShareViewHelper>();
            LogInteraction = new Interaction<LoginFailure, bool>();
            ShowLoading = false;
            // Must run after _device and _shareViewHelper are resolved above, because it calls
            // both.
            PrepareLoginCredentials();
        }

        /// <summary>
        /// Copies the stored username and server into the fields, but a null stored value keeps
        /// whatever the field already holds. It relies on _loginCreds having been loaded in the
        /// constructor.
        /// </summary>
        public void PopulateLoginCredentials()
        {
            Username = _loginCreds.Username ?? Username;
            Server = _loginCreds.Server ?? Server;
        }

        private void PrepareLoginCredentials()
        {
            _loginInfo = _device.GetLoginInformation();

            _loginCreds = _device.GetCredentials();
            // The share-view helper may replace the device's stored credentials before they are
            // used to fill the fields.
            _loginCreds = _shareViewHelper.ModifyLoginCredsIfNeeded(_loginCreds);
            
            // The history picker is shown only when there is a choice, so a single saved server,
            // or none, hides it.
            ServerHistoryVisibility = _loginInfo.Count > 1;
            // Clearing first keeps a repeated call from adding each server twice.
            ServerList.Clear();
            foreach(var kvp in _loginInfo)
            {
                ServerList.Add(kvp.Value.Server);
            }
        }

        private async Task LoginCall()
        {
            // If any of the three fields is null or empty, the command ends without showing any
            // message.
            if (!string.IsNullOrEmpty(Username) && !string.IsNullOrEmpty(Password) &&
                !string.IsNullOrEmpty(Server))
            {
                if (_config.IsValidUrl(Server))
                {
                    ShowLoading = true;
                    // The base URL must be set before Request so authentication goes to the
                    // entered server, and demo mode is switched off so the app uses that live
                    // server.
                    _config.SetApiBaseUrl(Server);
                    _config.TurnOffDemoMode();

                    var authResponse = await AuthService.Request(Username, Password);

                    // App info is fetched whatever the authentication result was, and the loading
                    // indicator is hidden only after both calls return.
                    await ApiVersionService.GetAppInfo();
                    ShowLoading = false;

                    await OnAuthenticationComplete(authResponse);
                }
                else
                {
                    // The bool returned by the interaction's handler is not used here.
                    await LogInteraction.Handle(LoginFailure.InvalidServerUrl);
                }
            }
        }

        private async Task OnAuthenticationComplete(AuthRequestResponse authResponse)
        {
            // Device registration states lead to their own pages, Success continues into the app,
            // and every other listed response becomes the matching LoginFailure for the view.
            switch (authResponse)
            {
                case AuthRequestResponse.CredentialError:
                    await LogInteraction.Handle(LoginFailure.InvalidCredentials);
                    break;

                case AuthRequestResponse.DeviceNotRegisteredToUserError:
                    await NavigateToTermsAndConditionsPage();
                    break;

                case AuthRequestResponse.DevicePendingRegistrationError:
                    await NavigateToPendingApprovalPage();
                    break;

                case AuthRequestResponse.ServerNotReachable:
                    await LogInteraction.Handle(LoginFailure.ServerCommunicationError);
                    break;

                case AuthRequestResponse.NoMobileLicenses:
                    await LogInteraction.Handle(LoginFailure.NoMobileLicenses);
                    break;

                case AuthRequestResponse.NotMobileUser:
                    await LogInteraction.Handle(LoginFailure.NotMobileUser);
                    break;

                case AuthRequestResponse.SystemLicenseError:
                    await LogInteraction.Handle(LoginFailure.SystemLicenseInvalid);
                    break;
                case AuthRequestResponse.LicenseExpiredError:
                    await LogInteraction.Handle(LoginFailure.LicenseExpired);
                    break;
                case AuthRequestResponse.AccountLocked:
                    await LogInteraction.Handle(LoginFailure.AccountLocked);
                    break;
                case AuthRequestResponse.MaxRegistrationRequests:
                    await LogInteraction.Handle(LoginFailure.MaxRegistrationRequests);
                    break;
                case AuthRequestResponse.InvalidSSL:
                    await LogInteraction.Handle(LoginFailure.InvalidSSL);
                    break;

                case AuthRequestResponse.Success:
                    _registerForRemoteNotifications.Register();

                    var config = Locator.Current.GetService<Config>();
                    // The expiry alert appears only for a relay URL whose GracePeriodValidity
                    // parses as an integer; text that is not a number skips the alert and login
                    // continues. For example, "0" shows the less-than-a-day message, "1" the
                    // one-day message and "5" the message saying 5 days.
                    if (config.IsARelayUrl && !config.GracePeriodValidity.Equals(String.Empty) && int.TryParse(config.GracePeriodValidity, out int validityDays))
                    {
                        if (validityDays == 0)
                        {
                            await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(String.Empty, "Your Secure Off-Premise Access will stop working in less than a day. Please contact your local Velledex Representative to renew your subscription.", "Proceed with Login");
                        } else if (validityDays == 1)
                        {
                            await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(String.Empty, "Your Secure Off-Premise Access will stop working in a day. Please contact your local Velledex Representative to renew your subscription.", "Proceed with Login");
                        } else
                        {
                            await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(String.Empty, $"Your Secure Off-Premise Access will stop working in {config.GracePeriodValidity} days. Please contact your local Velledex Representative to renew your subscription.", "Proceed with Login");
                        }
                        
                    }

                    // Order of precedence: a pending share-view URL, then an alarm-list
                    // notification, then a watch-list item notification, then the home list. Ids
                    // of zero or below mean nothing is pending.
                    if (!string.IsNullOrWhiteSpace(_config.ShareViewUrl))
                    {
                        _shareViewHelper.LoginRedirect();
                    }
                    else if (_config.NotificationAlarmListId > 0)
                    {
                        await NavigateToAlarmListPage();
                    }
                    else if (_config.NotificationWatchListItemId > 0)
                    {
                        await NavigateToWatchListItemPage();
                    }
                    else
                    {
                        await NavigateToHomeList();
                    }                    
                    break;

                // Any response not listed above, including values added to the enum later, is
                // reported as UnknownError.
                default:
                    await LogInteraction.Handle(LoginFailure.UnknownError); ;
                    break;
            }
        }


        /// <summary>
        /// Opens the alarm list named by a notification and passes the home list view model along
        /// with it to the navigation call.
        /// </summary>
        private Task NavigateToAlarmListPage()
        {
            var homeListViewModel = Locator.Current.GetService<HomePage.HomeListViewModel>();
            var alarmListViewModel = Locator.Current.GetService<AlarmListViewModel>();
            alarmListViewModel.AlarmListId = _config.NotificationAlarmListId;
            // Reset so a later login does not open the same alarm list again, because the branch
            // above only fires while the id is greater than zero.
            _config.NotificationAlarmListId = 0;
            return Locator.Current.GetService<INavigationService<ReactiveObject>>().PushWithNewMainPageFromPushAsync(alarmListViewModel, homeListViewModel);
        }

        private Task NavigateToWatchListItemPage()
        {
            var homeListViewModel = Locator.Current.GetService<HomePage.HomeListViewModel>();
            var parameterDetailsViewModel = Locator.Current.GetService<ParameterDetailsViewModel>();
            parameterDetailsViewModel.Id = _config.NotificationWatchListItemId;
            // Reset for the same reason as the alarm list id, so the watch-list branch fires only
            // once per notification.
            _config.NotificationWatchListItemId = 0;
            return Locator.Current.GetService<INavigationService<ReactiveObject>>().PushWithNewMainPageFromPushAsync(parameterDetailsViewModel, homeListViewModel);
        }
        private static Task NavigateToHomeList()
        {
            var navigationService = Locator.Current.GetService<INavigationService<ReactiveObject>>();
            var viewModel = Locator.Current.GetService<HomePage.HomeListViewModel>();
            return navigationService.PushAsync(viewModel);
        }

        private Task NavigateToTermsAndConditionsPage()
        {
            var navigationService = Locator.Current.GetService<INavigationService<ReactiveObject>>();
            var viewModel = Locator.Current.GetService<DeviceTermsAndConditionsViewModel>();
            // The terms page receives the username that was just used to sign in.
            viewModel.Username = Username;
            return navigationService.PushAsync(viewModel);
        }

        private Task NavigateToPendingApprovalPage()
        {
            var navigationService = Locator.Current.GetService<INavigationService<ReactiveObject>>();
            var viewModel = Locator.Current.GetService<DevicePendingApprovalViewModel>();
            return navigationService.PushAsync(viewModel);
        }

        private async Task StartDemoMode()
        {
            // Demo mode is switched on before navigating, with no credentials or server check and
            // no authentication.
            _config.TurnOnDemoMode();
            await NavigateToHomeList();
        }

        private void ServerFieldOnUnfocused()
        {
            // Guards against an empty history and against an out-of-range selection; for example,
            // SelectedIndex -1, meaning nothing is picked, returns without changing the fields.
            if (ServerList.Count == 0 || SelectedIndex < 0 || SelectedIndex >= ServerList.Count)
            {
                return;
            }

            Server = ServerList[SelectedIndex];
            // Server has just been lower-cased by its setter, and that value is the key used for
            // this lookup.
            Username = _loginInfo[Server].Username;
            // The password is cleared so a password typed for the previous server is not sent to
            // the newly chosen one.
            Password = string.Empty;
        }
    }
}

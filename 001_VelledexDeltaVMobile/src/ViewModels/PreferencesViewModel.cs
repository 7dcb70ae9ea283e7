/*
 * Backs the preferences screen. On construction it resolves config, device and cache services from
 * the Splat locator, wires the logout command, reads the app version and device id, and fills the
 * link list. The list always holds a feedback mail link and a support page link, plus a
 * notification-settings entry only in demo mode. Logout clears the local cache, ends the server
 * session, and then resets navigation to the login page.
 */
using System;
using System.Threading.Tasks;
using Velledex.DeltaVMobile.Infrastructure;
using Velledex.DeltaVMobile.Infrastructure.Caching;
using Headspring;
using MvvmHelpers;
using ReactiveUI;
using Splat;

namespace Velledex.DeltaVMobile.ViewModels
{
    [DefaultRegistration]
    public class PreferencesViewModel : ReactiveObject
    {
        private ICacheService _cacheService;
        private bool _isNotificationsTurnedOn;
        private IDevice _device;

        private ObservableRangeCollection<PreferencesLinkModel> _preferencesLinkViewModels;
        private Config _config;
        private string _version;
        private string _deviceId;

        public PreferencesViewModel()
        {
            PreferencesLinkViewModels = new ObservableRangeCollection<PreferencesLinkModel>();
            _config = Locator.Current.GetService<Config>();
            _device = Locator.Current.GetService<IDevice>();
            _cacheService = Locator.Current.GetService<ICacheService>();

            // The services above must be resolved before this point: CreateMailTo reads _device,
            // and LoadLinks reads _config.
            SetupCommands();
            Version = _device.GetAppVersion();
            DeviceId = _device.GetId();
            LoadLinks();
        }

        private void LoadLinks()
        {
            //Feedback
            var uri = new Uri(CreateMailTo());
            // ListTitle values are numbered in the order the links are added, which gives each row
            // a distinct title.
            PreferencesLinkViewModels.Add(new PreferencesLinkModel
            {
                LinkName = "Send Feedback",
                LinkType = typeof(Uri),
                LinkData = uri,
                ListTitle = "ListItem 1"
            });
            //Support
            var support = new Uri("http://support.example/en-US/products-services/control-and-safety-systems-lifecycle-services/Pages/TechnicalSupport.aspx");
            PreferencesLinkViewModels.Add(new PreferencesLinkModel
            {
                LinkName = "Support Page",
                LinkType = typeof(Uri),
                LinkData = support,
                ListTitle = "ListItem 2"
            });

            if (_config.IsInDemoMode)
            {
                //Notifications
                PreferencesLinkViewModels.Add(new PreferencesLinkModel
                {
                    LinkName = "Notifications",
                    LinkType = typeof(NotificationSettingsViewModel),
                    ListTitle = "ListItem 3"
                });
            }
        }

        /// <summary>
        /// Builds a mailto URI whose subject and body are percent-encoded. The body starts with two
        /// line breaks, then lists the device type, OS version and app version, each read from the
        /// device service on every call.
        /// </summary>
        private string CreateMailTo()
        {
            return $"mailto:feedback@mobile.example?subject=DeltaV%20Mobile%20Feedback&body=%0A%0ADevice%3A%20{_device.GetDeviceType()}%0AOS%3A%20{_device.GetOsVersion()}%0AVersion%3A%20{_device.GetAppVersion()}";
        }

        #region Commands
        
        /// <summary>
        /// The steps run in order: the cache is cleared first, and the server logout is awaited
        /// before navigation starts, so navigation begins only after that call completes.
        /// </summary>
        private async Task LogoutCommandHandler()
        {
            _cacheService.ClearCache();
            await EndServerSession();       
            await NavigateToRoot();
        }
        private static Task NavigateToRoot()
        {
            var navigation = Locator.Current.GetService<INavigationService<ReactiveObject>>();
            App.SetLoginAsRootPage();
           return navigation.PopToRootAsync(true);
        }
        private static Task EndServerSession()
        {
            var authService = Locator.Current.GetService<IAuthService>();
           return authService.LogOut();
        }

        #endregion
        
        #region Properties

        /// <summary>
        /// Nothing in this class sets this value; it only stores and notifies whatever a binding or
        /// caller writes.
        /// </summary>
        public bool IsNotificationsTurnedOn
        {
            get => _isNotificationsTurnedOn;
            set => this.RaiseAndSetIfChanged(ref _isNotificationsTurnedOn, value);
        }

        public ObservableRangeCollection<PreferencesLinkModel> PreferencesLinkViewModels
        {
            get => _preferencesLinkViewModels;
            set => this.RaiseAndSetIfChanged(ref _preferencesLinkViewModels, value);
        }

        public string Version
        {
            get => _version;
            set => this.RaiseAndSetIfChanged(ref _version, value);
        }

        public string DeviceId
        {
            get => _deviceId;
            set => this.RaiseAndSetIfChanged(ref _deviceId, value);
        }

        #endregion

        #region CommandProperties

        /// <summary>
        /// Assigned once by SetupCommands in the constructor; the command runs LogoutCommandHandler
        /// as an asynchronous task.
        /// </summary>
        public IReactiveCommand LogoutCommand { get; set; }

        private void SetupCommands()
        {
            LogoutCommand = ReactiveCommand.CreateFromTask(LogoutCommandHandler);
        }

        #endregion
    }
}

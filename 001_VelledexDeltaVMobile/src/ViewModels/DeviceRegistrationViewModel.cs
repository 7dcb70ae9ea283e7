/*
 * Collects a username and sends a registration request carrying the device id and id type through
 * the auth service. If the request succeeds, the pending approval page is pushed. The server URL
 * and device values shown on the page are read once, in the constructor.
 */
using Velledex.DeltaVMobile.Infrastructure;
using Velledex.DeltaVMobile.Models;
using ReactiveUI;
using Splat;
using System;
using System.Threading.Tasks;

namespace Velledex.DeltaVMobile.ViewModels
{
    [DefaultRegistration]
    public  class DeviceRegistrationViewModel : ReactiveObject
    {
        private Config _config;
        private IDevice _device;
        private IDataService _dataService;
        private IAuthService _authService;

        public DeviceRegistrationViewModel()
        {
            _config = Locator.Current.GetService<Config>();
            _device = Locator.Current.GetService<IDevice>();
            _dataService = Locator.Current.GetService<IDataFactory>().GetDataService();
            _authService = Locator.Current.GetService<IAuthService>();

            RegisterDeviceCommand = ReactiveCommand.CreateFromTask(RegisterDevice);
            BackCommand = ReactiveCommand.CreateFromTask(GoBack);
            RegistrationServerText = _config.GetBaseUrl();
            DeviceId = _device.GetId();
            DeviceIdType = _device.GetIdType();
            DeviceRegHeaderText = "Device Registration";
        }

        private async Task RegisterDevice()
        {
            // Username comes from the binding and is null if nothing has been entered.
            var model = new DeviceRegistrationModel()
            {
                Username = Username,
                PhoneIdentifier = DeviceId,
                PhoneIdentifierType = DeviceIdType
            };

            // A false result leaves the user on this page with nothing else done.
            var result = await _authService.RequestDeviceRegistration(model);

            if (result)
            {
                // The pending approval view model is resolved from the locator, then pushed.
                await Locator.Current.GetService<INavigationService<ReactiveObject>>().PushAsync(Locator.Current.GetService<DevicePendingApprovalViewModel>());
            }
        }

        private async Task GoBack()
        {
            // This pops only this page.
            await Locator.Current.GetService<INavigationService<ReactiveObject>>().PopAsync();
        }

        public string Username { get; set; }
        public string RegistrationServerText { get; set; }
        public string DeviceRegHeaderText { get; set; }
        public string DeviceId { get; set;  }
        public string DeviceIdType { get; set; }
        public IReactiveCommand RegisterDeviceCommand { get; set; }
        public IReactiveCommand BackCommand { get; set; }
    }
}

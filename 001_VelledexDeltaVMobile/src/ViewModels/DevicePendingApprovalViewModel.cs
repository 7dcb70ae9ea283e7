/*
 * Shows the registration server URL and the device id after a registration request. Back returns
 * to the root page.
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
    public class DevicePendingApprovalViewModel : ReactiveObject
    {
        private Config _config;
        private IDevice _device;

        public DevicePendingApprovalViewModel()
        {
            _config = Locator.Current.GetService<Config>();
            _device = Locator.Current.GetService<IDevice>();
            // These values are read once, in the constructor, and do not update later.
            RegistrationServerText = _config.GetBaseUrl();
            DeviceId = _device.GetId();
            DeviceRegHeaderText = "Device Registration";
            BackCommand = ReactiveCommand.CreateFromTask(GoBack);
        }

        private async Task GoBack()
        {
            // This returns to the root page rather than to the registration page underneath.
            await Locator.Current.GetService<INavigationService<ReactiveObject>>().PopToRootAsync(true);
        }

        public string RegistrationServerText { get; set; }
        public string DeviceId { get; set; }
        public string DeviceRegHeaderText { get; set; }
        public IReactiveCommand BackCommand { get; set; }
    }
}

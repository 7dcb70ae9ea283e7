/*
 * Both commands resolve the navigation service from the Splat locator only when they run. Accept
 * resolves a fresh DeviceRegistrationViewModel, copies this view model's Username into it and
 * pushes it; Back pops the current page.
 */
using ReactiveUI;
using Splat;
using System.Threading.Tasks;

namespace Velledex.DeltaVMobile.ViewModels
{
    /// <summary>
    /// Shown to an unregistered device before registration; accepting goes on to the registration
    /// request for the same user.
    /// </summary>
    [DefaultRegistration]
    public class DeviceTermsAndConditionsViewModel : ReactiveObject
    {
        public DeviceTermsAndConditionsViewModel()
        {
            AcceptCommand = ReactiveCommand.CreateFromTask(Accept);
            BackCommand = ReactiveCommand.CreateFromTask(GoBack);
        }

        private Task Accept()
        {
            var viewModel = Locator.Current.GetService<DeviceRegistrationViewModel>();
            // Username must already be set on this view model, or null is carried on to the
            // registration page.
            viewModel.Username = Username;
            return Locator.Current.GetService<INavigationService<ReactiveObject>>().PushAsync(viewModel);
        }

        private Task GoBack()
        {
            return Locator.Current.GetService<INavigationService<ReactiveObject>>().PopAsync();
        }

        public string Username { get; set; }
        public IReactiveCommand AcceptCommand { get; }
        public IReactiveCommand BackCommand { get; }
    }
}

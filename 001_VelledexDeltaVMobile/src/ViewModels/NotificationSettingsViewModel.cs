/*
 * Exposes notification settings to bindings: construction reads the demo flag from the Config
 * service and builds a demo-notification command whose task only completes.
 */
using System.Threading.Tasks;
using Velledex.DeltaVMobile.Infrastructure;
using ReactiveUI;
using Splat;

namespace Velledex.DeltaVMobile.ViewModels
{
    [DefaultRegistration]
    public class NotificationSettingsViewModel : ReactiveObject
    {
        private bool _isDemo;
        public NotificationSettingsViewModel()
        {
            SetDemoMode();
            SetDemoNotification();
        }

        private void SetDemoNotification()
        {
            DemoNotificationCommand = ReactiveCommand.CreateFromTask(DemoNotificationCommandHandler);
        }

        private Task DemoNotificationCommandHandler()
        {
            return Task.Run(() => true);
        }

        private void SetDemoMode()
        {
            // Config must already be registered in the Splat locator when this constructor runs.
            var config = Locator.Current.GetService<Config>();
            IsDemo = config.IsInDemoMode;
        }

        public bool IsDemo
        {
            get => _isDemo;
            // Raises a change notification only when the flag actually changes, so bindings update
            // once.
            set => this.RaiseAndSetIfChanged(ref _isDemo, value);
        }

        public IReactiveCommand DemoNotificationCommand { get; set; }

        public IReactiveCommand SaveToDeviceCommand { get; set; }
    }
}

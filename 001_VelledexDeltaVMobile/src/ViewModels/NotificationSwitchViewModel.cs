/*
 * Holds one notification's identifier, display name and on/off state as bindable properties, each
 * raising a change notification through ReactiveUI only when its value differs.
 */
using Velledex.DeltaVMobile.Infrastructure;
using ReactiveUI;
using Splat;

namespace Velledex.DeltaVMobile.ViewModels
{
    [DefaultRegistration]
    public class NotificationSwitchViewModel : ReactiveObject
    {
        private int _id;
        private string _notificationName;
        private bool _isEnabled;

        public int Id
        {
            get => _id;
            set => this.RaiseAndSetIfChanged(ref _id, value);
        }

        public string NotificationName
        {
            get => _notificationName;
            set => this.RaiseAndSetIfChanged(ref _notificationName, value);
        }

        public bool IsEnabled
        {
            get => _isEnabled;
            // Setting the same value again raises no notification, so repeated writes are silent.
            set => this.RaiseAndSetIfChanged(ref _isEnabled, value);
        }
    }
}

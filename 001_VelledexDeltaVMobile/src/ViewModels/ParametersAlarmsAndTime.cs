/*
 * Holds one display row: an alarm name, an elapsed-time text and an icon name. Each setter raises
 * a change notification only when the value actually differs, so bound views refresh only on real
 * changes.
 */
using ReactiveUI;

namespace Velledex.DeltaVMobile.ViewModels
{
    public class ParametersAlarmsAndTime : ReactiveObject
    {
        private string _alarmNameNew;
        public string AlarmNameNew
        {
            get => _alarmNameNew;
            set => this.RaiseAndSetIfChanged(ref _alarmNameNew, value);
        }

        private string _timeAgo;
        public string TimeAgo
        {
            get => _timeAgo;
            set => this.RaiseAndSetIfChanged(ref _timeAgo, value);
        }

        private string _icon = string.Empty;
        public string Icon
        {
            get => _icon;
            set => this.RaiseAndSetIfChanged(ref _icon, value);
        }
    }
}

/*
 * A modal view model for a chart time filter, where the end time is the start time plus Duration
 * in hours. Applying the filter sets IsApplied, pops the modal, and then raises the closed event
 * so listeners can read the chosen values.
 */
using ReactiveUI;
using Splat;
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Velledex.DeltaVMobile.ViewModels.Common;

namespace Velledex.DeltaVMobile.ViewModels
{
    [DefaultRegistration]
    public class ChartFilterViewModel : BaseModalViewModel<ChartFilterViewModel>
    {
        private int _duration;
        private DateTime _startDateTime;
        private DateTime _endDateTime;

        public ChartFilterViewModel()
        {
            ApplyButtonCommand = ReactiveCommand.CreateFromTask(ApplyConfiguredChartFilterAsync);

            ApplyButtonCommand.ThrownExceptions.Subscribe(exception =>
            {
                ReactiveCommandExceptionHandler(exception, nameof(ApplyButtonCommand));
            });

            // The start defaults to midnight today; with Duration still 0, the end equals the
            // start.
            _startDateTime = DateTime.Today;
        }

        private async Task ApplyConfiguredChartFilterAsync()
        {
            IsApplied = true;
            // The modal is popped before the event is raised, so listeners run after it has
            // closed.
            await Locator.Current.GetService<INavigationService<ReactiveObject>>().PopAsync();
            RaiseModalClosedEvent(this);
        }

        /// <summary>
        /// This modal has nothing to load.
        /// </summary>
        public override async Task LoadPageCommandHook()
        {

        }

        /// <summary>
        /// A plain property that raises no change notification.
        /// </summary>
        public bool IsApplied { get; set; }

        public int Duration
        {
            get => _duration;
            set
            {
                this.RaiseAndSetIfChanged(ref _duration, value);
                CalculateEndDateTime();
            }
        }

        public DateTime StartDateTime
        {
            get => _startDateTime;
            set
            {
                this.RaiseAndSetIfChanged(ref _startDateTime, value);
                CalculateEndDateTime();
            }
        }

        public DateTime EndDateTime
        {
            get
            {
                // The getter recomputes the end each time, so any value assigned directly is
                // overwritten on the next read.
                CalculateEndDateTime();
                return _endDateTime;
            }
            set => this.RaiseAndSetIfChanged(ref _endDateTime, value);
        }

        private void CalculateEndDateTime()
        {
            var dateTime = StartDateTime;
            // Duration is read as hours; for example, a start of today 00:00 with Duration 36
            // gives an end of 12:00 the next day, and a negative duration gives an earlier end.
            var timeSpan = new TimeSpan(Duration, 0, 0);
            EndDateTime = dateTime.AddTicks(timeSpan.Ticks);
        }

        public IReactiveCommand ApplyButtonCommand { get; private set; }
    }

}

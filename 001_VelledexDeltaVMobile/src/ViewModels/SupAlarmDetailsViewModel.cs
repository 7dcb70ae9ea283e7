/*
 * Shows the details of one suppressed alarm on top of the shared alarm-detail base. The two fetch
 * overrides call the suppressed-alarm endpoints, and SetUniqueProperties copies the suppression
 * fields out of the returned data. Two timed actions then keep elapsed-time values current: time
 * since suppression, refreshed every minute, and time left until unshelving, refreshed every five
 * seconds. Both are derived from SuppressedUtcTimestamp and the wall clock. The timed refreshes
 * update their text only when a suppressed timestamp was present.
 */
using System;
using System.Threading.Tasks;
using Velledex.DeltaVMobile.Extensions;
using Velledex.DeltaVMobile.Infrastructure;
using Velledex.DeltaVMobile.Utilities;
using Headspring;
using ReactiveUI;

namespace Velledex.DeltaVMobile.ViewModels
{
    [DefaultRegistration]
    public class SupAlarmDetailsViewModel : BaseAlarmDetailViewModel

    { 
        #region Constructors

        public SupAlarmDetailsViewModel() : base() 
        {
            // The intervals are one minute for the time-since-suppression value and five seconds
            // for the countdown to unshelving.
            TimedActions.Add(new TimeSpanAction(true, new TimeSpan(0,1,0), SetTimeSinceSuppressionAsync));
            TimedActions.Add(new TimeSpanAction(true,new TimeSpan(0,0,5),SetTimeLeftTillUnshelvedAsync));
        }

        #endregion

        #region Overridden Methods

        protected override  Task<ApiData> GetAlarmDetails(int id, DateTime? lastPollTime)
        {
            // The history time frame is parsed from the label of the chart switch's selected
            // option, so that option must be set before details are fetched.
            return DataService.GetSuppressedAlarmDetails(id,Enumeration<HistoryTimeFrame,int>.Parse(ChartSwitch.ViewModel.SelectedSwitchOption.Label), lastPollTime);
        }

        protected override  Task<ApiData> GetAlarmDetailsCustomTimespan(int id, DateTime? startTime = null, DateTime? endTime = null, bool includeHistoryData = true)
        {
            return DataService.GetSuppressedAlarmDetailsCustomTimespan(id, startTime, endTime, includeHistoryData);
        }

        protected override async Task SetUniqueProperties(ApiData details)
        {
            // TimestampsAvailable gates the display updates in both timed methods. When
            // suppressedTimestamp is missing or null, those methods still update the TimeSpan
            // values but leave the text alone.
            TimestampsAvailable = details.Properties.ContainsKeyAndValueIsNotNull("suppressedTimestamp");
            SuppressedUtcTimestamp = details.Properties.GetUtcTimeStampByPropertyName("suppressedTimestamp");
            SuppressedLocalTimestampDisplay = SuppressedUtcTimestamp.AlarmLocalDateTimeDisplay();
            SuppressionReason = details.Properties.GetStringValueByPropertyName("suppressionReason");
            IsShelved = details.Properties.GetValueByPropertyName<bool>("isShelved");
            IsOutOfService = details.Properties.GetValueByPropertyName<bool>("isOutOfService");
            TimeToUnShelved = details.Properties.GetTimeSpanByPropertyName("timeToUnshelved");

            // Both helpers finish synchronously, so WhenAll only waits on completed tasks. They
            // must run after the properties above are set, because they read
            // SuppressedUtcTimestamp and TimeToUnShelved.
            await Task.WhenAll(SetTimeSinceSuppressionAsync(), SetTimeLeftTillUnshelvedAsync());

            // Both displays are set here, when the details load, and again by the timed actions
            // that refresh the TimeSpan properties once a suppressed timestamp has loaded.
            TimeSuppressedCountDownDisplay = TimeSuppressedCountDown.AlarmTimeIn() + " ago";
            // The custom format prints days, hours, minutes and seconds as two digits each,
            // separated by colons. For example, 1 day 2 hours 3 minutes 4 seconds shows as
            // 01:02:03:04, and more than 99 days shows more day digits.
            TimeLeftTillUnshelvedDisplay = TimeLeftTillUnshelved.ToString("dd\\:hh\\:mm\\:ss");

        }

        /// <summary>
        /// Both orientation overrides have empty bodies, so no visibility changes are made here for
        /// either orientation.
        /// </summary>
        public override void SetConditionalDisplayVisibilityForPortrait()
        {
            
        }
        public override void SetConditionalDisplayVisibilityForLandscape()
        {
            
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Recomputed on every read from the current UTC clock, so two reads a moment apart differ.
        /// This relies on SuppressedUtcTimestamp being a UTC time.
        /// </summary>
        private TimeSpan CalculateTimeSinceSuppression => DateTime.UtcNow - SuppressedUtcTimestamp;

        /// <summary>
        /// Countdown is the shelve duration minus the time since suppression, clamped at zero. For
        /// a 2-hour shelve suppressed 30 minutes ago, it gives 1:30:00, shown as 00:01:30:00. Once
        /// more than 2 hours have passed, it stays at zero rather than going negative.
        /// </summary>
        private Task<TimeSpan> SetTimeLeftTillUnshelvedAsync()
        {
            TimeSpan timeLeft = TimeToUnShelved.Subtract(CalculateTimeSinceSuppression);
            TimeSpan positiveTimeLeft = timeLeft > TimeSpan.Zero ? timeLeft : TimeSpan.Zero;
            timeLeft = positiveTimeLeft;
            TimeLeftTillUnshelved = positiveTimeLeft;
            if (TimestampsAvailable)
                TimeLeftTillUnshelvedDisplay = TimeLeftTillUnshelved.ToString("dd\\:hh\\:mm\\:ss");
            return Task.FromResult(timeLeft);
        }
        
       /// <summary>
       /// Stores the elapsed time in TimeSuppressedCountDown and, when timestamps are present, its
       /// text followed by " ago". The returned value is that same TimeSpan.
       /// </summary>
       private Task<TimeSpan> SetTimeSinceSuppressionAsync()
        {
            var timeSinceSuppression = TimeSuppressedCountDown = CalculateTimeSinceSuppression;
            if (TimestampsAvailable)
                TimeSuppressedCountDownDisplay = TimeSuppressedCountDown.AlarmTimeIn() + " ago";
            return Task.FromResult(timeSinceSuppression);
        }

        #endregion

        #region Properties

        private DateTime _suppressedUtcTimestamp;
        public DateTime SuppressedUtcTimestamp
        {
            get => _suppressedUtcTimestamp;
            set => this.RaiseAndSetIfChanged(ref _suppressedUtcTimestamp, value);
        }

        private string _suppressedLocalTimestampDisplay;
        public string SuppressedLocalTimestampDisplay
        {
            get => _suppressedLocalTimestampDisplay;
            set => this.RaiseAndSetIfChanged(ref _suppressedLocalTimestampDisplay, value);
        }

        private TimeSpan _timeToUnshelved;
        public TimeSpan TimeToUnShelved
        {
            get => _timeToUnshelved;
            set => this.RaiseAndSetIfChanged(ref _timeToUnshelved, value);
        }
        private bool _isShelved;
        public bool IsShelved
        {
            get => _isShelved;
            set => this.RaiseAndSetIfChanged(ref _isShelved, value);
        }

        private bool _isOutOfService;
        public bool IsOutOfService
        {
            get => _isOutOfService;
            set => this.RaiseAndSetIfChanged(ref _isOutOfService, value);
        }

        private string _suppressionReason;
        public string SuppressionReason
        {
            get => _suppressionReason;
            set => this.RaiseAndSetIfChanged(ref _suppressionReason, value);
        }

        private TimeSpan _timeSuppressedCountDown;
        public TimeSpan TimeSuppressedCountDown
        {
            get => _timeSuppressedCountDown;
            set => this.RaiseAndSetIfChanged(ref _timeSuppressedCountDown, value);
        }

        private TimeSpan _timeLeftTillUnshelved;
        public TimeSpan TimeLeftTillUnshelved
        {
            get => _timeLeftTillUnshelved;
            set => this.RaiseAndSetIfChanged(ref _timeLeftTillUnshelved, value);
        }

        private string _timeLeftTillUnshelvedDisplay;
        public string TimeLeftTillUnshelvedDisplay
        {
            get => _timeLeftTillUnshelvedDisplay;
            set => this.RaiseAndSetIfChanged(ref _timeLeftTillUnshelvedDisplay, value);
        }

        private string _timeSuppressedCountDownDisplay;
        public string TimeSuppressedCountDownDisplay
        {
            get => _timeSuppressedCountDownDisplay;
            set => this.RaiseAndSetIfChanged(ref _timeSuppressedCountDownDisplay, value);
        }

        #endregion
    }
}

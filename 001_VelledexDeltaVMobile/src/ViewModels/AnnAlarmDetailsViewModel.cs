/*
 * Shows the details of an annunciated alarm. Data is fetched through DataService, and
 * response-time fields are read from the returned property bag. From these, the class works out
 * how long the alarm has been in and how much time is left to respond. SetUniqueProperties stores
 * TimeToRespond and the annunciated and DeltaV timestamps first, and both timed callbacks then
 * recompute their spans from those stored values. TimeSpan.MinValue marks "no response time", and
 * both the display text and the portrait panel visibility check for it.
 */
using Velledex.DeltaVMobile.Extensions;
using Velledex.DeltaVMobile.Infrastructure;
using Velledex.DeltaVMobile.Utilities;
using Headspring;
using ReactiveUI;
using System;
using System.Threading.Tasks;

namespace Velledex.DeltaVMobile.ViewModels
{
    [DefaultRegistration]
    public class AnnAlarmDetailsViewModel : BaseAlarmDetailViewModel
    {
        #region Private Vars
        private DateTime _annTimeStamp;
        private string _annLocalTimeStampDisplay;
        private string _timeInCountDownDisplay;
        private string _timeLeftToRespondDisplay;
        private DateTime _deltaVTimeStamp;
        private TimeSpan _timeToRespond;
        private string _timeToRespondText;
        private TimeSpan _timeLeftToRespond;
        private TimeSpan _timeInCountDown;
        private bool _showTimeToRespondPanel;
        #endregion

        public AnnAlarmDetailsViewModel() : base()
        {
            // CountDown timer updates every minute
            TimedActions.Add(new TimeSpanAction(true, new TimeSpan(0,1,0), SetTimeInCountDownAsync));
            // Time left to respond updates every 5 seconds
            TimedActions.Add(new TimeSpanAction(true, new TimeSpan(0, 0, 5), SetTimeLeftToRespondAsync));
        }

        #region Required Abstract Method Overrides
        protected override Task<ApiData> GetAlarmDetails(int id, DateTime? lastPollTime)
        {
            // The history time frame comes from the text label of the chart switch's selected
            // option, so that label must match a HistoryTimeFrame entry for Parse to resolve it.
            return DataService.GetAnnunciatedAlarmDetails(id, Enumeration<HistoryTimeFrame, int>.Parse(ChartSwitch.ViewModel.SelectedSwitchOption.Label), lastPollTime);
        }

        protected override Task<ApiData> GetAlarmDetailsCustomTimespan(int id, DateTime? startTime = null, DateTime? endTime = null, bool includeHistoryData = true)
        {
            return DataService.GetAnnunciatedAlarmDetailsCustomTimespan(id, startTime, endTime, includeHistoryData);
        }

        protected override async Task SetUniqueProperties(ApiData details)
        {
            // This is true only when the annunciatedTimestamp key is present and its value is not
            // null.
            this.TimestampsAvailable = details.Properties.ContainsKeyAndValueIsNotNull("annunciatedTimestamp");

            string timeToRespond = details.Properties.GetStringValueByPropertyName("timeToRespond");
            // Blank or missing text becomes TimeSpan.MinValue, the "no response time" marker;
            // otherwise TimeSpan.Parse reads it, for example "00:15:00" gives 15 minutes, and
            // unparseable text throws.
            TimeToRespond = !string.IsNullOrWhiteSpace(timeToRespond) ? TimeSpan.Parse(timeToRespond) : TimeSpan.MinValue;
            AnnUtcTimeStamp = details.Properties.GetUtcTimeStampByPropertyName("annunciatedTimestamp");
            DeltaVTimeStamp = details.Properties.GetUtcTimeStampByPropertyName("currentDeltaVTimestamp");
            TimeToRespondText = GetTimeToRespondText(details);
            // Both calculations read TimeToRespond and the two timestamps, so those must be
            // assigned above first; the display strings below are built from the results.
            await Task.WhenAll(SetTimeInCountDownAsync(), SetTimeLeftToRespondAsync());
            TimeLeftToRespondDisplay = GetTimeLeftToRespondDisplay(TimeLeftToRespond);
            TimeInCountDownDisplay = TimeInCountDown.AlarmTimeIn() + " ago";
            AnnLocalTimeStampDisplay = AnnUtcTimeStamp.AlarmLocalDateTimeDisplay();
        }

        private string GetTimeLeftToRespondDisplay(TimeSpan timeLeftToRespond)
        {
            string display = string.Empty;
            // A MinValue span means no response time, so the display stays an empty string.
            if (timeLeftToRespond > TimeSpan.MinValue)
            {
                // Whole days are folded into the hour count so spans over a day do not wrap, e.g.
                // 1 day 2 h 5 m 9 s gives 26 and then "26:05:09".
                double hours = timeLeftToRespond.Days > 0 ? (timeLeftToRespond.Days * 24) + timeLeftToRespond.Hours : timeLeftToRespond.Hours;
                display = $"{hours.ToString("00")}{timeLeftToRespond:\\:mm\\:ss}";
            }
            return display;
        }

        public override void SetConditionalDisplayVisibilityForPortrait()
        {
            // The panel shows in portrait only when a response time exists, and either it is
            // nonzero or a consequence-of-inaction text is present.
            ShowTimeToRespondPanel = TimeLeftToRespond != TimeSpan.MinValue && (TimeToRespond != TimeSpan.Zero || !string.IsNullOrWhiteSpace(ConsequenceOfInaction));
        }
        public override void SetConditionalDisplayVisibilityForLandscape()
        {
            // The landscape layout always hides the panel, whatever the data holds.
            ShowTimeToRespondPanel = false;
        }

        private string GetTimeToRespondText(ApiData details)
        {
            var timeToRespondText = details.Properties.GetStringValueByPropertyName("timeToRespondText");
            if (!string.IsNullOrWhiteSpace(timeToRespondText))
            {
                // The text is wrapped in parentheses, e.g. "15 min" becomes "(15 min)"; a missing
                // or blank value gives an empty string.
                return $"({timeToRespondText})";
            }
            return "";
        }
        #endregion

        #region Timer Action Methods
        private TimeSpan CalculateTimeSinceTimeIn()
        {
            // This is the elapsed time from annunciation to the current DeltaV time, and it is
            // negative if the DeltaV timestamp is earlier.
            return DeltaVTimeStamp.Subtract(this.AnnUtcTimeStamp);
        }
        private Task<TimeSpan> SetTimeLeftToRespondAsync()
        {
            var timeInCountDown = CalculateTimeSinceTimeIn();

            // MinValue is passed through unchanged so callers can still tell there is no response
            // time.
            if (TimeToRespond == TimeSpan.MinValue)
            {
                TimeLeftToRespond = TimeSpan.MinValue;
            }
            else
            {
                // Worked example: a 10 minute response time with 4 minutes elapsed leaves 6
                // minutes; with 12 minutes elapsed the result is negative and is clamped to zero
                // below.
                var timeLeftToRespond = TimeToRespond.Subtract(timeInCountDown);

                TimeLeftToRespond = timeLeftToRespond > TimeSpan.Zero ? timeLeftToRespond : TimeSpan.Zero;
            }
            return Task.FromResult(TimeLeftToRespond);
        }
        private Task<TimeSpan> SetTimeInCountDownAsync()
        {
            // The assignment raises the property change and also supplies the value returned in
            // the completed task.
            return Task.FromResult(TimeInCountDown = CalculateTimeSinceTimeIn());
        }
        #endregion
        
        #region Exposed Properties
        /// <summary>
        /// Each property setter raises a ReactiveUI change notification only when the new value
        /// differs from the stored one.
        /// </summary>
        public DateTime AnnUtcTimeStamp
        {
            get { return _annTimeStamp; }
            set { this.RaiseAndSetIfChanged(ref _annTimeStamp, value); }
        }
        public string AnnLocalTimeStampDisplay
        {
            get { return _annLocalTimeStampDisplay; }
            set { this.RaiseAndSetIfChanged(ref _annLocalTimeStampDisplay, value); }
        }
        public string TimeInCountDownDisplay
        {
            get { return _timeInCountDownDisplay; }
            set { this.RaiseAndSetIfChanged(ref _timeInCountDownDisplay, value); }
        }
        public string TimeLeftToRespondDisplay
        {
            get { return _timeLeftToRespondDisplay; }
            set { this.RaiseAndSetIfChanged(ref _timeLeftToRespondDisplay, value); }
        }
        public DateTime DeltaVTimeStamp
        {
            get { return _deltaVTimeStamp; }
            set { this.RaiseAndSetIfChanged(ref _deltaVTimeStamp, value); }
        }
        public TimeSpan TimeToRespond
        {
            get { return _timeToRespond; }
            set { this.RaiseAndSetIfChanged(ref _timeToRespond, value); }
        }
        public string TimeToRespondText
        {
            get { return _timeToRespondText; }
            set { this.RaiseAndSetIfChanged(ref _timeToRespondText, value); }
        }
        public TimeSpan TimeLeftToRespond
        {
            get { return _timeLeftToRespond; }
            set { this.RaiseAndSetIfChanged(ref _timeLeftToRespond, value); }
        }
        public TimeSpan TimeInCountDown
        {
            get { return _timeInCountDown; }
            set { this.RaiseAndSetIfChanged(ref _timeInCountDown, value); }
        }
        public bool ShowTimeToRespondPanel
        {
            get { return _showTimeToRespondPanel; }
            set { this.RaiseAndSetIfChanged(ref _showTimeToRespondPanel, value); }
        }
        #endregion
    }
}

/*
 * Models one row of a watch list: name, tag, value and unit, alarm and custom-notification state,
 * colours, icon paths and a trend tail sorted by timestamp. Most setters raise change
 * notifications so bound views refresh. The page view model builds a fresh instance for each
 * entity on every load or poll. It then pushes those values into the row already on screen through
 * UpdateProperties and UpdateTrendTail instead of swapping rows. AlarmIconPath, GridLength and
 * LineBreakMode are computed on each read from the current state.
 */
using System.Collections.Generic;
using Velledex.DeltaVMobile.Infrastructure;
using MvvmHelpers;
using System;
using ReactiveUI;
using Splat;
using System.Linq;
using Velledex.DeltaVMobile.Utilities;
using Xamarin.Forms;

namespace Velledex.DeltaVMobile.ViewModels.WatchListPage
{
    public class WatchItemViewModel:ReactiveObject
    {
        
        private string _listTitle;

        /// <summary>
        /// Search also matches these paths. UpdateProperties replaces the contents, so the list
        /// object itself stays the same.
        /// </summary>
        public List<WatchListItemParameterViewModel> Parameters { get; } = new List<WatchListItemParameterViewModel>();

        public WatchItemViewModel()
        {
            TrendTail = new ObservableRangeCollection<TrendViewModel>();
            // AlarmIconPath reads this resolver on every access, so it is looked up once here from
            // Splat's locator.
            _alarmIconResolver = Splat.Locator.Current.GetService<StateAlarmIconResolver>();
        }

        private string _friendlyName;

        public string FriendlyName
        {
            get { return _friendlyName; }
            set { this.RaiseAndSetIfChanged(ref _friendlyName, value); }
        }

        private string _overlay = "";
        public string Overlay
        {
            get { return _overlay; }
            set
            {
               _overlay = value;
            }
        }

        private string _overlayPath = "";
        public string OverlayPath
        {
            get { return _overlayPath; }
            set { this.RaiseAndSetIfChanged(ref _overlayPath, value); }
        }

        private string _notificationFlag = "";
        public string NotificationFlag
        {
            get { return _notificationFlag; }
            set { this.RaiseAndSetIfChanged(ref _notificationFlag, value); }
        }

        /// <summary>
        /// Text word-wraps while the row has no trend points and is truncated at the end once there
        /// are points.
        /// </summary>
        public LineBreakMode LineBreakMode => TrendTail.Count <= 0
            ? LineBreakMode.WordWrap
            : LineBreakMode.TailTruncation;


        /// <summary>
        /// The double converts implicitly to a GridLength: 100 when there is at least one trend
        /// point, 0 otherwise. An empty tail therefore gets no space.
        /// </summary>
        public GridLength GridLength => (0 < TrendTail.Count)?100.0:0.0;

        private string _tagId;

        public string TagId
        {
            get { return _tagId; }
            set { this.RaiseAndSetIfChanged(ref _tagId, value); }
        }

        private string _value;

        public string Value
        {
            get { return _value; }
            set
            {
                this.RaiseAndSetIfChanged(ref _value, value);
            } 
        }

        private string _unit;

        public string Unit
        {
            get { return _unit; }
            set { this.RaiseAndSetIfChanged(ref _unit, value); }
        }
        
        private bool _hasActiveAlarm;

        public bool HasActiveAlarm
        {
            get { return _hasActiveAlarm; }
            set { this.RaiseAndSetIfChanged(ref _hasActiveAlarm, value); }
        }

        private bool _hasActiveCustomNotification;

        public bool HasActiveCustomNotification
        {
            get { return _hasActiveCustomNotification; }
            set { this.RaiseAndSetIfChanged(ref _hasActiveCustomNotification, value); }
        }

        private string _textColorFriendlyName;

        public string TextColorFriendlyName
        {
            get { return _textColorFriendlyName; }
            set { this.RaiseAndSetIfChanged(ref _textColorFriendlyName, value); }
        }

        private string _textColorValueStyle;

        public string TextColorValueStyle
        {
            get { return _textColorValueStyle; }
            set { this.RaiseAndSetIfChanged(ref _textColorValueStyle, value); }
        }

        public ObservableRangeCollection<TrendViewModel> TrendTail { get; set; }

        private int _parameterId; // To uniquely identify parameter from watch list

        public int ParameterId
        {
            get => _parameterId;
            set => this.RaiseAndSetIfChanged(ref _parameterId, value);
        }

        private string _chartStrokeColor;

        public string ChartStrokeColor
        {
            get { return _chartStrokeColor; }
            set { this.RaiseAndSetIfChanged(ref _chartStrokeColor, value); }
        }

        private string _alarmIcon;

        public string AlarmIcon
        {
            get { return _alarmIcon; }
            set { this.RaiseAndSetIfChanged(ref _alarmIcon, value); }
        }

        private string _alarmState;

        public string AlarmState
        {
            get { return _alarmState; }
            set { this.RaiseAndSetIfChanged(ref _alarmState, value); }
        }

        StateAlarmIconResolver _alarmIconResolver;
        /// <summary>
        /// Joins the icon base name with the resolver's suffix for AlarmState: AlarmIcon "x" and
        /// suffix "y" give "x_y". A null, empty or whitespace suffix is returned as it is, so
        /// callers test the result with IsNullOrWhiteSpace.
        /// </summary>
        public string AlarmIconPath 
        {
            get
            {
                var suffix = _alarmIconResolver.GetIcon(AlarmState);
                if (!string.IsNullOrWhiteSpace(suffix))
                    return AlarmIcon + "_" + suffix;
                else
                    return suffix;
            }
        }

        private string _iconPath = "";
        public string IconPath
        {
            get { return _iconPath; }
            set { this.RaiseAndSetIfChanged(ref _iconPath, value); }
        }

        public bool MultiLineTruncationEnabled { get; set; }

        public bool ShowUnit { get; set; }

        /// <summary>
        /// Copies polled values onto this row in place so bindings refresh. FriendlyName, TagId,
        /// ParameterId, HasActiveCustomNotification and ListTitle keep their current values.
        /// notifClaimed picks the claim overlay and flag images; false sets both to empty strings.
        /// </summary>
        public virtual void UpdateProperties(WatchItemViewModel updatedViewModel, bool notifClaimed = false)
        {
            Unit = updatedViewModel.Unit;
            Value = updatedViewModel.Value;
            HasActiveAlarm = updatedViewModel.HasActiveAlarm;
            TextColorFriendlyName = updatedViewModel.TextColorFriendlyName;
            TextColorValueStyle = updatedViewModel.TextColorValueStyle;
            ChartStrokeColor = updatedViewModel.ChartStrokeColor;
            AlarmIcon = updatedViewModel.AlarmIcon;
            AlarmState = updatedViewModel.AlarmState;
            IconPath = updatedViewModel.IconPath;
            if (updatedViewModel != null)
            {
                // The parameter list is rebuilt from the updated row and holds the same
                // WatchListItemParameterViewModel instances, not copies.
                Parameters.Clear();
                foreach (var parameter in updatedViewModel.Parameters)
                {
                    Parameters.Add(parameter);
                }
            }
            OverlayPath = notifClaimed ? "claim_overlay.png" : "";
            NotificationFlag = notifClaimed ? "cn_flag.png" : "";
        }

        public void UpdateTrendTail(WatchItemViewModel updatedViewModel)
        {
            // An empty incoming tail leaves the current points in place, so a poll without trend
            // data does not blank the chart.
            if (updatedViewModel.TrendTail.Any())
            {
                var tailOrdered = updatedViewModel.TrendTail.OrderBy(x => x.Timestamp).ToList();
                TrendTail.Clear();
                // After Clear, the sorted points are added with a single Reset notification for
                // the whole range instead of one event per point.
                TrendTail.AddRange(tailOrdered, System.Collections.Specialized.NotifyCollectionChangedAction.Reset);
                // GridLength is computed from TrendTail and gets no notification of its own, so it
                // is raised here.
                this.RaisePropertyChanged(nameof(GridLength));
            }
        }

        public string ListTitle
        {
            get { return _listTitle; }
            set { this.RaiseAndSetIfChanged(ref _listTitle, value); }
        }
    }
}

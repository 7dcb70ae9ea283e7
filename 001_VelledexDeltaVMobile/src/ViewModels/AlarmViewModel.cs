/*
 * Holds one alarm row for the list page. Most settable properties store their value and raise a
 * ReactiveUI change notification through RaiseAndSetIfChanged only when the value differs. The
 * list view model fills the fields from API properties on each load or poll. IsActive and IconPath
 * are computed on each read from State and Icon and raise no notification of their own. The icon
 * resolver they rely on is fetched from the Splat locator when the alarm is created.
 */
using System;
using ReactiveUI;

using Velledex.DeltaVMobile.Utilities;
using System.Reactive.Disposables;
using MvvmHelpers;
using Splat;
using Velledex.DeltaVMobile.Custom;

namespace Velledex.DeltaVMobile.ViewModels
{
    public class AlarmViewModel : ReactiveObject
    {
        private string _icon = string.Empty;
        private string _overlay = string.Empty;
        private string _overlayPath = string.Empty;

        public AlarmViewModel()
        {
            // IconPath relies on this resolver, so it must be registered in the Splat locator
            // before alarms are created.
            _alarmIconResolver = Locator.Current.GetService<StateAlarmIconResolver>();
        }

        #region Reactive
        private int _id;

        public int Id
        {
            get { return _id; }
            set { this.RaiseAndSetIfChanged(ref _id, value); }
        }
        private string _priority;

        public string Priority
        {
            get { return _priority; }
            set { this.RaiseAndSetIfChanged(ref _priority, value); }
        }
        /// <summary>
        /// Filled only for API version 3 and later; otherwise it stays 0.
        /// </summary>
        private int _priorityInt;

        public int PriorityInt
        {
            get { return _priorityInt; }
            set { this.RaiseAndSetIfChanged(ref _priorityInt, value); }
        }
        private string _state;

        public string State
        {
            get { return _state; }
            set { this.RaiseAndSetIfChanged(ref _state, value); }
        }
        private string _iconColor;

        /// <summary>
        /// True when State begins with "ACT" in any case, so "ACTIVE" and "act/unack" give true and
        /// "INACT" gives false. State must be set before this is read, because ToUpper is called on
        /// it.
        /// </summary>
        public bool IsActive => State.ToUpper().StartsWith("ACT");

        public string Icon
        {
            get { return _icon; }
            set { this.RaiseAndSetIfChanged(ref _icon, value); }
        }

        /// <summary>
        /// Returns the path of the icon shown for this alarm.
        /// </summary>
        public string IconPath
        {
            get
            {
                // A blank result from the resolver is returned unchanged; any other result is
                // prefixed with Icon and an underscore, so Icon "valve" and a resolved "x.png"
                // give "valve_x.png".
                var path = _alarmIconResolver.GetIcon(State);
                if (!string.IsNullOrWhiteSpace(path))
                {
                    return Icon + "_" + path;
                }

                return path;
            }
        }

        private StateAlarmIconResolver _alarmIconResolver;

        public string IconColor
        {
            get { return _iconColor; }
            set { this.RaiseAndSetIfChanged(ref _iconColor, value); }
        }

        public string Overlay
        {
            get { return _overlay; }
            set { this.RaiseAndSetIfChanged(ref _overlay, value); }
        }

        public string OverlayPath
        {
            get { return _overlayPath; }
            set { this.RaiseAndSetIfChanged(ref _overlayPath, value); }
        }

        private string _moduleName;

        public string ModuleName
        {
            get { return _moduleName; }
            set { this.RaiseAndSetIfChanged(ref _moduleName, value); }
        }
        private string _moduleTagName;

        public string ModuleTagName
        {
            get { return _moduleTagName; }
            set { this.RaiseAndSetIfChanged(ref _moduleTagName, value); }
        }
        private string _primaryAlarm;

        public string PrimaryAlarm
        {
            get { return _primaryAlarm; }
            set { this.RaiseAndSetIfChanged(ref _primaryAlarm, value); }
        }

        private string _timer;

        public string Timer
        {
            get { return _timer; }
            set { this.RaiseAndSetIfChanged(ref _timer, value); }
        }

        private string _extraInfo;

        public string ExtraInfo
        {
            get { return _extraInfo; }
            set { this.RaiseAndSetIfChanged(ref _extraInfo, value); }
        }

        private string _alarmType;

        /// <summary>
        /// The list's switch filter and label counts compare this with the exact strings
        /// "Annunciated" and "Suppressed".
        /// </summary>
        public string AlarmType
        {
            get { return _alarmType; }
            set { this.RaiseAndSetIfChanged(ref _alarmType, value); }
        }

        private bool? _isShelved;

        /// <summary>
        /// Null when the API sent no isShelved key; the list header counts null as not shelved.
        /// </summary>
        public bool? IsShelved
        {
            get { return _isShelved; }
            set { this.RaiseAndSetIfChanged(ref _isShelved, value); }
        }

        private bool? _isOutOfService;
        private bool _timestampsAvailable;
        private DateTime? _timeIn;

        public bool? IsOutOfService
        {
            get { return _isOutOfService; }
            set { this.RaiseAndSetIfChanged(ref _isOutOfService, value); }
        }

        #region Timestamps Fields
        /// <summary>
        /// True when the API supplied either an annunciated or a suppressed timestamp.
        /// </summary>
        public bool TimestampsAvailable 
        { 
            get => _timestampsAvailable; 
            set => this.RaiseAndSetIfChanged(ref _timestampsAvailable, value); 
        }

        public DateTime? TimeIn
        {
            get => _timeIn;
            set => this.RaiseAndSetIfChanged(ref _timeIn, value);
        }
        #endregion Timestamps Fields

        public string AlarmDescription
        {
            get => _alarmDescription;
            set => this.RaiseAndSetIfChanged(ref _alarmDescription, value);
        }

        /// <summary>
        /// Holds the alarm description, or the module name when there is none; the list search
        /// matches against it.
        /// </summary>
        public string AlarmOrModuleDescription
        {
            get => _alarmOrModuleDescription;
            set => this.RaiseAndSetIfChanged(ref _alarmOrModuleDescription, value);
        }

        public bool ShowClaimAlarmButton
        {
            get => _showClaimAlarmButton;
            set => this.RaiseAndSetIfChanged(ref _showClaimAlarmButton, value);
        }

        /// <summary>
        /// A plain property that, unlike most here, raises no change notification.
        /// </summary>
        public string OriginalOverlay { get; set; }
        public string ClaimedByUser { get => _claimedByUser; set => this.RaiseAndSetIfChanged(ref _claimedByUser, value); }
        public Xamarin.Forms.Color ImportantTextColor { get => _importantTextColor; set => this.RaiseAndSetIfChanged(ref _importantTextColor, value); }
        public Xamarin.Forms.Color RegularTextColor { get => _regularTextColor; set => this.RaiseAndSetIfChanged(ref _regularTextColor, value); }
        #endregion

        /// <summary>
        /// Also plain; it is one of the fields the list search matches.
        /// </summary>
        public string FunctionalClassification { get; set; }

        private string _alarmDescription;
        private string _alarmOrModuleDescription;
        private string _claimedByUser;
        private bool _showClaimAlarmButton;
        private Xamarin.Forms.Color _importantTextColor;
        private Xamarin.Forms.Color _regularTextColor;

        private string _listTitle;
        /// <summary>
        /// Numbered from "ListItem 1" in API order on each load or poll.
        /// </summary>
        public string ListTitle { get => _listTitle; set => this.RaiseAndSetIfChanged(ref _listTitle, value); }
    }
}

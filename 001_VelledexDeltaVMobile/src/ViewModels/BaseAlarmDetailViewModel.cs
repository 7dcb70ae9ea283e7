/*
 * Loads one alarm's details and history from a data service and maps them onto bindable
 * properties. It draws a two-series chart: the history trend and a horizontal limit line. Setting
 * Id above -1 runs LoadPageCommand, whose hook fetches through GetResourcesFromApi and fills the
 * view model with SetupTheViewModel; UpdateUiAfterPolling applies later results, including the
 * refetch made when the time frame changes. GetResourcesFromApi uses either the fixed time frame
 * chosen on ChartSwitch or a custom start/end period chosen in a filter modal and cached per alarm
 * id. Subclasses supply the fetch calls, extra property mapping and orientation-specific
 * visibility, while claim and unclaim requests suspend poll-driven claim updates until their
 * response arrives.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Velledex.DeltaVMobile.Custom;
using Velledex.DeltaVMobile.Extensions;
using Velledex.DeltaVMobile.Infrastructure;
using Velledex.DeltaVMobile.Infrastructure.Caching;
using Velledex.DeltaVMobile.Models;
using Velledex.DeltaVMobile.Utilities;
using Velledex.DeltaVMobile.ViewModels.Common;
using Newtonsoft.Json.Linq;
using ReactiveUI;
using Splat;

namespace Velledex.DeltaVMobile.ViewModels
{
    /// <summary>
    /// A subclass must implement GetAlarmDetails, GetAlarmDetailsCustomTimespan,
    /// SetUniqueProperties and the two orientation visibility hooks; the shared state below is read
    /// and written by both the load path and the polling path.
    /// </summary>
    public abstract class BaseAlarmDetailViewModel : BasePollingViewModel
    {
        /// <summary>
        /// Series indices into ChartVm, which is built with two series: index 0 is the alarm's
        /// history trend, index 1 the flat limit line made by CreateLimitLine.
        /// </summary>
        public const int HistoryLineIndex = 0;
        public const int LimitLineIndex = 1;

        /// <summary>
        /// False until the first fetch for the current custom period has run; that fetch sets the
        /// chart x-axis and requests history data, and later fetches for the same period skip both.
        /// It is reset on page load, on a time-frame change and when a new custom period is
        /// applied.
        /// </summary>
        private bool _customTimespanHistoryProcessed;

        protected readonly IDataService DataService;
        private ICacheService _cacheService;
        protected readonly Config ConfigInstance;

        /// <summary>
        /// Anchor of the fixed time-frame window and the time passed to GetAlarmDetails. Null means
        /// the window must be rebuilt: HandleGetResourcesFromApi then sets it to the current time
        /// and draws the x-axis back from there.
        /// </summary>
        private DateTime? _lastPollLocalTime;

        /// <summary>
        /// Once true, SetupStartingChartData stops seeding the chart; nothing in this class sets it
        /// back to false.
        /// </summary>
        private bool _loadedHistory;
        #region Public Properties

        public ChartFilterWithCustomFilterVm CustomChartFilterVm { get; private set; }
        public ChartViewModel ChartVm { get; private set; }

        public Orientation Orientation
        {
            get { return _orientation; }
            set { this.RaiseAndSetIfChanged(ref _orientation, value); }
        }

        public string AlarmNameAndAttribute
        {
            get { return _alarmNameAndAttribute; }
            set { this.RaiseAndSetIfChanged(ref _alarmNameAndAttribute, value); }
        }

        public string Priority
        {
            get { return _priority; }
            set { this.RaiseAndSetIfChanged(ref _priority, value); }
        }

        public string State
        {
            get { return _state; }
            set { this.RaiseAndSetIfChanged(ref _state, value); }
        }

        public string Icon
        {
            get { return _icon; }
            set { this.RaiseAndSetIfChanged(ref _icon, value); }
        }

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
        /// <summary>
        /// Holds the overlay shown before SetAlarmClaimInformation switched to a claim variant;
        /// while the current overlay already starts with "claim", the stored value is kept rather
        /// than overwritten.
        /// </summary>
        public string OriginalOverlay { get; set; }

        public string Description
        {
            get { return _description; }
            set { this.RaiseAndSetIfChanged(ref _description, value); }
        }

        public string ModuleName
        {
            get { return _moduleName; }
            set { this.RaiseAndSetIfChanged(ref _moduleName, value); }
        }

        public string ModuleTagName
        {
            get { return _moduleTagName; }
            set { this.RaiseAndSetIfChanged(ref _moduleTagName, value); }
        }

        public string PrimaryAlarm
        {
            get { return _primaryAlarm; }
            set { this.RaiseAndSetIfChanged(ref _primaryAlarm, value); }
        }

        public string FuncClassification
        {
            get { return _funcClassification; }
            set { this.RaiseAndSetIfChanged(ref _funcClassification, value); }
        }

        public string PrimaryRole
        {
            get { return _primaryRole; }
            set { this.RaiseAndSetIfChanged(ref _primaryRole, value); }
        }

        public string PrimaryUnit
        {
            get { return _primaryUnit; }
            set { this.RaiseAndSetIfChanged(ref _primaryUnit, value); }
        }

        public string PrimaryHiScaleValue
        {
            get { return _primaryHiScaleValue; }
            set { this.RaiseAndSetIfChanged(ref _primaryHiScaleValue, value); }
        }

        public string PrimaryLoScaleValue
        {
            get { return _primaryLoScaleValue; }
            set { this.RaiseAndSetIfChanged(ref _primaryLoScaleValue, value); }
        }

        /// <summary>
        /// Null when the response has no primaryLimitValue; CreateLimitLine then returns an empty
        /// series, so no limit line is drawn.
        /// </summary>
        public double? PrimaryLimitValue
        {
            get { return _primaryLimitValue; }
            set { this.RaiseAndSetIfChanged(ref _primaryLimitValue, value); }
        }

        public string ConsequenceOfInaction
        {
            get { return _consequenceOfInaction; }
            set { this.RaiseAndSetIfChanged(ref _consequenceOfInaction, value); }
        }

        /// <summary>
        /// This flag and the other section Show flags below change only in
        /// SetVisibilityBasedOnOrientation: all false in landscape, and in portrait true only when
        /// the matching text is not blank.
        /// </summary>
        public bool ShowConsequenceOfInaction
        {
            get { return _showConsequenceOfInaction; }
            set { this.RaiseAndSetIfChanged(ref _showConsequenceOfInaction, value); }
        }

        public string RecommendedAction
        {
            get { return _recommendedAction; }
            set { this.RaiseAndSetIfChanged(ref _recommendedAction, value); }
        }

        public bool ShowRecommendedAction
        {
            get { return _showRecommendedAction; }
            set { this.RaiseAndSetIfChanged(ref _showRecommendedAction, value); }
        }

        public string ProbableCause
        {
            get { return _probableCause; }
            set { this.RaiseAndSetIfChanged(ref _probableCause, value); }
        }

        public bool ShowProbableCause
        {
            get { return _showProbableCause; }
            set { this.RaiseAndSetIfChanged(ref _showProbableCause, value); }
        }

        public string DesignInformation
        {
            get { return _designInformation; }
            set { this.RaiseAndSetIfChanged(ref _designInformation, value); }
        }

        public bool ShowDesignInformation
        {
            get { return _showDesignInformation; }
            set { this.RaiseAndSetIfChanged(ref _showDesignInformation, value); }
        }

        /// <summary>
        /// True from construction until SetupTheViewModel finishes or the first load returns no
        /// data; it is raised again while a newly applied custom period is being fetched.
        /// </summary>
        public bool ShowLoading
        {
            get { return _showLoading; }
            set { this.RaiseAndSetIfChanged(ref _showLoading, value); }
        }

        /// <summary>
        /// Guards the one-time property mapping: LoadPageCommandHook clears it, SetupTheViewModel
        /// sets it even after an exception, and UpdateUiAfterPolling maps the full details only
        /// while it is false.
        /// </summary>
        private bool DetailsLoaded { get; set; }
        /// <summary>
        /// True only while a claim or unclaim request is awaited; during that time
        /// SetAlarmClaimInformation returns without touching the buttons or overlay.
        /// </summary>
        private bool HasRequestedClaimingOperation { get; set; }
        #endregion
        #region View Model Commands
        public IReactiveCommand LoadDetailsPage { get; set; }
        #endregion


        public CustomSwitch<ChartFilterWithCustomFilterVm> ChartTimeSwitch { get; set; }
        /// <summary>
        /// Created in SetupChartFilter; the label of its selected option names the fixed history
        /// time frame that HistoryTimeFrame.Parse reads.
        /// </summary>
        public CustomChartTimeSwitch<ChartFilterWithCustomFilterVm> ChartSwitch { get; set; }
        /// <summary>
        /// These read-only values come from the ObservableAsPropertyHelpers built in the
        /// constructor; the null checks give an empty string if one is read before its helper
        /// exists.
        /// </summary>
        public string TagAndAlarmDisplay { get { return _tagAndAlarmDisplay != null ? _tagAndAlarmDisplay.Value : string.Empty; } }
        public string TagAndRoleDisplay { get { return _tagAndRoleDisplay != null ? _tagAndRoleDisplay.Value : string.Empty; } }
        public string IconPath { get { return _iconPath != null ? _iconPath.Value : string.Empty; } }
        public string OverlayPath { get { return _overlayPath != null ? _overlayPath.Value : string.Empty; } }
        public bool ShowUnitTagRole => _showUnitTagRole.Value;

        public bool TimestampsAvailable
        {
            get { return _timestampsAvailable; }
            set { this.RaiseAndSetIfChanged(ref _timestampsAvailable, value); }
        }

        protected string _alarmOrModuleDescription;
        public string AlarmOrModuleDescription
        {
            get { return _alarmOrModuleDescription; }
            set { this.RaiseAndSetIfChanged(ref _alarmOrModuleDescription, value); }
        }

        private string _claimedByUser;
        public string ClaimedByUser
        {
            get { return _claimedByUser; }
            set
            {
                this.RaiseAndSetIfChanged(ref _claimedByUser, value);
                this.RaisePropertyChanged("ShowClaimedAlarmInfo");
            }
        }

        private DateTime? _claimedTimestamp;
        public DateTime? ClaimedTimestamp
        {
            get { return _claimedTimestamp; }
            set { this.RaiseAndSetIfChanged(ref _claimedTimestamp, value); }
        }
        
        private string _claimedTimestampDisplay;
        public string ClaimedTimestampDisplay
        {
            get { return _claimedTimestampDisplay; }
            set { this.RaiseAndSetIfChanged(ref _claimedTimestampDisplay, value); }
        }

        private bool _showClaimAlarmButton;
        public bool ShowClaimAlarmButton
        {
            get { return _showClaimAlarmButton; }
            set { this.RaiseAndSetIfChanged(ref _showClaimAlarmButton, value); }
        }

        private bool _showUnclaimAlarmButton;
        public bool ShowUnclaimAlarmButton
        {
            get { return _showUnclaimAlarmButton; }
            set { this.RaiseAndSetIfChanged(ref _showUnclaimAlarmButton, value); }
        }

        private bool _showUpdatingClaimMessage;
        public bool ShowUpdatingClaimMessage
        {
            get { return _showUpdatingClaimMessage; }
            set { this.RaiseAndSetIfChanged(ref _showUpdatingClaimMessage, value); }
        }

        private bool isShelvedAlarm;
        
        public bool ShowClaimAlarm
        {
            get {return _showClaimAlarm;}
            set {this.RaiseAndSetIfChanged(ref _showClaimAlarm, value);}
        }

        public IReactiveCommand ClaimAlarmCommand { get; set; }
        public IReactiveCommand UnclaimAlarmCommand { get; set; }

        /// <summary>
        /// Computed, so it raises no change notice itself; ClaimedByUser's setter and
        /// SetVisibilityBasedOnOrientation raise it by name. Example: an alarm claimed by someone,
        /// viewed in landscape, gives false.
        /// </summary>
        public bool ShowClaimedAlarmInfo
        {
            get
            {
                if (string.IsNullOrEmpty(ClaimedByUser))
                    return false;
                if (Orientation == Orientation.Landscape)
                    return false;
                return true;
            }
        }
        protected BaseAlarmDetailViewModel()
        {
            ShowLoading = true;
            // Starts at -1, the value SetupLoadHandler filters out, so no load runs until a caller
            // assigns a real id.
            Id = -1;
            _cacheService = Locator.Current.GetService<ICacheService>();
            _alarmIconResolver = Locator.Current.GetService<StateAlarmIconResolver>();
            // Two series, addressed by HistoryLineIndex and LimitLineIndex.
            ChartVm = new ChartViewModel(2);
            // Example: ModuleTagName "FIC-101" and PrimaryAlarm "HI_ALM" give "FIC-101 - HI_ALM";
            // with both null the result is " - ".
            _tagAndAlarmDisplay =
                this.WhenAnyValue(x => x.ModuleTagName, x => x.PrimaryAlarm)
                    .Select(x => ModuleTagName + " - " + PrimaryAlarm).ToProperty(this,
                        x => x.TagAndAlarmDisplay);

            // Puts " / " between tag and role only when both are non-blank; either alone appears
            // without a separator, and both blank give an empty string. The argument is ignored,
            // and the current property values are read instead.
            Func<string, string> tagAndRoleDisplayFunction = x =>
                {
                    var tagAndRoleDisplay = string.Empty;
                    var primaryRoleIsEmpty = string.IsNullOrWhiteSpace(PrimaryRole);
                    if (!string.IsNullOrWhiteSpace(ModuleTagName))
                    {
                        tagAndRoleDisplay += ModuleTagName;
                        if (!primaryRoleIsEmpty)
                        {
                            tagAndRoleDisplay += " / ";
                        }
                    }
                    if (!primaryRoleIsEmpty)
                    {
                        tagAndRoleDisplay += PrimaryRole;
                    }

                    return tagAndRoleDisplay;
                };
            _tagAndRoleDisplay =
                this.WhenAnyValue(x => x.ModuleTagName, x => x.PrimaryRole)
                    .Select(x => tagAndRoleDisplayFunction(x.Item1)).ToProperty(this, x => x.TagAndRoleDisplay);

           
            // The resolver is asked for State's icon; a null or empty answer gives an empty
            // IconPath. Otherwise the path is Icon, an underscore and that answer, e.g. Icon
            // "valve" and answer "x.png" give "valve_x.png".
            _iconPath = this.WhenAnyValue(x => x.State, x => x.Icon)
                .Select(x => string.IsNullOrEmpty(_alarmIconResolver.GetIcon(State)) ? "" :
                        Icon + "_" + _alarmIconResolver.GetIcon(State))
                .ToProperty(this,
                    x => x.IconPath);
            // The suffix is always appended, so "claimBell" becomes "claimBell_overlay.png", and
            // an empty or null Overlay gives "_overlay.png".
            _overlayPath = this.WhenAnyValue(x => x.Overlay).Select(x => x + "_overlay.png")
                .ToProperty(this,
                    x => x.OverlayPath);
            // True when any of tag, role or unit is non-blank; the helper below starts at false
            // and subscribes at once.
            Func<string, bool> showUnitTagRoleCheck = x => !string.IsNullOrWhiteSpace(ModuleTagName) || !string.IsNullOrWhiteSpace(PrimaryRole) ||
                                                           !string.IsNullOrWhiteSpace(PrimaryUnit);

            _showUnitTagRole =
            this.WhenAnyValue(x => x.ModuleTagName, x => x.PrimaryRole, x => x.PrimaryUnit).Select(x => showUnitTagRoleCheck(x.Item1))
                .ToProperty(this, x => x.ShowUnitTagRole, false, false);

            DataService = Locator.Current.GetService<IDataFactory>().GetDataService();
            ConfigInstance = Locator.Current.GetService<Config>();

            // Task exceptions surface on ThrownExceptions and go to
            // ReactiveCommandExceptionHandler with the command's name; without a subscriber,
            // ReactiveUI would pass them to its default handler.
            ClaimAlarmCommand = ReactiveCommand.CreateFromTask(ClaimAlarm);
            ClaimAlarmCommand.ThrownExceptions.Subscribe(exception =>
            {
                ReactiveCommandExceptionHandler(exception, "ClaimAlarmCommand");
            });

            UnclaimAlarmCommand = ReactiveCommand.CreateFromTask(UnclaimAlarm);
            UnclaimAlarmCommand.ThrownExceptions.Subscribe(exception =>
            {
                ReactiveCommandExceptionHandler(exception, "UnclaimAlarmCommand");
            });

            // SetupLoadHandler subscribes while Id is still -1, so the initial emission is
            // filtered out; by the time a real Id triggers a load, SetupChartFilter has created
            // CustomChartFilterVm, which LoadPageCommandHook reads.
            SetupLoadHandler();
            SetupChartFilter();
        }

        protected void SetupLoadHandler()
        {
            // Each change of Id to 0 or more runs LoadPageCommand, and setting the same Id again
            // raises no new load. StartTimer is called right after subscribing, before any Id is
            // set.
            this.WhenAnyValue(x => x.Id)
                .Where(x => x > -1)
                .Select(x=>Unit.Default)
                .InvokeCommand(LoadPageCommand);
                
            StartTimer();
        }

        /// <summary>
        /// The claim button is hidden and the updating message shown at once. The response is
        /// applied only when IsRelease3; otherwise that state stays until SetAlarmClaimInformation
        /// runs on a later result.
        /// </summary>
        public async Task ClaimAlarm()
        {
            HasRequestedClaimingOperation = true;
            ShowClaimAlarmButton = false;
            ShowUpdatingClaimMessage = true;

            ApiData response;
            try
            {
                response = await DataService.ClaimAlarm(Id);
            }
            finally
            {
                // The flag is cleared before the response is applied, and also when the call
                // throws. Otherwise SetAlarmClaimInformation would return early and ignore the
                // response and every later poll.
                HasRequestedClaimingOperation = false;
            }
            if (IsRelease3)
                SetAlarmClaimInformation(response);
        }

        /// <summary>
        /// Mirrors ClaimAlarm for release: the unclaim button is hidden and the updating message
        /// shown until a response or a later result is applied.
        /// </summary>
        public async Task UnclaimAlarm()
        {
            HasRequestedClaimingOperation = true;
            ShowUnclaimAlarmButton = false;
            ShowUpdatingClaimMessage = true;
            
            ApiData response;
            try
            {
                response = await DataService.UnclaimAlarm(Id);
            }
            finally
            {
                // Cleared in finally for the same reason as in ClaimAlarm.
                HasRequestedClaimingOperation = false;
            }
            if(IsRelease3)
                SetAlarmClaimInformation(response);
        }

        /// <summary>
        /// The timer and UI updates stay stopped for the whole load. On a null or property-less
        /// response, only the spinner is hidden: PollUpdateUiEnabled stays false, nothing is
        /// mapped, and this method does not restart the timer.
        /// </summary>
        public override async Task LoadPageCommandHook()
        {
            // The custom filter button is offered only when IsRelease3.
            CustomChartFilterVm.ShouldShowCustomFilterButton = IsRelease3;
            DetailsLoaded = false;
            StopTimer();
            PollUpdateUiEnabled = false;
            // A custom period the user picked earlier is cached per alarm id, apart from parameter
            // ids, which can be the same numbers. It is restored here so GetResourcesFromApi
            // requests that same period.
            var cachedDateTimePeriod = _cacheService.ReadFromCacheDirectly<CachedDateTimePeriod>(nameof(BaseAlarmDetailViewModel) + Id, null);
            if (cachedDateTimePeriod != null)
            {
                CustomChartFilterVm.SetCustomPeriod(cachedDateTimePeriod.StartDateTime, cachedDateTimePeriod.EndDateTime);
            }
            // Makes the next custom-period fetch set the x-axis and request history again.
            _customTimespanHistoryProcessed = false;
            var apiData = await GetResourcesFromApi();
            // Overwrites any value set inside GetResourcesFromApi, including a custom period's
            // start, with the time the first response arrived.
            _lastPollLocalTime = DateTime.Now;
            
            if (apiData == null || apiData.Properties.Count == 0)
            {
                ShowLoading = false;
                return;
            }
            SetupTheViewModel(apiData);
            PollUpdateUiEnabled = true;

        }

        /// <summary>
        /// Order matters. The y-axis scale is set before the chart is seeded, and PrimaryLimitValue
        /// is set before SetupStartingChartData so the first limit line can use it. The text fields
        /// are assigned before SetVisibilityBasedOnOrientation tests them for blank. An exception
        /// is reported and swallowed, and the loading flags still change, so a partial mapping
        /// counts as loaded.
        /// </summary>
        protected void SetupTheViewModel(ApiData details)
        {
            try
            {
                Priority = details.Properties.GetStringValueByPropertyName("priority");
                State = details.Properties.GetStringValueByPropertyName("state");
                Icon = details.Properties.GetStringValueByPropertyName("icon");
                IconColor = details.Properties.GetStringValueByPropertyName("color");
                ModuleName = details.Properties.GetStringValueByPropertyName("moduleDescription");
                // Holds the alarm description only when a module description exists; otherwise it
                // is null.
                Description = string.IsNullOrWhiteSpace(ModuleName) ? null : details.Properties.GetStringValueByPropertyName("alarmDescription");
                ModuleTagName = details.Properties.GetStringValueByPropertyName("moduleTagName");
                PrimaryAlarm = details.Properties.GetStringValueByPropertyName("primaryAlarm");
                FuncClassification = details.Properties.GetStringValueByPropertyName("funcClassification");
                PrimaryRole = details.Properties.GetStringValueByPropertyName("primaryRole");
                PrimaryUnit = details.Properties.GetStringValueByPropertyName("primaryUnit");
                PrimaryHiScaleValue = details.Properties.GetStringValueByPropertyName("primaryHiScaleValue");
                PrimaryLoScaleValue = details.Properties.GetStringValueByPropertyName("primaryLoScaleValue");
               
                SetupYAxisRange(details);

                PrimaryLimitValue = details.Properties.GetNullableValueByPropertyName<double>("primaryLimitValue");
                
                SetupStartingChartData(details);

                ConsequenceOfInaction = details.Properties.GetStringValueByPropertyName("consequenceOfInaction");
                RecommendedAction = details.Properties.GetStringValueByPropertyName("recommendedAction");
                ProbableCause = details.Properties.GetStringValueByPropertyName("probableCause");
                DesignInformation = details.Properties.GetStringValueByPropertyName("designInformation");
                // Without a module description the title falls back to the alarm description,
                // which Description does not hold then.
                AlarmOrModuleDescription = string.IsNullOrWhiteSpace(ModuleName) ? details.Properties.GetStringValueByPropertyName("alarmDescription") : ModuleName;
                AlarmNameAndAttribute = GetAlarmNameAndAttribute(details);
                SetVisibilityBasedOnOrientation();
                // SetAlarmClaimInformation runs next and may replace this value: a shelved or
                // out-of-service alarm gets a bell or clock overlay instead of "OOS" or "Shelved",
                // unless a claim request is in flight.
                Overlay = GetOverlay(details);

                SetAlarmClaimInformation(details);

                // Subclass mapping runs last, after all shared properties are set.
                SetUniqueProperties(details);
            }
            catch (Exception e)
            {
                e.Report<BaseAlarmDetailViewModel>("SetupTheViewModel", "catching exception in BaseAlarmDetailViewModel/SetupTheViewModel");
            }

            ShowLoading = false;
            DetailsLoaded = true;
        }

        public bool LoadedHistory
        {
            get { return _loadedHistory; }
            set { this.RaiseAndSetIfChanged(ref _loadedHistory, value); }
        }

        /// <summary>
        /// Either bound is null when the response lacks it; both are passed to SetChartScale
        /// unchanged.
        /// </summary>
        private void SetupYAxisRange(ApiData details)
        {
            var low = details.Properties.GetNullableValueByPropertyName<double>("primaryLoScaleValue");
            var high  = details.Properties.GetNullableValueByPropertyName<double>("primaryHiScaleValue");
            
            ChartVm.SetChartScale(low, high);

        }
        /// <summary>
        /// Seeds the chart from the first full response only; afterwards chart data arrives through
        /// UpdateChartData calls in UpdateUiAfterPolling.
        /// </summary>
        private void SetupStartingChartData(ApiData details)
        {
            if (LoadedHistory)
            {
                return;
            }
            UpdateChartData(details);
            LoadedHistory = true;

        }

        /// <summary>
        /// The claim and unclaim buttons need Config.Version 2.0 or later. Claim shows when no one
        /// holds the claim; unclaim shows when someone does and canUnclaim is true. Example: on
        /// 2.0, an empty claimedBy shows claim and hides unclaim; a set claimedBy with canUnclaim
        /// false hides both.
        /// </summary>
        public void SetAlarmClaimInformation(ApiData details)
        {
            if (HasRequestedClaimingOperation)
                return;

            var claimedBy = details.Properties.GetStringValueByPropertyName("claimedBy");
            ClaimedByUser = claimedBy;
            ClaimedTimestamp = details.Properties.GetUtcTimeStampByPropertyName("claimedTime");
            // Empty when claimedTime is absent, so the view never shows a null.
            ClaimedTimestampDisplay = ClaimedTimestamp?.ClaimedAlarmLocalDateTimeDisplay() ?? "";
            ShowClaimAlarmButton = string.IsNullOrWhiteSpace(claimedBy) && Config.Version >= 2.0;
            ShowUnclaimAlarmButton = !string.IsNullOrWhiteSpace(claimedBy) && details.Properties.GetValueByPropertyName<bool>("canUnclaim") && Config.Version >= 2.0;
            ShowUpdatingClaimMessage = false;
            isShelvedAlarm = details.Properties.GetValueByPropertyName<bool>("isShelved");

            // When the alarm is shelved or out of service, a bell or clock overlay is chosen from
            // isOutOfService alone.
            var outOfService = details.Properties.GetValueByPropertyName<bool>("isOutOfService");
            if (isShelvedAlarm || outOfService)
            {
                if (outOfService)
                {
                    // A hidden claim button on a version other than 1.0 means the alarm is
                    // claimed. In that case the claim variant of the overlay is shown and the
                    // previous overlay is kept in OriginalOverlay; a claim overlay set by an
                    // earlier poll does not replace it.
                    if (ShowClaimAlarmButton || Config.Version == 1.0)
                    {
                        Overlay = "bell";
                    }
                    else
                    {
                        OriginalOverlay = Overlay != null && Overlay.StartsWith("claim") ? OriginalOverlay : Overlay;
                        Overlay = "claimBell";
                    }
                }
                else
                {
                    if (ShowClaimAlarmButton || Config.Version == 1.0)
                    {
                        Overlay = "clock";
                    }
                    else
                    {
                        OriginalOverlay = Overlay != null && Overlay.StartsWith("claim") ? OriginalOverlay : Overlay;
                        Overlay = "claimClock";
                    }
                }
            }
            else
            {
                // Neither shelved nor out of service: the server's overlay value is shown unless
                // the alarm is claimed, in which case the plain claim overlay is used, except on
                // version 1.0.
                if (ShowClaimAlarmButton || Config.Version == 1.0)
                {
                    Overlay = details.Properties.GetStringValueByPropertyName("overlay");
                }
                else
                {
                    OriginalOverlay = Overlay != null && Overlay.StartsWith("claim") ? OriginalOverlay : Overlay;
                    Overlay = "claim";
                }
            }
        }

        /// <summary>
        /// Only Landscape and Portrait change the flags; any other Orientation leaves them as they
        /// were, but ShowClaimedAlarmInfo is still raised. The Orientation setter does not call
        /// this method, so a caller must run it after the orientation or the text fields change.
        /// </summary>
        public void SetVisibilityBasedOnOrientation()
        {
            if (Orientation == Orientation.Landscape)
            {
                ShowConsequenceOfInaction = false;
                ShowRecommendedAction = false;
                ShowProbableCause = false;
                ShowDesignInformation = false;
                ShowClaimAlarm = false;

                SetConditionalDisplayVisibilityForLandscape();
            }
            else if (Orientation == Orientation.Portrait)
            {
                ShowConsequenceOfInaction = !string.IsNullOrWhiteSpace(ConsequenceOfInaction);
                ShowRecommendedAction = !string.IsNullOrWhiteSpace(RecommendedAction);
                ShowProbableCause = !string.IsNullOrWhiteSpace(ProbableCause);
                ShowDesignInformation = !string.IsNullOrWhiteSpace(DesignInformation);
                // The claim section needs Config.Version 2.0 or later.
                ShowClaimAlarm = Config.Version >= 2.0;
                SetConditionalDisplayVisibilityForPortrait();
            }

            this.RaisePropertyChanged("ShowClaimedAlarmInfo");
        }

        /// <summary>
        /// Subclass hooks run after the shared flags are set, so they can override them.
        /// </summary>
        public abstract void SetConditionalDisplayVisibilityForPortrait();
        public abstract void SetConditionalDisplayVisibilityForLandscape();

        /// <summary>
        /// Example: alarmName "HI_ALM" and alarmAttribute "PV" give "HI_ALM : PV"; a blank
        /// attribute gives just "HI_ALM".
        /// </summary>
        private static string GetAlarmNameAndAttribute(ApiData details)
        {
            var alarmName = details.Properties.GetStringValueByPropertyName("alarmName");
            var alarmAttribute = details.Properties.GetStringValueByPropertyName("alarmAttribute");
            var alarmAttributeText = !string.IsNullOrWhiteSpace(alarmAttribute) ? " : " + alarmAttribute : "";
            return alarmName + alarmAttributeText;
        }

        /// <summary>
        /// Out of service wins over shelved: with both true the result is "OOS".
        /// </summary>
        private static string GetOverlay(ApiData details)
        {
            var isShelved = details.Properties.GetValueByPropertyName<bool>("isShelved");

            if (details.Properties.GetValueByPropertyName<bool>("isOutOfService"))
            {
                return "OOS";
            }
            if (isShelved)
            {
                return "Shelved";
            }

            return details.Properties.GetStringValueByPropertyName("overlay");
        }

        #region CustomChart

        /// <summary>
        /// On a switch item change, the handler stops the timer. Only if an option is selected does
        /// it re-enable UI updates, refetch history, answer the interaction with true and restart
        /// the timer; otherwise the timer stays stopped and no output is set. The interaction is
        /// reached through the type, so it is a static member shared across instances.
        /// </summary>
        public void SetupChartFilter()
        {
            ChartSwitch = new CustomChartTimeSwitch<ChartFilterWithCustomFilterVm>();
            CustomSwitchViewModel<ChartFilterWithCustomFilterVm>.CustomSwitchItemChanged.RegisterHandler(
                async interaction =>
                {
                    StopTimer();
                    if (ChartSwitch.ViewModel.SelectedSwitchOption != null)
                    {
                        PollUpdateUiEnabled = true;
                        await HistoryTimeFrameChangedHandler();
                        interaction.SetOutput(true);
                        KickStartTimer();
                    }
                });
            CustomChartFilterVm = new ChartFilterWithCustomFilterVm();
            CustomChartFilterVm.ChartFilterCommand = ReactiveCommand.CreateFromTask(LoadChartFilter);
            CustomChartFilterVm.ChartFilterCommand.ThrownExceptions.Subscribe(exception =>
            {
                ReactiveCommandExceptionHandler(exception, "ChartFilterCommand");
            });

            CustomChartFilterVm.ResetFilterCommand = ReactiveCommand.CreateFromTask(ResetChartFilterCommandHandler);
            CustomChartFilterVm.ResetFilterCommand.ThrownExceptions.Subscribe(exception =>
            {
                ReactiveCommandExceptionHandler(exception, "ResetFilterCommand");
            });
        }


        /// <summary>
        /// Polling stays off while the filter modal is open, and FilterVm_ModalClosed later
        /// restores it or applies the new period. The handler is attached before the push, so the
        /// close is caught.
        /// </summary>
        private async Task LoadChartFilter()
        {
            StopTimer();
            PollUpdateUiEnabled = false;
            var navigationService = Locator.Current.GetService<INavigationService<ReactiveObject>>();
            var filterVm = Locator.Current.GetService<ChartFilterViewModel>();
            filterVm.ModalClosed += FilterVm_ModalClosed;
            await navigationService.PushAsync(filterVm);

        }

        /// <summary>
        /// When the new period is applied, polling stays disabled while RefreshChart runs; it comes
        /// back through HistoryTimeFrameChangedHandler, which restarts the timer. When the modal is
        /// dismissed without applying, polling resumes with the previous period.
        /// </summary>
        private async void FilterVm_ModalClosed(ChartFilterViewModel vm)
        {
            if (vm == null)
            {
                return;
            }
            // Detached first, so one close is handled once and the filter view model keeps no
            // reference back here.
            vm.ModalClosed -= FilterVm_ModalClosed;
            if (vm.IsApplied)
            {
                StopTimer();
                PollUpdateUiEnabled = false;
                ShowLoading = true;
                CustomChartFilterVm.SetCustomPeriod(vm.StartDateTime, vm.EndDateTime);
                // This relies on SetCustomPeriod having filled both custom dates, because .Value
                // is read on both. The period is cached under the alarm id for
                // LoadPageCommandHook; a period cached earlier is removed first, so this one
                // replaces it.
                _cacheService.RemoveFromCacheDirectly<CachedDateTimePeriod>(nameof(BaseAlarmDetailViewModel) + Id);
                _cacheService.PassThruCache(nameof(BaseAlarmDetailViewModel) + Id,()=> new CachedDateTimePeriod(CustomChartFilterVm.CustomStartDateTime.Value, CustomChartFilterVm.CustomEndDateTime.Value), 5);
                _customTimespanHistoryProcessed = false;
                await RefreshChart();
                ShowLoading = false;
            }
            else
            {
                PollUpdateUiEnabled = true;
                KickStartTimer();
            }
        }

        /// <summary>
        /// Clears both the cached and the in-memory custom period, then refetches. If neither a
        /// custom period nor a switch option remains, RefreshChart does nothing, and polling stays
        /// off.
        /// </summary>
        private async Task ResetChartFilterCommandHandler()
        {
            StopTimer();
            PollUpdateUiEnabled = false;
            _cacheService.RemoveFromCacheDirectly<CachedDateTimePeriod>(nameof(BaseAlarmDetailViewModel) + Id);
            CustomChartFilterVm.RemoveCustomPeriod();
            await RefreshChart();
        }

        /// <summary>
        /// With no custom period and no switch option selected, nothing is refetched and a timer
        /// the caller stopped stays stopped.
        /// </summary>
        private async Task RefreshChart()
        {
            if (CustomChartFilterVm.IsUsingCustomPeriod || ChartSwitch.ViewModel.SelectedSwitchOption != null)
            {
                await HistoryTimeFrameChangedHandler();
            }
        }

        #endregion
        /// <summary>
        /// Clearing _lastPollLocalTime rebuilds the fixed window from the current time, and
        /// clearing _customTimespanHistoryProcessed makes a custom period redraw its x-axis and
        /// history. DetailsLoaded is kept, so UpdateUiAfterPolling refreshes only the chart,
        /// quality and claim state.
        /// </summary>
        public async Task HistoryTimeFrameChangedHandler()
        {
            ChartVm.ClearAllChartTrends();
            StopTimer();
            PollUpdateUiEnabled = false;
            _customTimespanHistoryProcessed = false;
            _lastPollLocalTime = null;

            UpdateUiAfterPolling(await GetResourcesFromApi());
            PollUpdateUiEnabled = true;
            KickStartTimer();
        }


        /// <summary>
        /// A custom period, when set, takes precedence over the switch's time frame.
        /// </summary>
        protected override async Task<ApiData> GetResourcesFromApi()
        {
            ApiData apiData = null;

            if (CustomChartFilterVm.IsUsingCustomPeriod)
            {
                apiData = await HandleGetResourcesFromApiCustomTimeSpanAsync();
            }
            else
            {
                apiData = await HandleGetResourcesFromApi();
            }
            
            return apiData;
        }

        /// <summary>
        /// Only the first call for a period sets the x-axis and passes includeHistoryData true;
        /// later calls pass false and leave _lastPollLocalTime alone. Every call sends the same
        /// start and end.
        /// </summary>
        private async Task<ApiData> HandleGetResourcesFromApiCustomTimeSpanAsync()
        {
            if (!_customTimespanHistoryProcessed)
            {
                _customTimespanHistoryProcessed = true;
                
                ChartVm.SetChartXAxis(CustomChartFilterVm.CustomStartDateTime, CustomChartFilterVm.CustomEndDateTime);

                var data = await GetAlarmDetailsCustomTimespan(Id, 
                    CustomChartFilterVm.CustomStartDateTime, 
                    CustomChartFilterVm.CustomEndDateTime, true);
                            
                _lastPollLocalTime = CustomChartFilterVm.CustomStartDateTime;
                return data;
            }
            return await GetAlarmDetailsCustomTimespan(Id, 
                CustomChartFilterVm.CustomStartDateTime, 
                CustomChartFilterVm.CustomEndDateTime, false);

        }

        /// <summary>
        /// With no option selected, the first option is selected on both switches before parsing.
        /// option.Value is used as hours: with _lastPollLocalTime null at 14:00 and a value of 8,
        /// the x-axis spans 06:00 to 14:00. The same anchor is then sent on every call until
        /// something clears it.
        /// </summary>
        private async Task<ApiData> HandleGetResourcesFromApi()
        {
            if (ChartSwitch.ViewModel.SelectedSwitchOption == null)
            {
                ChartTimeSwitch.SelectionChangedUpdateUiHandler(ChartTimeSwitch.ViewModel.SwitchOptions[0]);
                ChartSwitch.ViewModel.SelectedSwitchOption = ChartSwitch.ViewModel.SwitchOptions[0];
            }

            var option = HistoryTimeFrame.Parse(ChartSwitch.ViewModel.SelectedSwitchOption.Label);
            if (!_lastPollLocalTime.HasValue)
            {
                _lastPollLocalTime = DateTime.Now;
                ChartVm.SetChartXAxis(_lastPollLocalTime.Value.AddHours(option.Value*-1), _lastPollLocalTime);
            }

            return await GetAlarmDetails(Id, _lastPollLocalTime);
        }

        protected abstract Task<ApiData> GetAlarmDetails(int id, DateTime? lastPollTime);
        protected abstract Task<ApiData> GetAlarmDetailsCustomTimespan(int id, DateTime? startTime = null, DateTime? endTime = null, bool includeHistoryData = true);

        /// <summary>
        /// The banner shows for any non-blank quality other than "normal", compared after lowering
        /// the text; a blank or null quality hides it. Example: "Bad" shows it, "NORMAL" hides it.
        /// </summary>
        protected override void CheckDataQuality(ApiData data)
        {
            AbnormalDataModuleName = data.Properties.GetStringValueByPropertyName("moduleTagName");
            ShowAbnormalDataBanner = (!string.IsNullOrWhiteSpace(data.Quality) && !data.Quality.ToLower().Equals("normal"));
        }

        /// <summary>
        /// A null result only shows the connection error banner and leaves the data as it was.
        /// Otherwise quality is checked and the full mapping runs if the initial load did not
        /// complete. Chart and claim state are then refreshed, and the error banner is hidden.
        /// </summary>
        protected override void UpdateUiAfterPolling(ApiData apiData)
        {
            if (apiData == null)
            {
                ToggleConnectionErrorBanner(true);
                return;
            }

            CheckDataQuality(apiData);
            
            if (!DetailsLoaded)
            {
                SetupTheViewModel(apiData);
            }
            
            UpdateChartData(apiData);
            
            SetAlarmClaimInformation(apiData);
            
            ToggleConnectionErrorBanner(false);
        }

        protected abstract Task SetUniqueProperties(ApiData details);

        /// <summary>
        /// No entities means no change. History comes from the first entity's historyData: a
        /// non-empty array replaces the history series and redraws the limit line. Anything else
        /// leaves the chart alone unless the history series is empty.
        /// </summary>
        private void UpdateChartData(ApiData data)
        {
            if (data.Entities.Count < 1) return;
            var historyData = data.Entities[0].Properties["historyData"] as JArray;
            if (historyData != null && historyData.Any())
            {
                ChartVm.SetChartData(HistoryLineIndex, historyData);
                // The limit line spans the current ChartVm.XAxisMin to XAxisMax, so it follows
                // whatever window the last x-axis call set.
                ChartVm.SetChartData(LimitLineIndex, CreateLimitLine(PrimaryLimitValue, ChartVm.XAxisMin, ChartVm.XAxisMax));
            }
            else if (ChartVm.ChartHistories.FirstOrDefault().Count() == 0)
            {
                // A single NaN point at DateTime.MinValue gives the history series one entry, so
                // the series is no longer empty.
                var values = new List<TrendViewModel> {new TrendViewModel {
                    Timestamp = DateTime.MinValue, Value = Double.NaN } };
                ChartVm.SetChartData(HistoryLineIndex, values);
            }
        }

        /// <summary>
        /// Two points at the same value, one at each x-axis bound, form a horizontal line; a
        /// missing bound or limit gives an empty list. Example: limit 75 with bounds 06:00 and
        /// 14:00 gives (06:00, 75) and (14:00, 75).
        /// </summary>
        private IEnumerable<TrendViewModel> CreateLimitLine(double? limit, DateTime? xMin, DateTime? xMax)
        {
            if (!xMin.HasValue || !xMax.HasValue || limit == null)
            {
                return new List<TrendViewModel>();
            }
            return new List<TrendViewModel>
            {
                new TrendViewModel {Value = (double)limit, Timestamp = (DateTime)xMin},
                new TrendViewModel {Value = (double)limit, Timestamp = (DateTime)xMax}
            };
        }

        #region Private Members

        #region Backing Fields

        private Orientation _orientation;
        
        protected string _alarmNameAndAttribute;
        protected string _priority;
        protected string _state;

        /// <summary>
        /// Starts empty rather than null, and IconPath combines it with the resolver's answer.
        /// </summary>
        protected string _icon = string.Empty;
        protected string _iconColor;
       
        protected string _overlay = string.Empty;
        
        protected string _description;
        protected string _moduleName;
        protected string _moduleTagName;
        protected string _primaryAlarm;
        protected string _funcClassification;
        protected string _primaryRole;
        protected string _primaryUnit;
        protected string _primaryHiScaleValue;
        protected string _primaryLoScaleValue;
        protected double? _primaryLimitValue;
        protected string _consequenceOfInaction;
        protected bool _showConsequenceOfInaction;
        private string _recommendedAction;
        private bool _showRecommendedAction;
        private string _probableCause;
        private bool _showProbableCause;
        private string _designInformation;
        private bool _showDesignInformation;
        private bool _showLoading;

        /// <summary>
        /// Taken from the locator in the constructor; IconPath calls it on each State or Icon
        /// change.
        /// </summary>
        private StateAlarmIconResolver _alarmIconResolver;
        /// <summary>
        /// Helpers behind the read-only derived properties; each one recomputes when a property
        /// named in its WhenAnyValue changes.
        /// </summary>
        private ObservableAsPropertyHelper<string> _tagAndAlarmDisplay;
        private ObservableAsPropertyHelper<string> _tagAndRoleDisplay;
        private ObservableAsPropertyHelper<string> _iconPath;
        private ObservableAsPropertyHelper<string> _overlayPath;
        private ObservableAsPropertyHelper<bool> _showUnitTagRole;
        private bool _timestampsAvailable;
        private bool _showClaimAlarm;

        #endregion
        #endregion
    }
}

/*
 * Runs a detail page for one parameter. Once Id turns positive it loads the details and fills in
 * the name, tag, mode, conditions, notifications, alarms, process values and chart trends. After
 * that the base class's timer polls, and each response goes through UpdateUiAfterPolling. Chart
 * history covers either a preset time frame picked on ChartSwitch or a custom start/end period
 * cached under the Id, and GetResourcesFromApi calls the data service that matches whichever is
 * active. The shared fields _lastPollLocalTime and _customTimespanHistoryProcessed decide whether
 * a request asks for full history or only newer points. A period change therefore stops the timer,
 * clears the trends and resets both fields before it fetches again and restarts the timer.
 */
using Headspring;
using MvvmHelpers;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;
using Velledex.DeltaVMobile.Extensions;
using Velledex.DeltaVMobile.Infrastructure;
using Velledex.DeltaVMobile.Infrastructure.Caching;
using Velledex.DeltaVMobile.Utilities;
using Velledex.DeltaVMobile.Models;
using Velledex.DeltaVMobile.ViewModels.Common;
using Velledex.DeltaVMobile.ViewModels.WatchListPage;
using Splat;
using Xamarin.Forms;
using Velledex.DeltaVMobile.Custom;
using Velledex.DeltaVMobile.ViewModels.CustomNotificationPage;

namespace Velledex.DeltaVMobile.ViewModels
{
    [DefaultRegistration]
    public class ParameterDetailsViewModel : BasePollingViewModel
    {
        /// <summary>
        /// Caps how many preset-frame requests may ask for full history (a null last-poll time)
        /// while trends are still missing data. ChartViewModel receives the same cap.
        /// </summary>
        private const int NumberOfTimesToRequestFullHistoryData = 3;
        /// <summary>
        /// Read and then incremented on each HandleGetResourcesFromApi call, so only the calls made
        /// at counts 0, 1 and 2 can pass the cap check.
        /// </summary>
        private int _numberOfTimesFullHistoryHasBeenRequested;

        private IDevice _device;
        private ICacheService _cacheService;
        /// <summary>
        /// The three slot flags are kept mutually exclusive by their setters, so at most one is
        /// true after any setter runs.
        /// </summary>
        private bool _ProcessDeltas1Active;
        private bool _ProcessDeltas2Active;
        private bool _ProcessDeltas3Active;
        private string _parameterName;
        private string _tagName;
        private string _tagPath;
        private string _description;
        private string _moduleMode;
        private string _conditionsHeader;
        private string _conditionsLine1;
        private string _conditionsLine2;
        private bool _showAlarms;
        private ObservableAsPropertyHelper<bool> _showScale;
        private string _scaleValue;
        private string _scaleLabel;
        private string _scaleUnit;
        /// <summary>
        /// The layout heights below are computed as (row count + 1) × row height when their lists
        /// are filled.
        /// </summary>
        private int _conditionsStackLayoutHeight;
        private int _conditionsRowHeight;
        private int _NotificationsStackLayoutHeight;
        private int _NotificationsRowHeight;
        private ObservableRangeCollection<ParameterCondition> _parameterConditions;
        private ObservableRangeCollection<ParameterNotification> _ParameterNotifications;
        private ObservableRangeCollection<RawTrendData> _rawTrendDatas;
        private string _selectedScale;
        private int _valueFontSize;
        private int _labelFontSize;
        private bool _loadedHistory;
        private string _targetMode;
        private string _displayMode;
        private string _alarmsHeader;
        private int _alarmsRowHeight;
        private int _alarmsStackLayoutHeight;
        private Orientation _orientation;

        /// <summary>
        /// _dataService is assigned before SetupLoadHandler, because that method wires Id to
        /// LoadPageCommand and starts the timer. Both of those lead to GetResourcesFromApi, which
        /// needs the service and also reads CustomChartFilterVm and ChartSwitch from
        /// SetupChartFilter.
        /// </summary>
        public ParameterDetailsViewModel()
        {
            _device = Locator.Current.GetService<IDevice>();
            _cacheService = Locator.Current.GetService<ICacheService>();

            ShowLoading = true;
            ShowAlarms = false;

            // The first slot is selected by default; its setter clears the other two.
            ProcessDeltas1Active = true;

            AlarmsHelper = new AlarmsHelper();

            ParameterConditions = new ObservableRangeCollection<ParameterCondition>();
            ParameterNotifications = new ObservableRangeCollection<ParameterNotification>();
            ParametersAlarmsAndTimeNew = new ObservableRangeCollection<ParametersAlarmsAndTime>();
            RawTrendDatas = new ObservableRangeCollection<RawTrendData>();
            // ChartVm gets the same cap that limits full-history requests in
            // HandleGetResourcesFromApi.
            ChartVm = new ChartViewModel(NumberOfTimesToRequestFullHistoryData);

            // Three fixed slots that pair by index with response entities. UpdateProcessData stops
            // at this count, and ChangeScaleCommandHandler indexes into it.
            ProcessDatas = new List<ProcessData>
            {
                new ProcessData(),
                new ProcessData(),
                new ProcessData()
            };

            var dataFactory = Locator.Current.GetService<IDataFactory>();
            _dataService = dataFactory.GetDataService();

            SetupLoadHandler();
            SetupChartFilter();

            // Subscribing to ThrownExceptions keeps a failing handler away from ReactiveUI's
            // default exception handler. The command name is passed along with the exception.
            ChangeScaleCommand = ReactiveCommand.CreateFromTask<object, Unit>(ChangeScaleCommandHandler);
            ChangeScaleCommand.ThrownExceptions.Subscribe(exception => ReactiveCommandExceptionHandler(exception, "ChangeScaleCommand"));
            NotificationSelectedCommand = ReactiveCommand.CreateFromTask<object, Unit>(NavToCustomNotificationDetailsPage);
            NotificationSelectedCommand.ThrownExceptions.Subscribe(exception => ReactiveCommandExceptionHandler(exception, "NotificationSelectedCommand"));
        }
        //START - Custom Chart Filter Code

        public CustomSwitch<ChartFilterWithCustomFilterVm> ChartTimeSwitch { get; set; }
        public CustomChartTimeSwitch<ChartFilterWithCustomFilterVm> ChartSwitch { get; set; }

        /// <summary>
        /// CustomSwitchItemChanged is reached through the generic type rather than an instance, so
        /// this handler is registered on an interaction shared by every switch view model of that
        /// type.
        /// </summary>
        public void SetupChartFilter()
        {

            ChartSwitch = new CustomChartTimeSwitch<ChartFilterWithCustomFilterVm>();

            // The timer stops first. When an option is selected, history is refetched for the new
            // frame and the interaction gets output true. When no option is selected, no output is
            // set and the timer stays stopped.
            CustomSwitchViewModel<ChartFilterWithCustomFilterVm>.CustomSwitchItemChanged.RegisterHandler(async (interaction) =>
            {
                StopTimer();
                if (ChartSwitch.ViewModel.SelectedSwitchOption != null)
                {
                    // UI updates are turned back on here, and HistoryTimeFrameChangedHandler then
                    // switches them off during its own fetch and on again afterwards.
                    PollUpdateUiEnabled = true;
                    await HistoryTimeFrameChangedHandler();
                    interaction.SetOutput(true);
                    KickStartTimer();
                }
            });

            CustomChartFilterVm = new ChartFilterWithCustomFilterVm();

            // ChartFilterCommand opens the custom period page. ResetFilterCommand drops the custom
            // period and returns to the preset switch.
            CustomChartFilterVm.ChartFilterCommand = ReactiveCommand.CreateFromTask(LoadChartFilter);
            CustomChartFilterVm.ChartFilterCommand.ThrownExceptions.Subscribe(exception => ReactiveCommandExceptionHandler(exception, "ChartFilterCommand"));

            CustomChartFilterVm.ResetFilterCommand = ReactiveCommand.CreateFromTask(ResetChartFilterCommandHandler);
            CustomChartFilterVm.ResetFilterCommand.ThrownExceptions.Subscribe(exception => ReactiveCommandExceptionHandler(exception, "ResetFilterCommand"));
        }

        public ChartFilterWithCustomFilterVm CustomChartFilterVm { get; private set; }

        /// <summary>
        /// The filter view model is resolved fresh from the locator. ModalClosed is subscribed
        /// before the push so the close is caught, and FilterVm_ModalClosed detaches the handler
        /// again.
        /// </summary>
        private async Task LoadChartFilter()
        {
            INavigationService<ReactiveObject> navigationService = Locator.Current.GetService<INavigationService<ReactiveObject>>();
            var filterVm = Locator.Current.GetService<ChartFilterViewModel>();
            filterVm.ModalClosed += FilterVm_ModalClosed;

            await navigationService.PushAsync(filterVm);
        }

        /// <summary>
        /// This runs as an event handler outside any ReactiveCommand, so ThrownExceptions does not
        /// see failures raised by RefreshChart here.
        /// </summary>
        private async void FilterVm_ModalClosed(ChartFilterViewModel vm)
        {
            // A null sender has nothing to read or detach from.
            if (vm == null)
            {
                return;
            }

            // Detaching first means each push of the filter page has exactly one subscription,
            // whether or not the period was applied.
            vm.ModalClosed -= FilterVm_ModalClosed;

            if (vm.IsApplied)
            {
                // Polling is halted and the loading indicator shown while the new period is stored
                // and charted.
                StopTimer();
                PollUpdateUiEnabled = false;
                ShowLoading = true;
                CustomChartFilterVm.SetCustomPeriod(vm.StartDateTime, vm.EndDateTime);

                // The custom period is cached under this parameter's Id, so reopening the same
                // parameter restores it in LoadPageCommandHook. Reset removes the same key, and
                // so does a new period, so that it replaces the cached one.
                _cacheService.RemoveFromCacheDirectly<CachedDateTimePeriod>(this.Id.ToString());
                _cacheService.PassThruCache(this.Id.ToString(), () => new CachedDateTimePeriod(CustomChartFilterVm.CustomStartDateTime.Value
                , CustomChartFilterVm.CustomEndDateTime.Value), 5);

                // Clearing this flag makes the next custom fetch reset the x-axis and request the
                // whole period with the true flag.
                _customTimespanHistoryProcessed = false;
                // With a custom period now set, RefreshChart goes to
                // HistoryTimeFrameChangedHandler, which refetches and restarts the timer. The
                // loading indicator is hidden only after that returns.
                await RefreshChart();
                ShowLoading = false;
            }
        }

        /// <summary>
        /// The same cache key is removed, so reopening this parameter no longer restores the
        /// period. RefreshChart then refetches using the preset switch option, if one is selected.
        /// </summary>
        private async Task ResetChartFilterCommandHandler()
        {
            _cacheService.RemoveFromCacheDirectly<CachedDateTimePeriod>(this.Id.ToString());
            CustomChartFilterVm.RemoveCustomPeriod();
            await RefreshChart();
        }

        //END - Custom Chart Filter Code

        public IReactiveCommand LoadDetailsPage { get; set; }

        /// <summary>
        /// Copies the tapped notification's fields into a new details view model and pushes it. The
        /// argument is cast with "as", so any argument that is not a ParameterNotification gives
        /// null.
        /// </summary>
        private async Task<Unit> NavToCustomNotificationDetailsPage(object arg)
        {
            var notification = arg as ParameterNotification;
            var navigationService = Locator.Current.GetService<INavigationService<ReactiveObject>>();
            await navigationService.PushAsync(new CustomNotificationDetailsViewModel
            {
                Id = notification.Id,
                DetailId = notification.DetailId,
                NotificationName = notification.Title,
                TimeOccurred = notification.NotificationTime,
                Expression = notification.FriendlyExpression,
                Message = notification.NotificationMessage
            });
            return Unit.Default;
        }

        public ReactiveCommand<object, Unit> ChangeScaleCommand { get; set; }
        public ReactiveCommand<object, Unit> NotificationSelectedCommand { get; set; }
        private IDataService _dataService { get; set; }

        /// <summary>
        /// Convert.ToInt32 accepts both an int and a numeric string, such as "1", from the binding.
        /// Only 0, 1 and 2 match a slot flag and a ProcessDatas entry.
        /// </summary>
        private Task<Unit> ChangeScaleCommandHandler(object param)
        {
            var index = Convert.ToInt32(param);
            switch (index)
            {
                case 0:
                    ProcessDeltas1Active = true;
                    break;
                case 1:
                    ProcessDeltas2Active = true;
                    break;
                case 2:
                    ProcessDeltas3Active = true;
                    break;
            }

            var processData = ProcessDatas[index];

            if (processData != null)
            {
                // The slot's Label holds the entity role set by UpdateProcessData, and that role
                // is the key SetupVerticalAxisForChart looks up in RawTrendDatas.
                SetupVerticalAxisForChart(processData.Label);
            }
            
            // The work is synchronous; it is wrapped in a completed task to fit CreateFromTask.
            return Task.FromResult(Unit.Default);
        }

        /// <summary>
        /// Setting true sets the other two to false. Their setters then clear nothing further, so
        /// this recurses only one level. Setting false leaves the others unchanged. For example,
        /// setting ProcessDeltas2Active true leaves slots 1 and 3 false.
        /// </summary>
        public bool ProcessDeltas1Active
        {
            get => _ProcessDeltas1Active;
            set
            {
                this.RaiseAndSetIfChanged(ref _ProcessDeltas1Active, value);
                if (value)
                {
                    ProcessDeltas2Active = false;
                    ProcessDeltas3Active = false;
                }
            }
        }

        public bool ProcessDeltas2Active
        {
            get => _ProcessDeltas2Active;
            set
            {
                this.RaiseAndSetIfChanged(ref _ProcessDeltas2Active, value);
                if (value)
                {
                    ProcessDeltas1Active = false;
                    ProcessDeltas3Active = false;
                }
            }
        }

        public bool ProcessDeltas3Active
        {
            get => _ProcessDeltas3Active;
            set
            {
                this.RaiseAndSetIfChanged(ref _ProcessDeltas3Active, value);
                if (value)
                {
                    ProcessDeltas1Active = false;
                    ProcessDeltas2Active = false;
                }
            }
        }

        /// <summary>
        /// This action will be defined in the view's code behind.
        /// </summary>
        public Action SetChartVerticalAxis { get; set; }

        /// <summary>
        /// Reset by LoadPageCommandHook and set at the end of SetupTheViewModel.
        /// UpdateUiAfterPolling uses it to run the full setup only until one response has been
        /// applied.
        /// </summary>
        public bool DetailsLoaded { get; set; }
        /// <summary>
        /// Once true, later SetupTheViewModel calls skip SetupStartingDataHistory.
        /// </summary>
        public bool LoadedHistory { get => _loadedHistory; set => this.RaiseAndSetIfChanged(ref _loadedHistory, value); }

        /// <summary>
        /// SelectedScale is stored even when no trend matches, so UpdateUiAfterPolling retries the
        /// same role after each poll. Without a match, the chart scale and scale texts stay as they
        /// were.
        /// </summary>
        private void SetupVerticalAxisForChart(string role)
        {
            SelectedScale = role;

            var rawTrendData = RawTrendDatas.FirstOrDefault(x => x.Role.Equals(role));
            if (rawTrendData == null)
            {
                return;
            }
            ChartVm.SetChartScale(rawTrendData.ScaleMinimum, rawTrendData.ScaleMaximum);

            ScaleUnit = rawTrendData.Units;
            ScaleLabel = rawTrendData.ScaleLabel;
            SetScaleValueString(rawTrendData.ScaleMinimum, rawTrendData.ScaleMaximum);
        }

        /// <summary>
        /// Both bounds must be present; otherwise ScaleValue keeps its old text. For example, 0 and
        /// 150 give "0 - 150".
        /// </summary>
        private void SetScaleValueString(double? min, double? max)
        {
            if (min.HasValue && max.HasValue)
            {
                ScaleValue = $"{min.Value} - {max.Value}";
            }
        }

        /// <summary>
        /// WhenAnyValue emits the current Id and each later change, so each positive Id triggers
        /// LoadPageCommand. ShowScale is true for any label other than exactly "No Scale",
        /// including null.
        /// </summary>
        private void SetupLoadHandler()
        {
            this.WhenAnyValue(x => x.Id)
            .Where(x => x > 0)
            .Select(x => Unit.Default)
            .InvokeCommand(LoadPageCommand);

            _showScale = this.WhenAnyValue(x => x.ScaleLabel)
            .Select(x => x != "No Scale")
            .ToProperty(this, x => x.ShowScale);
            StartTimer();
        }

        public string ParameterName { get => _parameterName; set => this.RaiseAndSetIfChanged(ref _parameterName, value); }
        public string TagName { get => _tagName; set => this.RaiseAndSetIfChanged(ref _tagName, value); }
        public string TagPath { get => _tagPath; set => this.RaiseAndSetIfChanged(ref _tagPath, value); }
        public string Description { get => _description; set => this.RaiseAndSetIfChanged(ref _description, value); }
        public string TargetMode { get => _targetMode; set => this.RaiseAndSetIfChanged(ref _targetMode, value); }
        public string ModuleMode { get => _moduleMode; set => this.RaiseAndSetIfChanged(ref _moduleMode, value); }
        public string DisplayMode { get => _displayMode; set => this.RaiseAndSetIfChanged(ref _displayMode, value); }
        public string AlarmsHeader { get => _alarmsHeader; set => this.RaiseAndSetIfChanged(ref _alarmsHeader, value); }
        public string ConditionsHeader { get => _conditionsHeader; set => this.RaiseAndSetIfChanged(ref _conditionsHeader, value); }
        public string ConditionsLine1 { get => _conditionsLine1; set => this.RaiseAndSetIfChanged(ref _conditionsLine1, value); }
        public string ConditionsLine2 { get => _conditionsLine2; set => this.RaiseAndSetIfChanged(ref _conditionsLine2, value); }
        public int AlarmsRowHeight { get => _alarmsRowHeight; set => this.RaiseAndSetIfChanged(ref _alarmsRowHeight, value); }
        public int ConditionsStackLayoutHeight { get => _conditionsStackLayoutHeight; set => this.RaiseAndSetIfChanged(ref _conditionsStackLayoutHeight, value); }
        public int ConditionsRowHeight { get => _conditionsRowHeight; set => this.RaiseAndSetIfChanged(ref _conditionsRowHeight, value); }
        public int NotificationsStackLayoutHeight { get => _NotificationsStackLayoutHeight; set => this.RaiseAndSetIfChanged(ref _NotificationsStackLayoutHeight, value); }
        public int NotificationsRowHeight { get => _NotificationsRowHeight; set => this.RaiseAndSetIfChanged(ref _NotificationsRowHeight, value); }
        public int AlarmsStackLayoutHeight { get => _alarmsStackLayoutHeight; set => this.RaiseAndSetIfChanged(ref _alarmsStackLayoutHeight, value); }
        public Orientation Orientation { get => _orientation; set => this.RaiseAndSetIfChanged(ref _orientation, value); }
        public bool ShowAlarms { get => _showAlarms; set => this.RaiseAndSetIfChanged(ref _showAlarms, value); }
        public bool ShowScale => _showScale.Value;
        public string ScaleValue { get => _scaleValue; set => this.RaiseAndSetIfChanged(ref _scaleValue, value); }
        public string ScaleLabel { get => _scaleLabel; set => this.RaiseAndSetIfChanged(ref _scaleLabel, value); }
        public string ScaleUnit { get => _scaleUnit; set => this.RaiseAndSetIfChanged(ref _scaleUnit, value); }
        public List<ProcessData> ProcessDatas { get; set; }
        public ObservableRangeCollection<ParameterCondition> ParameterConditions { get => _parameterConditions; set => this.RaiseAndSetIfChanged(ref _parameterConditions, value); }

        /// <summary>
        /// The setter raises no change notification. The view follows the same collection instance
        /// through its own events, because Notifications clears and refills it in place.
        /// </summary>
        public ObservableRangeCollection<ParameterNotification> ParameterNotifications { get => _ParameterNotifications; set => _ParameterNotifications = value; }
        public ChartViewModel ChartVm { get; private set; }
        public ObservableRangeCollection<RawTrendData> RawTrendDatas { get => _rawTrendDatas; set => this.RaiseAndSetIfChanged(ref _rawTrendDatas, value); }
        public string SelectedScale { get => _selectedScale; set => this.RaiseAndSetIfChanged(ref _selectedScale, value); }
        public int ValueFontSize { get => _valueFontSize; set => this.RaiseAndSetIfChanged(ref _valueFontSize, value); }
        public int LabelFontSize { get => _labelFontSize; set => this.RaiseAndSetIfChanged(ref _labelFontSize, value); }

        /// <summary>
        /// Alarm rows are appended once by AlarmsNameAndTimeAgo, then resized and overwritten in
        /// place by UpdateAlarmData.
        /// </summary>
        public ObservableRangeCollection<ParametersAlarmsAndTime> ParametersAlarmsAndTimeNew { get; set; }
        public AlarmsHelper AlarmsHelper { get; set; }
        /// <summary>
        /// Pairs entity i with chart history i and stops at the shorter list. A trend that already
        /// has more than one point is skipped, so only empty or single-point trends receive data
        /// here.
        /// </summary>
        public void UpdateChartData(ApiData data)
        {
            for (var i = 0; i < data.Entities.Count; i++)
            {
                if (i >= ChartVm.ChartHistories.Count())
                {
                    break;
                }

                if (ChartVm.ChartHistories[i].Count > 1)
                {
                    continue;
                }

                // Missing, non-array or empty history becomes one NaN point at DateTime.MinValue.
                // That leaves the trend with a count of 1, so it is filled again on a later
                // response.
                if (!(data.Entities[i].Properties["historyData"] is JArray rawTrendHistory) || !rawTrendHistory.Any())
                {

                    var noData = new List<TrendViewModel>
                    {
                        new TrendViewModel
                        {
                            Timestamp = DateTime.MinValue,
                            Value = double.NaN
                        }
                    };
                    ChartVm.SetChartData(i, noData);
                }
                else
                {
                    ChartVm.SetChartData(i, rawTrendHistory);
                    // Moves _lastPollLocalTime forward to the newest point, which later preset
                    // requests send as their last-poll time.
                    UpdateLastPollingTime(ChartVm.ChartHistories[i]);
                }
            }
        }

        #region Polling

        /// <summary>
        /// Polling stops while the page loads. A custom period cached under this Id is restored,
        /// details are fetched and applied, and if RunLoad is set the chart is refetched for the
        /// active period. The timer restarts only through that refetch, in
        /// HistoryTimeFrameChangedHandler.
        /// </summary>
        public override async Task LoadPageCommandHook()
        {
            CustomChartFilterVm.ShouldShowCustomFilterButton = IsRelease3;
            DetailsLoaded = false;

            StopTimer();
            PollUpdateUiEnabled = false;

            // The default is null when no period is cached for this Id, and in that case the
            // preset switch stays in charge.
            var cachedCustomPeriod = _cacheService.ReadFromCacheDirectly<CachedDateTimePeriod>(this.Id.ToString(), null);
            if (cachedCustomPeriod != null)
            {
                CustomChartFilterVm.SetCustomPeriod(cachedCustomPeriod.StartDateTime, cachedCustomPeriod.EndDateTime);
            }
            
            _customTimespanHistoryProcessed = false; //Will get the custom time span history data if our cached custom period is set.
            var details = await GetResourcesFromApi();

            // A null response or one with no properties leaves the view model unset. DetailsLoaded
            // stays false, so the next poll response runs SetupTheViewModel.
            if (details != null && details.Properties.Count > 0)
            {
                SetupTheViewModel(details);
            }

            if (RunLoad)
            {
                _customTimespanHistoryProcessed = false;
                await RefreshChart();
            }

            PollUpdateUiEnabled = true;
        }

        /// <summary>
        /// Refetches only when a period source exists, either a custom period or a selected preset
        /// option. Otherwise it does nothing.
        /// </summary>
        private async Task RefreshChart()
        {
            if (CustomChartFilterVm.IsUsingCustomPeriod || ChartSwitch.ViewModel.SelectedSwitchOption != null)
            {
                await HistoryTimeFrameChangedHandler();
            }
        }

        /// <summary>
        /// Clearing the trends and nulling _lastPollLocalTime make the next preset fetch ask for
        /// full history and rebuild the x-axis from the current time. The response is applied
        /// through UpdateUiAfterPolling, just like a timed poll.
        /// </summary>
        public async Task HistoryTimeFrameChangedHandler()
        {
            ChartVm.ClearAllChartTrends();
            StopTimer();
            PollUpdateUiEnabled = false;

            _customTimespanHistoryProcessed = false; //Will get the custom time span history data if we are changing the select time switch option.
            _lastPollLocalTime = null;
            //Instead of calling the LoadPageCommand, call a method that will call GetResourcesFromApi and will then call UpdateUiAfterPolling.
            UpdateUiAfterPolling(await GetResourcesFromApi());

            PollUpdateUiEnabled = true;
            KickStartTimer();
        }

        #endregion

        private bool _customTimespanHistoryProcessed;
        private DateTime? _lastPollLocalTime;

        /// <summary>
        /// Each entity's quality is lowercased and compared with "normal". For example, "Bad"
        /// becomes "bad" and shows the banner, while a blank quality is ignored.
        /// </summary>
        protected override void CheckDataQuality(ApiData data)
        {
            var qualities = data.Entities.Select(x => DictionaryExtensions.GetStringValueByPropertyName(x.Properties, "quality").ToLower()).ToList();

            AbnormalDataModuleName = data.Properties.GetStringValueByPropertyName("tagName");

            ShowAbnormalDataBanner = qualities.Exists(quality => !string.IsNullOrWhiteSpace(quality) && !quality.Equals("normal"));
        }
        
        /// <summary>
        /// A null response only shows the connection error banner; nothing else changes. Otherwise
        /// the full setup runs once, chart data is updated every time, and the remaining sections
        /// update only when the response has properties.
        /// </summary>
        protected override void UpdateUiAfterPolling(ApiData data)
        {
            if (data == null)
            {
                ToggleConnectionErrorBanner(true);
                return;
            }

            CheckDataQuality(data);

            if (!DetailsLoaded)
            {
                SetupTheViewModel(data);
            }

            UpdateChartData(data);

            if (data.Properties.Count > 0)
            {
                UpdateProcessData(data);
                TargetModeAndModuleMode(data);
                Conditions(data);
                Notifications(data);
                UpdateAlarmData(data);
            }
            
            // Reapplies the selected role's scale after SetupScale may have set the primary scale.
            // On first load SelectedScale is null, nothing matches, and the primary scale stays
            // until a scale command runs.
            SetupVerticalAxisForChart(SelectedScale);
            ToggleConnectionErrorBanner(false);
        }

        /// <summary>
        /// Refreshed after each fetch and read by Notifications when the same response is applied.
        /// </summary>
        private Dictionary<int, string> notifClaimUsers;

        /// <summary>
        /// Uses the custom-period request when one is set and the preset time frame otherwise.
        /// Claim users are then read from whichever response came back.
        /// </summary>
        protected override async Task<ApiData> GetResourcesFromApi()
        {
            ApiData apiDetails;
            if (CustomChartFilterVm.IsUsingCustomPeriod)
            {
                apiDetails = await HandleGetResourcesFromApiCustomTimeSpanAsync();
            } 
            else
            {
                apiDetails = await HandleGetResourcesFromApi();
            }
            notifClaimUsers = await apiDetails.GetNotifClaimUsers();
            return apiDetails;
        }

        /// <summary>
        /// The first call after the flag is reset sets the x-axis to the custom range, passes true,
        /// and sets _lastPollLocalTime to the period start. Later calls repeat the same range with
        /// false.
        /// </summary>
        private async Task<ApiData> HandleGetResourcesFromApiCustomTimeSpanAsync()
        {
            if (!_customTimespanHistoryProcessed)
            {
                _customTimespanHistoryProcessed = true;
                ChartVm.SetChartXAxis(CustomChartFilterVm.CustomStartDateTime, CustomChartFilterVm.CustomEndDateTime);
                var details = await _dataService.GetWatchListItemDetailsCustomTimespan(Id, CustomChartFilterVm.CustomStartDateTime, CustomChartFilterVm.CustomEndDateTime, true);

                _lastPollLocalTime = CustomChartFilterVm.CustomStartDateTime;

                return details;
            }

            return await _dataService.GetWatchListItemDetailsCustomTimespan(Id, CustomChartFilterVm.CustomStartDateTime, CustomChartFilterVm.CustomEndDateTime, false);
        }

        /// <summary>
        /// When nothing is selected, both switches are set to their first option. This happens
        /// before the Label is parsed, which needs a selection.
        /// </summary>
        private async Task<ApiData> HandleGetResourcesFromApi()
        {
            if (ChartSwitch.ViewModel.SelectedSwitchOption == null)
            {
                ChartTimeSwitch.SelectionChangedUpdateUiHandler(ChartTimeSwitch.ViewModel.SwitchOptions[0]);
                ChartSwitch.ViewModel.SelectedSwitchOption = ChartSwitch.ViewModel.SwitchOptions[0];
            }

            // The last-poll time is null, meaning full history, while the count is below the cap
            // and the number of labelled slots differs from the number of trends with more than
            // one point. For example, on the first call the count is 0, two slots are labelled and
            // no trend is filled, so null is sent. From the fourth call on, _lastPollLocalTime is
            // sent regardless.
            var lastPollTime = _numberOfTimesFullHistoryHasBeenRequested++ < NumberOfTimesToRequestFullHistoryData && ProcessDatas.Count(x => x.Label != null) != ChartVm.ChartHistories.Count(x => x.Count > 1)
                ? null
                : _lastPollLocalTime;

            // The selected option's Label is parsed into a HistoryTimeFrame, and its Value is used
            // as a number of hours.
            var timeFrame = Enumeration<HistoryTimeFrame, int>.Parse(ChartSwitch.ViewModel.SelectedSwitchOption.Label);

            // Runs only on the first fetch or after HistoryTimeFrameChangedHandler. For example, a
            // Value of 24 sets the axis from 24 hours before now to now. lastPollTime was computed
            // from the null field earlier, so this request still sends null.
            if (_lastPollLocalTime == null)
            {
                _lastPollLocalTime = DateTime.Now;
                ChartVm.SetChartXAxis(((DateTime) _lastPollLocalTime).AddHours(timeFrame.Value * -1), _lastPollLocalTime);
            }

            return await _dataService.GetParameterDetails(Id, timeFrame, lastPollTime);
        }

        /// <summary>
        /// SetupScale sets the primary scale before the per-role scales are built. Notifications
        /// relies on notifClaimUsers, which GetResourcesFromApi filled before this call.
        /// DetailsLoaded is set last so a failure partway through lets the next poll retry.
        /// </summary>
        private void SetupTheViewModel(ApiData details)
        {
            SetupScale(details);

            ParameterName = details.Properties.GetStringValueByPropertyName("name");
            TagName = details.Properties.GetStringValueByPropertyName("tagName");
            Description = details.Properties.GetStringValueByPropertyName("moduleDescription");

            SetTagPath(details);
            SetupScalesForRoles(details);
            SetupStartingDataHistory(details);
            TargetModeAndModuleMode(details);
            AlarmsNameAndTimeAgo(details);
            Conditions(details);
            Notifications(details);
            UpdateProcessData(details);

            DetailsLoaded = true;
        }

        //Start of Notifications
        private void Notifications(ApiData details)
        {
            // Cleared on each call and refilled only when the key is present. The row height is
            // 60, so two notifications give (2 + 1) × 60 = 180. Without the key, the heights keep
            // their earlier values.
            ParameterNotifications.Clear();
            if (details.Properties.ContainsKey("activeCustomNotifications"))
            {
                ApiDataExtensions.GetParameterNotifications(ParameterNotifications, details, notifClaimUsers);
                NotificationsRowHeight = 60;
                NotificationsStackLayoutHeight = ParameterNotifications.Count * NotificationsRowHeight + NotificationsRowHeight;
            }
        }
        //End of Notifications

        private void Conditions(ApiData details)
        {
            // The field and the property refer to the same collection, which is cleared and
            // refilled in place. The row height is 20, so three conditions give (3 + 1) × 20 = 80.
            _parameterConditions.Clear();
            if (details.Properties.ContainsKey("conditions"))
            {
                ConditionsHeader = "Conditions";
                var conditions = (details.Properties["conditions"] as JArray).ToObject<IList<String>>();

                foreach (var condition in conditions)
                {
                    ParameterConditions.Add(new ParameterCondition
                    {
                        ConditionName = condition
                    });
                }
                ConditionsRowHeight = 20;
                ConditionsStackLayoutHeight = conditions.Count * ConditionsRowHeight + ConditionsRowHeight ;
            }
        }

        /// <summary>
        /// Shows "target/module", with "-" for a blank side. For example, "AUTO" and a blank mode
        /// give "AUTO/-", and two blanks give a single space.
        /// </summary>
        private void TargetModeAndModuleMode(ApiData details)
        {
            TargetMode = details.Properties.GetStringValueByPropertyName("targetMode");
            ModuleMode = details.Properties.GetStringValueByPropertyName("mode");
            var hasTargetMode = !string.IsNullOrWhiteSpace(TargetMode);
            var hasModuleMode = !string.IsNullOrWhiteSpace(ModuleMode);
            DisplayMode = hasTargetMode || hasModuleMode ? $"{(hasTargetMode ? TargetMode : "-")}/{(hasModuleMode ? ModuleMode : "-")}" : " ";
        }

        /// <summary>
        /// Appends to ParametersAlarmsAndTimeNew without clearing it and sets ShowAlarms regardless
        /// of orientation, which UpdateAlarmVisibility applies later. Two alarms give a height of
        /// (2 + 1) × 22 + 1 = 67.
        /// </summary>
        private void AlarmsNameAndTimeAgo(ApiData details)
        {
            AlarmsHeader = "Alarms";
            AlarmsRowHeight = 22;  //hard coding these values prevents the issue of needing to click twice to display the entire list on other platforms. Other platforms were using .count method to determine the list count, but that count
                                   // was off by 1/2 when the view model was set. We didn't want to use that as our count then because technically that wasn't the count. but if we hard coded the values, the 1st click
                                   // that shows the list is too short on the longer lists, but the 2nd click will show the entire list. We hard coded the values as to prevent this. Since we arent using this attribute on the
                                   // other platforms, thats why we still have issues with displaying the entire list.
            var listItems = GetListOfAlarms(details);
            if (listItems.Count > 0)
                ShowAlarms = true;

            ParametersAlarmsAndTimeNew.AddRange(listItems, NotifyCollectionChangedAction.Add);

            AlarmsStackLayoutHeight = listItems.Count * AlarmsRowHeight + AlarmsRowHeight +1;

        }

        /// <summary>
        /// Brings the collection to the new count by removing from the front or appending blank
        /// items, then overwrites the fields by index so the existing item objects are reused. For
        /// example, with 4 old rows and 2 new ones, the first two are removed and the remaining two
        /// are overwritten.
        /// </summary>
        private void UpdateAlarmData(ApiData data)
        {
            // Get the new list
            var newList = GetListOfAlarms(data);

            // remove extraneous old items
            while (ParametersAlarmsAndTimeNew.Count > newList.Count)
            {
                ParametersAlarmsAndTimeNew.RemoveAt(0);
            }

            // add new items as neecssary
            while (ParametersAlarmsAndTimeNew.Count < newList.Count)
            {
                ParametersAlarmsAndTimeNew.Add(new ParametersAlarmsAndTime());
            }

            // Replace list items
            for (int i = 0; i < newList.Count; i++)
            {
                ParametersAlarmsAndTimeNew[i].Icon = newList[i].Icon;
                ParametersAlarmsAndTimeNew[i].AlarmNameNew = newList[i].AlarmNameNew;
                ParametersAlarmsAndTimeNew[i].TimeAgo = newList[i].TimeAgo;
            }

            UpdateAlarmVisibility();
        }

        /// <summary>
        /// Alarms show only in portrait and only when the list has rows.
        /// </summary>
        public void UpdateAlarmVisibility()
        {
            if (Orientation == Orientation.Portrait)
            {
                ShowAlarms = ParametersAlarmsAndTimeNew.Count > 0;
            }
            else
            {
                ShowAlarms = false;
            }
        }

        /// <summary>
        /// Builds a new list on each call, one row per element of the "alarms" array. A non-blank
        /// timer T becomes "T ago", and a blank timer leaves the text empty.
        /// </summary>
        private List<ParametersAlarmsAndTime> GetListOfAlarms(ApiData data)
        {
            var alarms = new List<ParametersAlarmsAndTime>(); //to fix the multiple alarm issue

            if (data.Properties.ContainsKey("alarms"))
            {
                var alarmsArray = data.Properties["alarms"] as JArray;

                for (int i = 0; i < alarmsArray.Count; i++)
                {
                    var alarmDictionary = alarmsArray[i].ToObject<Dictionary<string, object>>();

                    var alarmName = DictionaryExtensions.GetStringValueByPropertyName(alarmDictionary, "alarm");

                    var timer = AlarmsHelper.GetTimer(alarmDictionary);

                    var timeAgo = string.IsNullOrWhiteSpace(timer)
                        ? ""
                        : $"{timer} ago";

                    // WatchItemViewModel is used only to turn the element's icon and state into
                    // AlarmIconPath.
                    var item = new WatchItemViewModel
                    {
                        AlarmIcon = alarmsArray[i]["icon"].ToString(),
                        AlarmState = alarmsArray[i]["state"].ToString(),
                    };

                    alarms.Add(new ParametersAlarmsAndTime
                    {
                        AlarmNameNew = alarmName,
                        TimeAgo = timeAgo,
                        Icon = item.AlarmIconPath
                    });
                }
            }

            return alarms;
        }

        /// <summary>
        /// The primary low and high values feed the chart. ScaleValue is then built from the
        /// chart's resulting Y-axis bounds rather than from the raw values, and the label comes
        /// from the first entity.
        /// </summary>
        private void SetupScale(ApiData details)
        {
            ChartVm.SetChartScale(details.Properties.GetNullableValueByPropertyName<double>("primaryLoScaleValue"), details.Properties.GetNullableValueByPropertyName<double>("primaryHiScaleValue"));
            ScaleLabel = details.Entities[0]?.Properties?.GetStringValueByPropertyName("scaleLabel");
            ScaleUnit = details.Properties.GetStringValueByPropertyName("primaryUnits");

            SetScaleValueString(ChartVm.YAxisMin, ChartVm.YAxisMax);
        }

        /// <summary>
        /// Builds one RawTrendData per entity, capped at ChartHistories.Length, and replaces the
        /// RawTrendDatas contents. HistoryDataRaw is null when historyData is not an array.
        /// </summary>
        private void SetupScalesForRoles(ApiData details)
        {
            var roleTrendData = new List<RawTrendData>();

            for (var index = 0; index < details.Entities.Count; index++)
            {
                if (index >= ChartVm.ChartHistories.Length)
                {
                    break;
                }

                var rawTrendData = new RawTrendData
                {
                    Role = details.Entities[index].Properties.GetStringValueByPropertyName("role"),
                    ScaleLabel = details.Entities[index].Properties.GetStringValueByPropertyName("scaleLabel"),
                    ScaleMaximum = details.Entities[index].Properties.GetNullableValueByPropertyName<double>("hiScaleValue"),
                    ScaleMinimum = details.Entities[index].Properties.GetNullableValueByPropertyName<double>("loScaleValue"),
                    Units = details.Entities[index].Properties.GetStringValueByPropertyName("units"),
                    HistoryDataRaw = details.Entities[index].Properties["historyData"] as JArray,
                };
                
                roleTrendData.Add(rawTrendData);
            }
            RawTrendDatas.Clear();
            RawTrendDatas.AddRange(roleTrendData, NotifyCollectionChangedAction.Add);
        }

        /// <summary>
        /// Runs UpdateChartData at most once, until LoadedHistory has been set.
        /// </summary>
        private void SetupStartingDataHistory(ApiData details)
        {
            if (LoadedHistory)
            {
                return;
            }

            UpdateChartData(details);

            LoadedHistory = true;
        }

        /// <summary>
        /// Builds "source:hierarchy" only when both parts are non-empty; otherwise TagPath keeps
        /// its earlier value.
        /// </summary>
        private void SetTagPath(ApiData details)
        {
            var infoSource = details.Properties.GetStringValueByPropertyName("infoSource");
            var hierarchy = details.Properties.GetStringValueByPropertyName("hierarchy");

            if (!string.IsNullOrEmpty(infoSource) && !string.IsNullOrEmpty(hierarchy))
            {
                TagPath = infoSource + ":" + hierarchy;
            }
        }

        /// <summary>
        /// An empty history is ignored, and so is a single point when no time is set yet. Otherwise
        /// the newest timestamp is taken, and _lastPollLocalTime only moves forward.
        /// </summary>
        private void UpdateLastPollingTime(ObservableCollection<TrendViewModel> historyData)
        {
            if (historyData.Count == 0 ||
                historyData.Count <= 1 && _lastPollLocalTime == null)
            {
                return;
            }

            var timestamp = historyData.Max(x => x.Timestamp);
            if (_lastPollLocalTime == null || timestamp > _lastPollLocalTime)
            {
                _lastPollLocalTime = timestamp;
            }
        }

        /// <summary>
        /// Fills at most the three slots. The value is formatted with the entity's decimal point
        /// and Config.Version, and ShowImage follows whether the raw value is non-blank. The Label
        /// is set to the role, which the scale command and the full-history check both read.
        /// </summary>
        private void UpdateProcessData(ApiData details)
        {
            for (var i = 0; i < details.Entities.Count; i++)
            {
                if (i >= ProcessDatas.Count)
                {
                    break;
                }
                var value = details.Entities[i].Properties.GetStringValueByPropertyName("value");
                var decimalPoint = details.Entities[i].Properties.GetStringValueByPropertyName("decimalPoint");
                ProcessDatas[i].Value = ChartFormattingHelper.Convert(value, decimalPoint, Config.Version);
                ProcessDatas[i].ShowImage = !string.IsNullOrWhiteSpace(value);
                ProcessDatas[i].Label = details.Entities[i].Properties.GetStringValueByPropertyName("role");
                ProcessDatas[i].Unit = details.Entities[i].Properties.GetStringValueByPropertyName("units");
            }

            SetProcessDataFontSizes();
        }

        private void SetProcessDataFontSizes()
        {
            // Max ignores null lengths; if every length is null, the result is null, both "when"
            // comparisons fail, and the default size is used. For example, a longest label of 7
            // gives 12.
            LabelFontSize = ProcessDatas.Max(data => data.Label?.Length) switch
            {
                var x when x <= 6 => 14,
                var x when x < 9 => 12,
                _                => 10
            };

            // For example, a longest value of length 5 gives 24, length 6 gives 18, and length 7
            // gives 14.
            ValueFontSize = ProcessDatas.Max(data => data.Value?.Length) switch
            {
                var x when x <= 5 => 24,
                var x when x < 7  => 18,
                _                 => 14
            };
        }
    }
}

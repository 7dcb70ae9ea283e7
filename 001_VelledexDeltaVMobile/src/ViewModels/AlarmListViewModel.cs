/*
 * Loads one alarm list from the data service, turns each returned entity into an AlarmViewModel,
 * and shows the subset picked by an Annunciated/Suppressed switch and a search box.
 * LoadPageCommandHook runs the first load and leaves the page when nothing usable comes back;
 * after that, polling replaces the alarms through UpdateUiAfterPolling. AllAlarms keeps every
 * converted alarm, and RunFilter rebuilds FilteredAlarms from it after each search change, switch
 * change, load and poll. The switch options and the header are tied together by label text: the
 * filter and the header test whether the selected label contains "Annunciated" or "Suppressed", so
 * the count suffixes added to the labels must keep those words.
 */
using System;
using System.Collections.Generic;
using Velledex.DeltaVMobile.Infrastructure;
using Velledex.DeltaVMobile.Utilities;
using Splat;
using System.Threading.Tasks;
using ReactiveUI;
using System.Reactive;
using System.Reactive.Linq;
using MvvmHelpers;
using System.Linq;
using Velledex.DeltaVMobile.Extensions;
using Microsoft.Extensions.Options;
using Velledex.DeltaVMobile.Custom;
using System.Collections.Specialized;
using System.Collections.Concurrent;
using System.Threading;

namespace Velledex.DeltaVMobile.ViewModels
{
    [DefaultRegistration]
    public class AlarmListViewModel : BasePollingViewModel
    {
        private AlarmViewModelComparer _alarmComparer;
        private string _searchText;
        private int _alarmListId;
        private string _lblOneNum;
        private string _lblOneText;
        private string _lblTwoNum;
        private string _lblTwoText;
        private string _pageTitle;
        private bool isShelvedAlarm;

        private DateTime? _claimedTimestamp = null;
        private string _claimedTimestampDisplay;

        /// <summary>
        /// Kept as fields so each load or poll can rewrite their labels with fresh counts; both
        /// options share the one filter built in SetupSwitch.
        /// </summary>
        private CustomSwitchOption<AlarmViewModel> _annunciated;
        private CustomSwitchOption<AlarmViewModel> _suppressed;

        private string _originalOverlay;

        /// <summary>
        /// Hold the label text built by ConvertToAlarmViewModels until a caller copies it onto the
        /// switch options.
        /// </summary>
        private string _annunciatedLabel;
        private string _suppressedLabel;
        public AlarmsHelper AlarmsHelper { get; set; }
        public CustomSwitchViewModel<AlarmViewModel> SwitchViewModel { get; set; } 
        /// <summary>
        /// Every alarm from the latest load or poll; it is cleared and refilled, never filtered in
        /// place.
        /// </summary>
        public List<AlarmViewModel> AllAlarms { get; set; }
        /// <summary>
        /// What the page shows: the alarms from AllAlarms that pass both the switch and the search,
        /// rebuilt as a whole by RunFilter.
        /// </summary>
        public ObservableRangeCollection<AlarmViewModel> FilteredAlarms { get; set; }
        public IDataFactory DataFactory { get; private set; }

        public AlarmListViewModel() 
        {
            AlarmsHelper = new AlarmsHelper();
            AllAlarms = new List<AlarmViewModel>();
            FilteredAlarms = new ObservableRangeCollection<AlarmViewModel>();
            DataFactory = Locator.Current.GetService<IDataFactory>();
            DataService = Locator.Current.GetService<IDataFactory>().GetDataService();
            _alarmComparer = new AlarmViewModelComparer();

            // SetupSwitch must run before SetupFiltering, because the filter lambda and the switch
            // handler dereference SwitchViewModel, which stays null until SetupSwitch assigns it.
            SetupSwitch();
            StartTimer();
            SetupFiltering();
        }

        private void SetupSwitch()
        {
            // One filter serves both options. It ignores which option owns it and checks the
            // currently selected label, so an alarm passes only when its AlarmType matches the
            // word in that label. With "Suppressed (3)" selected, an alarm of type "Suppressed"
            // passes and one of type "Annunciated" does not; any other AlarmType never passes.
            Func<AlarmViewModel, bool> filter = (avm) =>
            {
                if (SwitchViewModel.SelectedSwitchOption.Label.Contains("Annunciated") && avm.AlarmType == "Annunciated")
                {
                    return true;
                }
                else if (SwitchViewModel.SelectedSwitchOption.Label.Contains("Suppressed") && avm.AlarmType == "Suppressed")
                {
                    return true;
                }

                return false;
            };

            _annunciated = new CustomSwitchOption<AlarmViewModel>()
            {
                Label = "Annunciated",
                Filter = filter
            };

            _suppressed = new CustomSwitchOption<AlarmViewModel>()
            {
                Label = "Suppressed",
                Filter = filter
            };

            SwitchViewModel = new CustomSwitchViewModel<AlarmViewModel>(new[]
            {
                _annunciated,
                _suppressed
            })
            {
                // Annunciated is selected at start, so the first filtered list and header show
                // annunciated alarms.
                SelectedSwitchOption = _annunciated
            };
        }

        public void SetupFiltering()
        {
            // Wrapping RunFilter in a command lets the search pipeline invoke it and sends its
            // failures through ThrownExceptions.
            FilterButtonPressedCommand = ReactiveCommand.CreateFromTask(async () =>
            {
                await RunFilter();
            });

            FilterButtonPressedCommand
                 .ThrownExceptions
                 .Subscribe((Exception exception) => ReactiveCommandExceptionHandler(exception, nameof(FilterButtonPressedCommand)));

            // Each change of SearchText restarts a half-second wait, and the command runs only
            // after 0.5 s with no further change, so typing "fic" quickly filters once, not three
            // times.
            this.WhenAnyValue(x => x.SearchText)
                 .Throttle(TimeSpan.FromSeconds(0.5))
                 .Select(x => Unit.Default)
                 .InvokeCommand(FilterButtonPressedCommand);

            // The interaction is static on the generic switch type, so every list view model that
            // is created registers a handler here; the handler refilters and answers the
            // interaction with true.
            CustomSwitchViewModel<AlarmViewModel>.CustomSwitchItemChanged.RegisterHandler(async interaction =>
            {
                await RunFilter();
                interaction.SetOutput(true);
            });
        }

        public override async Task LoadPageCommandHook()
        {
            // Cleared first so a reload does not append to alarms from an earlier load.
            AllAlarms.Clear();

            if (await LoadData())
            {
                await RunFilter();
                SetAlarmListHeader();
            }
            else
            {
                // When the list cannot be loaded or has no properties, the page is popped instead
                // of showing an empty list.
                var navService = Locator.Current.GetService<INavigationService<ReactiveObject>>();

                await navService.PopAsync();
            }
        }

        private async Task<bool> LoadData()
        {
            var success = false;
            var alarmList = await DataService.GetAlarmList(AlarmListId);

            // Success needs a non-null result with at least one top-level property; a list with
            // properties but no entities still counts, and it gives an empty AllAlarms and labels
            // ending in "(0)".
            if (alarmList != null && alarmList.Properties.Count > 0)
            {
                SetupPageData(alarmList);

                AllAlarms.AddRange(ConvertToAlarmViewModels(alarmList));

                // Must come after ConvertToAlarmViewModels, which computes these label fields as a
                // side effect.
                _annunciated.Label = _annunciatedLabel;
                _suppressed.Label = _suppressedLabel;

                success = true;
            }

            return success;
        }

        private void SetupPageData(ApiData alarmList)
        {
            PageTitle = alarmList.Properties.GetStringValueByPropertyName("name");
        }

        private void SetAlarmListHeader()
        {
            // Counts come from FilteredAlarms, so they reflect the search as well as the switch:
            // with three annunciated alarms shown, two of them active, LblOneNum is "2" and
            // LblTwoNum is "1".
            if (SwitchViewModel.SelectedSwitchOption.Label.Contains("Annunciated"))
            {
                LblOneNum = FilteredAlarms.Count(x => x.IsActive).ToString();
                LblOneText = "active";
                LblTwoNum = FilteredAlarms.Count(x => !x.IsActive).ToString();
                LblTwoText = "inactive";
            }
            else if (SwitchViewModel.SelectedSwitchOption.Label.Contains("Suppressed"))
            {
                // A null IsShelved or IsOutOfService counts as false; an alarm that is both
                // shelved and out of service is counted in both numbers, so the two need not add
                // up to the list size.
                LblOneNum = FilteredAlarms.Count(x => x.IsShelved ?? false).ToString();
                LblOneText = "shelved";
                LblTwoNum = FilteredAlarms.Count(x => x.IsOutOfService ?? false).ToString();
                LblTwoText = "OOS";
            }
        }

        /// <summary>
        /// Besides building view models, this sets _annunciatedLabel, _suppressedLabel and
        /// OriginalOverlay as side effects, which callers also depend on.
        /// </summary>
        private IEnumerable<AlarmViewModel> ConvertToAlarmViewModels(ApiData alarmList)
        {
            var items = new List<AlarmViewModel>();
            // Numbers each alarm's ListTitle from 1 in entity order, giving "ListItem 1",
            // "ListItem 2" and so on.
            int listTitleCount = 1;
            var annunciatedCount = 0;
            var suppressedCount = 0;
            var annunciatedLabel = string.Empty;
            var suppressedLabel = string.Empty;

            foreach (var entity in alarmList.Entities)
            {
                var properties = entity.Properties;
                // The id entry must exist and convert to an int; AlarmType is the second entry of
                // the entity's Class list, so each entity needs at least two classes.
                var alarm = new AlarmViewModel()
                {
                    Id = Convert.ToInt32(properties["id"]),
                    Priority = properties.GetStringValueByPropertyName("priority"),
                    State = properties.GetStringValueByPropertyName("state"),
                    Icon = properties.GetStringValueByPropertyName("icon"),
                    IconColor = properties.GetStringValueByPropertyName("color"),
                    ModuleName = properties.GetStringValueByPropertyName("moduleDescription"),
                    ModuleTagName = properties.GetStringValueByPropertyName("moduleTagName"),
                    PrimaryAlarm = properties.GetStringValueByPropertyName("primaryAlarm"),
                    Timer = AlarmsHelper.GetTimer(properties),
                    TimeIn = AlarmsHelper.GetTimeIn(properties),
                    TimestampsAvailable = CheckForTimestamps(properties),
                    AlarmType = entity.Class[1],
                    IsShelved = ConvertNullableBool(properties, "isShelved"),
                    IsOutOfService = ConvertNullableBool(properties, "isOutOfService"),
                };

                // priorityInt is read only for version 3 and later; before that, PriorityInt stays
                // 0.
                if (Config.Version >= 3d)
                {
                    alarm.PriorityInt = Convert.ToInt32(properties["priorityInt"]);
                }

                alarm.ListTitle = "ListItem " + (listTitleCount++).ToString();

                // && binds tighter than ||, so this is true when claimedBy is blank on version 2
                // or later, and on version 1 whatever claimedBy holds. On version 2 with a
                // non-blank claimedBy it is false, and on version 1.5 it is false in every case.
                var isClaimed = string.IsNullOrWhiteSpace(properties.GetStringValueByPropertyName("claimedBy")) && Config.Version >= 2d || Config.Version == 1d;
                alarm.FunctionalClassification = properties.GetStringValueByPropertyName("funcClassification");

                // Alarms of any other type are counted in neither label.
                if (alarm.AlarmType == "Annunciated")
                {
                    annunciatedCount++;
                }
                else if (alarm.AlarmType == "Suppressed")
                {
                    suppressedCount++;
                }

                // Alarms whose id converts to 0 get the extra text "no details".
                if (alarm.Id == 0)
                {
                    alarm.ExtraInfo = "no details";
                }

                // AlarmOrModuleDescription falls back to the module name when alarmDescription is
                // absent or empty.
                if (properties.ContainsKey("alarmDescription"))
                {
                    alarm.AlarmDescription = properties.GetStringValueByPropertyName("alarmDescription");
                    
                    if (string.IsNullOrEmpty(alarm.AlarmDescription))
                    {
                        alarm.AlarmOrModuleDescription = alarm.ModuleName;
                    }
                    else
                    {
                        alarm.AlarmOrModuleDescription = alarm.AlarmDescription;
                    }
                }
                else
                {
                    alarm.AlarmOrModuleDescription = alarm.ModuleName;
                }

                // If either shelving key exists, isOutOfService being true gives a bell overlay
                // and otherwise a clock; if neither key exists, the alarm keeps its overlay. In
                // each case the claim variant is used when isClaimed is false, so an alarm that is
                // shelved, not out of service and not claimed gets "claimClock_overlay.png".
                if (properties.ContainsKey("isShelved") || properties.ContainsKey("isOutOfService"))
                {
                    if (properties.GetValueByPropertyName<bool>("isOutOfService"))
                    {
                        if (isClaimed)
                        {
                            alarm.OverlayPath = "bell_overlay.png";
                        }
                        else
                        {
                            // OriginalOverlay is a single property of this list, not of the alarm,
                            // so after the loop it holds the value from the last alarm that
                            // reached one of these assignments.
                            OriginalOverlay = alarm.OverlayPath;
                            alarm.OverlayPath = "claimBell_overlay.png";
                        }
                    }
                    else
                    {
                        if (isClaimed)
                        {
                            alarm.OverlayPath = "clock_overlay.png";
                        }
                        else
                        {
                            OriginalOverlay = alarm.OverlayPath;
                            alarm.OverlayPath = "claimClock_overlay.png";
                        }
                    }
                }
                else
                {
                    if (isClaimed)
                    {
                        OriginalOverlay = alarm.OverlayPath;
                    }
                    else
                    {
                        OriginalOverlay = alarm.OverlayPath;
                        alarm.OverlayPath = "claim_overlay.png";
                    }
                }

                // Inactive alarms draw their important text in the same color as their regular
                // text.
                alarm.ImportantTextColor = Xamarin.Forms.Color.FromHex("#5C5B5C");
                alarm.RegularTextColor = Xamarin.Forms.Color.FromHex("#B7B7B7");

                if (!alarm.IsActive)
                {
                    alarm.ImportantTextColor = Xamarin.Forms.Color.FromHex("#B7B7B7");
                }
                
                items.Add(alarm);
            }

            // Counts above 99 are capped in the label: 150 annunciated alarms give "Annunciated
            // (99+)", and 7 give "Annunciated (7)". Either way the label keeps the word the switch
            // filter looks for.
            annunciatedLabel = annunciatedCount.ToString();
            if (annunciatedCount > 99)
            {
                annunciatedLabel = "99+";
            }

            _annunciatedLabel = "Annunciated (" + annunciatedLabel + ")";

            suppressedLabel = suppressedCount.ToString();
            if (suppressedCount > 99)
            {
                suppressedLabel = "99+";
            }

            _suppressedLabel = "Suppressed (" + suppressedLabel + ")";

            return items;
        }

        private static bool CheckForTimestamps(IDictionary<string, object> dict)
        {
            // True when either timestamp key is present with a non-null value.
            return dict.ContainsKeyAndValueIsNotNull("annunciatedTimestamp") || dict.ContainsKeyAndValueIsNotNull("suppressedTimestamp");
        }

        private bool? ConvertNullableBool(IDictionary<string, object> dict, string key)
        {
            // Returns null when the key is absent; a key that is present with a null value
            // converts to false, and a value Convert cannot read as a boolean throws.
            if (dict.ContainsKey(key))
            {
                return Convert.ToBoolean(dict[key]);
            }

            return null;
        }

        private async Task RunFilter()
        {  
            // The filter runs on the main thread, where the list view reads FilteredAlarms and its
            // change events.
            await Xamarin.Forms.Device.InvokeOnMainThreadAsync(() =>
                {
                    if (string.IsNullOrWhiteSpace(SearchText))
                    {
                        FilteredAlarms.Clear();

                        // Both branches sort descending by the comparer. Search fields must not be
                        // null, or Contains throws.
                        FilteredAlarms.AddRange(AllAlarms.Where(x => 
                            SwitchViewModel.SelectedSwitchOption.Filter(x)).OrderByDescending(x => x, _alarmComparer), NotifyCollectionChangedAction.Add);
                    }
                    else
                    {
                        FilteredAlarms.Clear();

                        FilteredAlarms.AddRange(AllAlarms.Where(x => 
                            (x.ModuleTagName.Contains(SearchText, StringComparison.OrdinalIgnoreCase)
                                || x.AlarmOrModuleDescription.Contains(SearchText, StringComparison.OrdinalIgnoreCase)
                                || x.PrimaryAlarm.Contains(SearchText, StringComparison.OrdinalIgnoreCase)
                                || x.FunctionalClassification.Contains(SearchText, StringComparison.OrdinalIgnoreCase))
                                && SwitchViewModel.SelectedSwitchOption.Filter(x)).OrderByDescending(x => x, _alarmComparer).ToList(), NotifyCollectionChangedAction.Add);
                    }
                });

            // Runs after the main-thread update has finished, so the counts read the rebuilt
            // FilteredAlarms.
            SetAlarmListHeader();
        }

        /// <summary>
        /// Left empty, so polled alarm data passes no extra checks here.
        /// </summary>
        protected override void CheckDataQuality(ApiData data)
        {
        }

        protected override void UpdateUiAfterPolling(ApiData data)
        {
            // This runs before AllAlarms is replaced, so it counts the previous filtered list; the
            // RunFilter call below sets the header again from the new data.
            SetAlarmListHeader();
            
            // Polling replaces the alarms and the tab labels, then filters the list again, which
            // also sets the header.
            AllAlarms.Clear();
            AllAlarms.AddRange(ConvertToAlarmViewModels(data));
            _annunciated.Label = _annunciatedLabel;
            _suppressed.Label = _suppressedLabel;
            // Not awaited, so this method returns before the main-thread filter finishes.
            _ = RunFilter();
        }

        protected override Task<ApiData> GetResourcesFromApi()
        {
            // Polls the same list the page loaded, selected by AlarmListId.
            return DataService.GetAlarmList(AlarmListId);
        }

        #region Reactive

        public string SearchText
        {
            get { return _searchText; }
            set { this.RaiseAndSetIfChanged(ref _searchText, value); }
        }

        public ReactiveCommand<Unit, Unit> FilterButtonPressedCommand { get; set;}

        public IDataService DataService { get; set; }

        /// <summary>
        /// Must be set before the page loads, because LoadData and polling request the list by this
        /// id.
        /// </summary>
        public int AlarmListId
        {
            get { return _alarmListId; }
            set { this.RaiseAndSetIfChanged(ref _alarmListId, value); }
        }
        public string LblOneNum
        {
            get { return _lblOneNum; }
            set { this.RaiseAndSetIfChanged(ref _lblOneNum, value); }
        }

        public string LblOneText
        {
            get { return _lblOneText; }
            set { this.RaiseAndSetIfChanged(ref _lblOneText, value); }
        }

        public string LblTwoNum
        {
            get { return _lblTwoNum; }
            set { this.RaiseAndSetIfChanged(ref _lblTwoNum, value); }
        }

        public string LblTwoText
        {
            get { return _lblTwoText; }
            set { this.RaiseAndSetIfChanged(ref _lblTwoText, value); }
        }

        public string PageTitle { get => _pageTitle; set => this.RaiseAndSetIfChanged(ref _pageTitle, value); }

        public DateTime? ClaimedTimestamp { get => _claimedTimestamp; set => this.RaiseAndSetIfChanged(ref _claimedTimestamp, value); }
        public string ClaimedTimestampDisplay { get => _claimedTimestampDisplay; set => this.RaiseAndSetIfChanged(ref _claimedTimestampDisplay, value); }
        public string OriginalOverlay { get => _originalOverlay; set => this.RaiseAndSetIfChanged(ref _originalOverlay, value); }
        #endregion
    }
}

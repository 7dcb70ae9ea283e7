/*
 * Drives the watch list page: it fetches one watch list, turns each entity into a
 * WatchItemViewModel, shows the rows matching the search text and refreshes them on each poll.
 * LoadPageCommandHook fills AllParameterViewModels through LoadData and GetParameterViewModels,
 * filters that list into FilteredParameterViewModels, then starts the timer. For a poll,
 * GetResourcesFromApi fetches changes since LastPollingTime together with the claimed-notification
 * map. UpdateUiAfterPolling then pushes the fresh values into the existing rows. Both lists share
 * the same row instances, and ApiDataExtensions builds the claimed map from per-parameter and
 * per-notification requests.
 */
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using Velledex.DeltaVMobile.Extensions;
using Velledex.DeltaVMobile.Infrastructure;
using Velledex.DeltaVMobile.Utilities;
using ReactiveUI;
using Realms;
using Splat;
using System;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using System.Timers;
using MvvmHelpers;
using System.Linq;

namespace Velledex.DeltaVMobile.ViewModels.WatchListPage
{
    [DefaultRegistration]
    public class WatchListPageViewModel : BasePollingViewModel
    {
        /// <summary>
        /// Services come from Splat's locator. SetupFiltering runs last because its search pipeline
        /// refilters into the collections created just above.
        /// </summary>
        public WatchListPageViewModel()
        {
            ShowLoading = true;
            AllParameterViewModels = new List<WatchItemViewModel>();
            FilteredParameterViewModels = new ObservableRangeCollection<WatchItemViewModel>();
            DataFactory = Splat.Locator.Current.GetService<IDataFactory>();
            DataService = DataFactory.GetDataService();
            // Demo mode is read once; when it is on, polls leave each trend tail as it was first
            // loaded.
            _demoMode = Splat.Locator.Current.GetService<Config>().IsInDemoMode;
            SetupFiltering();
        }

        public override async Task LoadPageCommandHook()
        {
            // Cleared first so that loading again does not duplicate rows.
            AllParameterViewModels.Clear();

            // populate parameter view models
            bool dataLoaded = await LoadData();
            // Polling starts only after a successful load. A missing or empty watch list pops this
            // page off the navigation stack instead.
            if (dataLoaded)
            {
                FilterParameters();
                StartTimer();
            }
            else
            {
                await Splat.Locator.Current.GetService<INavigationService<ReactiveObject>>().PopAsync();
            }
        }

        private async Task<bool> LoadData()
        {
            bool success = false;

            // The first request passes only the id; later polls in GetResourcesFromApi also pass
            // LastPollingTime.
            var watchList = await DataService.GetWatchList(WatchListId);
            // A null result, or one with no properties, counts as a failed load.
            if (watchList != null && watchList.Properties.Count > 0)
            {
                SetupPageData(watchList);
                LastPollingTime = DateTime.Now; // Set last polling time to now so we know what the last polling occurred at

                var parameterViewModels = GetParameterViewModels(watchList);
                AllParameterViewModels.AddRange(parameterViewModels);

                success = true;
            }

            return success;
        }

        private void SetupPageData(ApiData watchlist)
        {
            PageTitle = watchlist.Properties.GetStringValueByPropertyName("name");
        }

        private List<WatchItemViewModel> GetParameterViewModels(ApiData watchlist)
        {
            List<WatchItemViewModel> parameterViewModels = new List<WatchItemViewModel>();

            // ListTitle numbers start at 1 on every call, so a poll numbers its fresh rows again.
            // UpdateProperties does not copy ListTitle, so rows on screen keep their first
            // numbers.
            var i = 1;
            foreach (var entity in watchlist.Entities)
            {
                var properties = entity.Properties;
                bool hasActiveAlarm = properties.GetValueByPropertyName<bool>("hasActiveAlarm");
                bool hasActiveCustomNotif = properties.GetValueByPropertyName<bool>("hasActiveCustomNotification");
                string decimalPoint = properties.GetStringValueByPropertyName("decimalPoint");
                int parameterId = properties.GetValueByPropertyName<int>("id");

                // Value is formatted by ChartFormattingHelper from the raw value, the entity's
                // decimalPoint and Config.Version.
                var parameterViewModel = new WatchItemViewModel()
                {
                    ParameterId = parameterId,
                    FriendlyName = properties.GetStringValueByPropertyName("name"),
                    TagId = properties.GetStringValueByPropertyName("tagName"),
                    Value = ChartFormattingHelper.Convert(properties.GetStringValueByPropertyName("value"),decimalPoint, Config.Version),
                    Unit = properties.GetStringValueByPropertyName("units"),
                    HasActiveAlarm = hasActiveAlarm,
                    HasActiveCustomNotification = hasActiveCustomNotif,
                    AlarmIcon = properties.GetStringValueByPropertyName("alarmIcon"),
                    AlarmState = properties.GetStringValueByPropertyName("alarmState")
                };

                parameterViewModel.TextColorFriendlyName = hasActiveAlarm ? "#E00000" : "#919191"; // grey:919191 red:E00000
                parameterViewModel.TextColorValueStyle = hasActiveAlarm ? "#E00000" : "#919191"; // grey:919191 red:E00000
                parameterViewModel.ChartStrokeColor = hasActiveAlarm ? "#E00000" : "#0f4b89"; 

                // The claim overlay and flag appear only when notifClaimed holds this id with
                // true. Before the first poll the map is null, so freshly loaded rows show
                // neither.
                parameterViewModel.OverlayPath = notifClaimed != null && notifClaimed.ContainsKey(parameterId) && notifClaimed[parameterId] ? "claim_overlay.png" : "";
                parameterViewModel.NotificationFlag = notifClaimed != null && notifClaimed.ContainsKey(parameterId) && notifClaimed[parameterId] ? "cn_flag.png" : "";

                // For track data by automation test
                parameterViewModel.ListTitle = "ListItem " + i++;

                // The parameters value is turned back into text and parsed as a JSON array. Each
                // element yields one path pair that the search uses.
                if (properties.ContainsKeyAndValueIsNotNull("parameters"))
                {
                    var json = JArray.Parse(properties["parameters"].ToString());
                    foreach (var prop in json.Children())
                    {
                        parameterViewModel.Parameters.Add(
                            new WatchListItemParameterViewModel()
                            {
                                Path = prop.GetStringValueByPropertyName("path"),
                                HierarchyPath = prop.GetStringValueByPropertyName("hierarchyPath")
                            });
                    }
                }

                // Icon priority: an active alarm uses AlarmIconPath even when it is empty, then a
                // custom notification uses the flag, then any non-blank alarm icon, and last the
                // image for the status text.
                if (hasActiveAlarm) // Alarm
                {
                    // Set alert icon
                    parameterViewModel.IconPath = parameterViewModel.AlarmIconPath;
                }
                else if (hasActiveCustomNotif) // Custom notification
                {
                    parameterViewModel.IconPath = "cn_flag";
                }
                else if(!string.IsNullOrWhiteSpace(parameterViewModel.AlarmIconPath))
                {
                    parameterViewModel.IconPath = parameterViewModel.AlarmIconPath;
                }
                else // Show Status
                {
                    parameterViewModel.IconPath = ParameterStatus.FromDisplayName(properties.GetStringValueByPropertyName("status"))
                                    .GetImageName();
                }

                SetNameTruncationAndUnitVisibility(parameterViewModel);
                // The trendTail key must be present (the indexer throws without it); a null or
                // non-array value gives null, which ConvertTrendTail skips.
                var jsonTrendTails = properties["trendTail"] as JArray;
                ConvertTrendTail(parameterViewModel.TrendTail, jsonTrendTails);
                parameterViewModels.Add(parameterViewModel);
            }

            return parameterViewModels;
        }

        /// <summary>
        /// A row without a unit gets multi-line name truncation; a row with a unit sets ShowUnit
        /// instead.
        /// </summary>
        private void SetNameTruncationAndUnitVisibility(WatchItemViewModel parameterViewModel)
        {
            var mlTruncation = string.IsNullOrEmpty(parameterViewModel.Unit);
            parameterViewModel.MultiLineTruncationEnabled = mlTruncation;
            parameterViewModel.ShowUnit = !mlTruncation;
        }

        private void ConvertTrendTail(ObservableRangeCollection<TrendViewModel> trendTail, JArray jsonTrendTails)
        {
            // A missing or non-array trendTail leaves the row with an empty tail, which gives it a
            // GridLength of 0.
            if (jsonTrendTails == null)
                return;

            var trendTails = new List<TrendViewModel>();
            foreach (var prop in jsonTrendTails.Children())
            {
                // Values are parsed with en-US rules and NumberStyles.Any, so "1,234.5" reads as
                // 1234.5 whatever the device culture. Text that does not parse becomes NaN instead
                // of dropping the point.
                if(!double.TryParse(prop.GetStringValueByPropertyName("value"),
                                         System.Globalization.NumberStyles.Any,
                                         System.Globalization.CultureInfo.GetCultureInfo("en-US"),
                                         out double value))
                    value = double.NaN;

                var trend = new TrendViewModel()
                {
                    Value = value,
                    Timestamp = prop.GetUtcTimeStampByPropertyName("timestamp")
                };
                trendTails.Add(trend);
            }

            // Sorted by timestamp, then appended to the row's collection, which is still empty
            // when called from GetParameterViewModels.
            trendTails = trendTails.OrderBy(x => x.Timestamp).ToList();
            trendTail.AddRange(trendTails);
        }

        #region Filtering

        private void SetupFiltering()
        {
            // Each run of the command refilters the whole list from AllParameterViewModels.
            FilterButtonPressedCommand =
                ReactiveCommand.Create(FilterParameters);

            // Errors raised by the command are passed to ReactiveCommandExceptionHandler along
            // with the command's name.
            FilterButtonPressedCommand.ThrownExceptions.Subscribe(exception => ReactiveCommandExceptionHandler(exception, nameof(FilterButtonPressedCommand)));

            // A search runs 500 ms after typing stops, so each keystroke does not refilter, and on
            // the main thread, where the list view reads FilteredParameterViewModels.
            this.WhenAnyValue(x => x.ParameterSearchText)
                .Throttle(TimeSpan.FromSeconds(500 * 0.001))
                .ObserveOn(RxApp.MainThreadScheduler)
                .Select(x => System.Reactive.Unit.Default)
                .InvokeCommand(FilterButtonPressedCommand);
        }

        public void FilterParameters()
        {
            // A blank or whitespace search shows every row.
            if (string.IsNullOrWhiteSpace(ParameterSearchText))
            {
                FilteredParameterViewModels.ReplaceRange(AllParameterViewModels);
                return;
            }
            // Otherwise a row stays when the text appears, ignoring case, in its name, its tag, or
            // any parameter's path or hierarchy path; for example "ab" matches a tag "xAbc".
            // ReplaceRange swaps the whole visible list in one update.
            FilteredParameterViewModels.ReplaceRange(AllParameterViewModels.Where(x =>
                x.FriendlyName.Contains(ParameterSearchText, StringComparison.OrdinalIgnoreCase) ||
                x.TagId.Contains(ParameterSearchText, StringComparison.OrdinalIgnoreCase) ||
                x.Parameters.Any(parameter =>
                    parameter.Path.Contains(ParameterSearchText, StringComparison.OrdinalIgnoreCase) ||
                    parameter.HierarchyPath.Contains(ParameterSearchText, StringComparison.OrdinalIgnoreCase))
                ).ToList());
        }

        /// <summary>
        /// Goes backwards so that Remove does not shift rows that have not been checked yet. Every
        /// row is updated, shown or hidden by the search; rows missing from the poll are removed
        /// from both lists, but new rows are never added here.
        /// </summary>
        private void UpdateFilteredCollection(ApiData data)
        {
            // These fresh rows only supply values to copy; none of them is added to either list.
            List<WatchItemViewModel> updatedParameterViewModels = GetParameterViewModels(data);

            for (int i = AllParameterViewModels.Count - 1; i >= 0; i--)
            {
                var existingItem = AllParameterViewModels[i];
                // Rows are matched by ParameterId. If ids repeat, the first fresh row with that id
                // is used.
                var updatedViewModel = updatedParameterViewModels.FirstOrDefault(u => u.ParameterId == existingItem.ParameterId);
                if (updatedViewModel == null)
                {
                    AllParameterViewModels.Remove(existingItem);
                    FilteredParameterViewModels.Remove(existingItem);
                }
                else
                {
                    // The claim state comes from notifClaimed, which GetResourcesFromApi filled
                    // for this poll.
                    existingItem.UpdateProperties(updatedViewModel, notifClaimed != null && notifClaimed.ContainsKey(existingItem.ParameterId) && notifClaimed[existingItem.ParameterId]);
                    // Demo mode keeps the trend tails from the first load.
                    if (!_demoMode)
                    {
                        existingItem.UpdateTrendTail(updatedViewModel);
                    }
                }
            }
        }

        #endregion

        protected override void CheckDataQuality(ApiData data)
        {
        }

        protected override void UpdateUiAfterPolling(ApiData data)
        {
            // A null response, or one without properties, only turns on the connection error
            // banner. Rows and LastPollingTime stay as they were, so the next poll asks from the
            // same point again.
            if (data == null || data.Properties.Count <= 0)
            {
                ToggleConnectionErrorBanner(true);
            }
            else
            {
                LastPollingTime = DateTime.Now; // Set last polling time to now so we know what the last polling occurred at

                UpdateFilteredCollection(data);

                ToggleConnectionErrorBanner(false);
            }
        }

        protected override async Task<ApiData> GetResourcesFromApi()
        {
            //update Parameters lists
            ApiData apiData = await DataService.GetWatchList(WatchListId, LastPollingTime);
            // Claimed states are fetched only when the poll returned data; otherwise notifClaimed
            // keeps the map from the previous poll.
            if (apiData != null)
                notifClaimed = await apiData.GetClaimedNotif();
            return apiData;
        }

        #region Properties

        public IDataFactory DataFactory { get; set; }

        private string _watchListId;

        /// <summary>
        /// Passed to every GetWatchList request, both on load and on each poll.
        /// </summary>
        public string WatchListId
        {
            get { return _watchListId; }
            set { this.RaiseAndSetIfChanged(ref _watchListId, value); }
        }

        public IDataService DataService { get; set; }

        /// <summary>
        /// Command to filter the view on changes
        /// </summary>
        private ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> _filterButtonPressedCommand;

        /// <summary>
        /// Set only by SetupFiltering; it also runs from throttled changes to the search text.
        /// </summary>
        public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> FilterButtonPressedCommand
        {
            get => _filterButtonPressedCommand;
            private set => this.RaiseAndSetIfChanged(ref _filterButtonPressedCommand, value);
        }

        #region collections

        private List<WatchItemViewModel> _allParameterViewModels;
        private readonly bool _demoMode;
        /// <summary>
        /// Maps a parameter id to whether any of its active custom notifications is claimed. It is
        /// null until the first poll that returns data and is replaced whole on each such poll.
        /// </summary>
        private Dictionary<int, bool> notifClaimed;

        /// <summary>
        /// The master list of rows. FilterParameters rebuilds the visible list from it, and polling
        /// updates its items in place.
        /// </summary>
        public List<WatchItemViewModel> AllParameterViewModels
        {
            get => _allParameterViewModels;
            set => this.RaiseAndSetIfChanged(ref _allParameterViewModels, value);
        }

        private string _parameterSearchText;

        /// <summary>
        /// Each change triggers a refilter 500 ms after the last edit, through the pipeline in
        /// SetupFiltering.
        /// </summary>
        public string ParameterSearchText
        {
            get => _parameterSearchText;
            set => this.RaiseAndSetIfChanged(ref _parameterSearchText, value);
        }

        private ObservableRangeCollection<WatchItemViewModel> _filteredParameterViewModels;

        /// <summary>
        /// The collection the page shows. It holds the same row instances as
        /// AllParameterViewModels, so in-place updates appear in both.
        /// </summary>
        public ObservableRangeCollection<WatchItemViewModel> FilteredParameterViewModels
        {
            get => _filteredParameterViewModels;
            set => this.RaiseAndSetIfChanged(ref _filteredParameterViewModels, value);
        }

        #endregion

        /// <summary>
        /// Contains title at the top of the page that are going to be populated from the API response
        /// </summary>
        private string _pageTitle;

        public string PageTitle
        {
            get => _pageTitle;
            set => this.RaiseAndSetIfChanged(ref _pageTitle, value);
        }
        /// <summary>
        /// Keeps track of what time the last polling occurred at.
        /// </summary>
        private DateTime? LastPollingTime { get; set; }

        #endregion
    }

    public static class ApiDataExtensions
    {
        /// <summary>
        /// Builds the id-to-claimed map the page reads. Below API version 3.0 the map is empty, so
        /// every lookup reads as unclaimed. Otherwise each entity costs one parameter-details
        /// request plus one request per active custom notification until a claimed one is found,
        /// all awaited one after another.
        /// </summary>
        public static async Task<Dictionary<int, bool>> GetClaimedNotif(this ApiData data)
        {
            Dictionary<int, bool> notifClaimed = new Dictionary<int, bool>();
            if (Splat.Locator.Current.GetService<Config>().Version < 3.0)
                return notifClaimed;

            var dataFactory = Splat.Locator.Current.GetService<IDataFactory>();
            var dataService = dataFactory.GetDataService();

            foreach (var entity in data.Entities)
            {
                var properties = entity.Properties;
                var parameterId = properties.GetValueByPropertyName<int>("id");
                var activeCustomNotifications = (await dataService.GetParameterDetails(parameterId, null)).Properties["activeCustomNotifications"] as JArray;
                // A repeated id is reset to false and worked out again, so its last occurrence
                // decides the result.
                if (notifClaimed.ContainsKey(parameterId))
                {
                    notifClaimed[parameterId] = false;
                }
                else
                {
                    notifClaimed.Add(parameterId, false);
                }

                foreach (var notif in activeCustomNotifications)
                {
                    var notifConfigId = Convert.ToInt32(notif.GetStringValueByPropertyName("id"));
                    var customNotifDetails = await dataService.GetCustomNotificationDetails(notifConfigId);
                    var claimedBy = customNotifDetails.Properties.GetStringValueByPropertyName("claimedBy");
                    // A non-empty claimedBy marks the parameter as claimed and skips its remaining
                    // notifications.
                    if (!string.IsNullOrEmpty(claimedBy))
                    {
                        notifClaimed[parameterId] = true;
                        break;
                    }
                }
            }
            return notifClaimed;
        }
    }
}

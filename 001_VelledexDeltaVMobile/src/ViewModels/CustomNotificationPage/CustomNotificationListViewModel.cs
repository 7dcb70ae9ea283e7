/*
 * Lists active custom notifications as watch items, which a search box filters and polling keeps
 * current. LoadPageCommandHook clears AllParameterViewModels and builds one WatchItemViewModel per
 * entity through LoadData and GetParameterViewModels. It then fills FilteredParameterViewModels on
 * the main thread and starts polling only when entities came back. Each poll's GetResourcesFromApi
 * passes LastPollingTime and rebuilds notifClaimed through GetClaimedNotif; UpdateUiAfterPolling
 * then refreshes or removes existing items. Search text changes, throttled to half a second, run
 * the filter command. GetClaimedNotif marks a parameter id as claimed when one of its active
 * custom notifications has a claimedBy value.
 */
using Velledex.DeltaVMobile.Extensions;
using Velledex.DeltaVMobile.Infrastructure;
using Velledex.DeltaVMobile.Utilities;
using Velledex.DeltaVMobile.ViewModels.WatchListPage;
using MvvmHelpers;
using Newtonsoft.Json.Linq;
using ReactiveUI;
using Splat;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;

namespace Velledex.DeltaVMobile.ViewModels.CustomNotificationPage
{
    [DefaultRegistration]
    public class CustomNotificationListViewModel : BasePollingViewModel
    {
        /// <summary>
        /// Maps a parameter id to whether any of its active notifications is claimed. It is null
        /// until the first poll, so items built at page load show no claim overlay.
        /// </summary>
        private Dictionary<int, bool> notifClaimed;
        /// <summary>
        /// Shown subset of AllParameterViewModels, holding the same instances so in-place updates
        /// reach the list view.
        /// </summary>
        private ObservableRangeCollection<WatchItemViewModel> _filteredParameterViewModels;
        /// <summary>
        /// Every item from the last load, whatever the search; filtering and removal both start
        /// from it.
        /// </summary>
        private List<WatchItemViewModel> _allParameterViewModels;
        private string _searchText;
        private string _watchListId;
        /// <summary>
        /// Read once at construction; in demo mode, polls do not refresh trend tails.
        /// </summary>
        private readonly bool _demoMode;

        public CustomNotificationListViewModel()
        {
            ShowLoading = true;
            AllParameterViewModels = new List<WatchItemViewModel>();
            FilteredParameterViewModels = new ObservableRangeCollection<WatchItemViewModel>();
            DataFactory = Locator.Current.GetService<IDataFactory>();
            DataService = DataFactory.GetDataService();
            _demoMode = Locator.Current.GetService<Config>().IsInDemoMode;

            SetupFiltering();
        }

        private void SetupFiltering()
        {
            FilterButtonPressedCommand = ReactiveCommand.CreateFromTask(RunFilter);
            FilterButtonPressedCommand.ThrownExceptions.Subscribe(exception =>
            {
                ReactiveCommandExceptionHandler(exception, nameof(FilterButtonPressedCommand));
            });

            // WhenAnyValue also emits the current SearchText on subscription, so the filter runs
            // once after construction. Throttle waits for half a second of quiet: typing "p",
            // "pu", "pum" quickly gives a single filter run for "pum".
            this.WhenAnyValue(x => x.SearchText)
                .Throttle(TimeSpan.FromSeconds(0.5))
                .Select(x =>
                {
                    return Unit.Default;
                })
                .InvokeCommand(FilterButtonPressedCommand);
        }

        private async Task RunFilter()
        {
            // Filtered on the main thread, where the list view reads FilteredParameterViewModels.
            await Xamarin.Forms.Device.InvokeOnMainThreadAsync(() =>
            {
                FilterParameters();
            });
        }

        /// <summary>
        /// A blank or whitespace search shows every item. Otherwise an item stays when its
        /// FriendlyName, TagId, or any parameter's Path or HierarchyPath contains the text,
        /// ignoring case, so "flow" matches a TagId of "FLOW-101". ReplaceRange swaps the contents
        /// in one operation rather than item by item.
        /// </summary>
        public void FilterParameters()
        {
            if (string.IsNullOrWhiteSpace(SearchText))
            {
                FilteredParameterViewModels.ReplaceRange(AllParameterViewModels);
            }
            else
            {
                FilteredParameterViewModels.ReplaceRange(AllParameterViewModels
                    .Where(x => x.FriendlyName.Contains(SearchText, StringComparison.OrdinalIgnoreCase)
                        || x.TagId.Contains(SearchText, StringComparison.OrdinalIgnoreCase)
                        || x.Parameters.Any(parameter =>
                            parameter.Path.Contains(SearchText, StringComparison.OrdinalIgnoreCase)
                            || parameter.HierarchyPath.Contains(SearchText, StringComparison.OrdinalIgnoreCase))
                    )
                    .ToList()
                );
            }
        }

        public override async Task LoadPageCommandHook()
        {
            // Only the full list is cleared; the shown list keeps its items until FilterParameters
            // replaces them below.
            AllParameterViewModels.Clear();
            ApiData notificationList = await LoadData();
            if (notificationList == null)
            {
                // On a failed load the previously shown items remain and no timer starts.
                ToggleConnectionErrorBanner(true);
                return;
            }

            // An empty list is shown, not treated as an error, but no polling starts for it.
            await Xamarin.Forms.Device.InvokeOnMainThreadAsync(() => {
                FilterParameters();
            });

            if (notificationList.Entities.Count > 0)
            {
                StartTimer();
            }
        }

        /// <summary>
        /// Fetches the whole list by passing null as the since-time. AllParameterViewModels and
        /// LastPollingTime are filled only when entities came back. The raw result, null or empty
        /// included, is returned for the caller to judge.
        /// </summary>
        private async Task<ApiData> LoadData()
        {
            ApiData notificationList = await DataService.GetActiveCustomNotificationList(null);

            if (notificationList != null && notificationList.Entities.Count > 0)
            {
                // The next poll request passes on the client's local time, not server time.
                LastPollingTime = DateTime.Now;
                List<WatchItemViewModel> parameterViewModels = GetParameterViewModels(notificationList);
                AllParameterViewModels.AddRange(parameterViewModels);
            }

            return notificationList;
        }

        protected override void CheckDataQuality(ApiData data)
        {
        }

        /// <summary>
        /// Unlike page load, an empty poll result counts as a connection error and leaves every
        /// item as it was.
        /// </summary>
        protected override void UpdateUiAfterPolling(ApiData data)
        {
            if (data == null || data.Entities.Count <= 0)
            {
                ToggleConnectionErrorBanner(true);
            }
            else
            {
                // Advanced only on a non-empty result, so after an empty or failed poll the next
                // request reuses the earlier time.
                LastPollingTime = DateTime.Now;

                UpdateFilteredCollection(data);

                ToggleConnectionErrorBanner(false);
            }
        }

        /// <summary>
        /// Refreshes every item in place, shown or hidden by the search, and drops any the server no
        /// longer returns from both lists; polled items are never added here.
        /// </summary>
        private void UpdateFilteredCollection(ApiData data)
        {
            List<WatchItemViewModel> updatedParameterViewModels = GetParameterViewModels(data);

            // Walks backwards so removing an item does not shift the indexes still to be visited.
            for (int itemIndex = AllParameterViewModels.Count - 1; itemIndex >= 0; itemIndex--)
            {
                WatchItemViewModel item = AllParameterViewModels[itemIndex];
                // Items pair up by ParameterId; if ids repeat, the first polled item is used.
                WatchItemViewModel match = updatedParameterViewModels.FirstOrDefault(u => u.ParameterId == item.ParameterId);
                if (match == null)
                {
                    AllParameterViewModels.Remove(item);
                    FilteredParameterViewModels.Remove(item);
                }
                else
                {
                    // The claim state for the overlay comes from notifClaimed, which
                    // GetResourcesFromApi rebuilt just before this result; a missing id counts as
                    // unclaimed.
                    item.UpdateProperties(match, notifClaimed != null && notifClaimed.ContainsKey(item.ParameterId) && notifClaimed[item.ParameterId]);
                    if (!_demoMode)
                    {
                        item.UpdateTrendTail(match);
                    }
                }
            }
        }

        /// <summary>
        /// Builds one item per entity in server order, numbering ListTitle from 1, so the third
        /// entity gets "ListItem 3". An active alarm colours name, value and chart #E00000;
        /// otherwise the text is #919191 and the chart #0f4b89. The claim overlay image is set only
        /// for ids that notifClaimed marks true.
        /// </summary>
        private List<WatchItemViewModel> GetParameterViewModels(ApiData notificationList)
        {
            List<WatchItemViewModel> result = new List<WatchItemViewModel>();
            int listItemCount = 1;

            foreach (ApiEntity entity in notificationList.Entities)
            {
                IDictionary<string, object> properties = entity.Properties;
                var decimalPoint = properties.GetStringValueByPropertyName("decimalPoint");
                var hasActiveAlarm = properties.GetValueByPropertyName<bool>("hasActiveAlarm");
                var parameterId = properties.GetValueByPropertyName<int>("id");
                var parameterViewModel = new WatchItemViewModel
                {
                    ParameterId = properties.GetValueByPropertyName<int>("id"),
                    FriendlyName = properties.GetStringValueByPropertyName("name"),
                    TagId = properties.GetStringValueByPropertyName("tagName"),
                    Value = ChartFormattingHelper.Convert(properties.GetStringValueByPropertyName("value"), decimalPoint, Config.Version),
                    Unit = properties.GetStringValueByPropertyName("units"),
                    HasActiveAlarm = hasActiveAlarm,
                    AlarmIcon = properties.GetStringValueByPropertyName("alarmIcon"),
                    AlarmState = properties.GetStringValueByPropertyName("alarmState"),
                    TextColorFriendlyName = hasActiveAlarm ? "#E00000" : "#919191",
                    TextColorValueStyle = hasActiveAlarm ? "#E00000" : "#919191",
                    ChartStrokeColor = hasActiveAlarm ? "#E00000" : "#0f4b89",
                    OverlayPath = (notifClaimed != null && notifClaimed.ContainsKey(parameterId) && notifClaimed[parameterId]) ? "claim_overlay.png" : string.Empty,
                    ListTitle = string.Format("ListItem {0}", listItemCount++)
                };
                // Uses the item's AlarmIconPath when it is not blank; otherwise the icon is the
                // image for the entity's "status" text.
                if (!string.IsNullOrWhiteSpace(parameterViewModel.AlarmIconPath))
                {
                    parameterViewModel.IconPath = parameterViewModel.AlarmIconPath;
                }
                else
                {
                    parameterViewModel.IconPath = ParameterStatus.FromDisplayName(properties.GetStringValueByPropertyName("status")).GetImageName();
                }

                // Only an array value is converted; a null or non-array trendTail leaves the
                // item's trend empty.
                if (properties["trendTail"] is JArray jsonTrendTails)
                {
                    this.ConvertTrendTail(parameterViewModel.TrendTail, jsonTrendTails);
                }

                result.Add(parameterViewModel);
            }

            return result;
        }

        /// <summary>
        /// Parses each point's "value" with double.TryParse using the current culture. Text that
        /// does not parse becomes NaN, so the point is kept with no value. Points are sorted by
        /// timestamp and appended to trendTail with a single AddRange call, keeping anything
        /// already in it.
        /// </summary>
        private void ConvertTrendTail(ObservableRangeCollection<TrendViewModel> trendTail, JArray jsonTrendTails)
        {
            if (jsonTrendTails == null)
            {
                return;
            }

            var trendTails = jsonTrendTails.ToObject<List<IDictionary<string, object>>>();
            List<TrendViewModel> newTrendTail = new List<TrendViewModel>();

            foreach (IDictionary<string, object> trendPoint in trendTails)
            {
                bool result = double.TryParse(trendPoint.GetStringValueByPropertyName("value"), out double value);
                TrendViewModel trend = new TrendViewModel
                {
                    Value = result ? value : double.NaN,
                    Timestamp = Convert.ToDateTime(trendPoint["timestamp"])
                };
                newTrendTail.Add(trend);
            }

            // order for ascending by datetime
            newTrendTail = newTrendTail.OrderBy(x => x.Timestamp).ToList();
            trendTail.AddRange(newTrendTail, System.Collections.Specialized.NotifyCollectionChangedAction.Add);
        }

        /// <summary>
        /// Passes LastPollingTime, which stays null until a load or poll returns entities.
        /// </summary>
        protected override async Task<ApiData> GetResourcesFromApi()
        {
            ApiData apiData = await DataService.GetActiveCustomNotificationList(LastPollingTime);
            // Claim flags come from extra requests made on every poll before the list is returned
            // to the UI; a failed request has no list to look them up for.
            if (apiData != null)
                notifClaimed = await apiData.GetClaimedNotif();

            return apiData;
        }

        private DateTime? LastPollingTime { get; set; }
        public ObservableRangeCollection<WatchItemViewModel> FilteredParameterViewModels
        {
            get => _filteredParameterViewModels;
            set => this.RaiseAndSetIfChanged(ref _filteredParameterViewModels, value);
        }
        public List<WatchItemViewModel> AllParameterViewModels
        {
            get => _allParameterViewModels;
            set => this.RaiseAndSetIfChanged(ref _allParameterViewModels, value);
        }
        public string SearchText
        {
            get { return _searchText; }
            set { this.RaiseAndSetIfChanged(ref _searchText, value); }
        }

        public string WatchListId
        {
            get { return _watchListId; }
            set { this.RaiseAndSetIfChanged(ref _watchListId, value); }
        }

        public IDataService DataService { get; set; }
        public IDataFactory DataFactory { get; set; }
        public ReactiveCommand<Unit, Unit> FilterButtonPressedCommand { get; set; }
    }

    /// <summary>
    /// Extension on ApiData, used by the polling fetch above.
    /// </summary>
    public static class ApiDataExtensions
    {
        /// <summary>
        /// Returns an empty map when Config.Version is below 3, making no requests. Otherwise it
        /// works through the entities one at a time: it fetches the parameter details for each
        /// entity's id, then the details of each active custom notification until one has a
        /// non-empty claimedBy. Example: id 7 with notifications 11 (unclaimed) and 12 (claimed)
        /// costs three requests and maps 7 to true. A parameter with no active notifications maps
        /// to false.
        /// </summary>
        public static async Task<Dictionary<int, bool>> GetClaimedNotif(this ApiData data)
        {
            var notifClaimed = new Dictionary<int, bool>();

            Config config = Locator.Current.GetService<Config>();
            if (config.Version < 3) return notifClaimed;

            IDataFactory dataFactory = Locator.Current.GetService<IDataFactory>();
            IDataService dataService = dataFactory.GetDataService();

            foreach (ApiEntity entity in data.Entities)
            {
                IDictionary<string, object> properties = entity.Properties;
                int id = properties.GetValueByPropertyName<int>("id");
                ApiData parameterData = await dataService.GetParameterDetails(id, null, null);
                JArray notifications = parameterData.Properties["activeCustomNotifications"] as JArray;
                // A repeated id resets its entry to false and is checked again, so the last
                // occurrence decides.
                if (notifClaimed.ContainsKey(id))
                {
                    notifClaimed[id] = false;
                }
                else
                {
                    notifClaimed.Add(id, false);
                }

                foreach (JToken notification in notifications)
                {
                    int notificationId = Convert.ToInt32(notification.GetStringValueByPropertyName("id"));
                    ApiData notificationData = await dataService.GetCustomNotificationDetails(notificationId);
                    string claimedBy = notificationData.Properties.GetStringValueByPropertyName("claimedBy");
                    if (!string.IsNullOrEmpty(claimedBy))
                    {
                        notifClaimed[id] = true;
                        // One claimed notification is enough; the remaining ones are not fetched.
                        break;
                    }
                }
            }
            return notifClaimed;
        }
    }
}

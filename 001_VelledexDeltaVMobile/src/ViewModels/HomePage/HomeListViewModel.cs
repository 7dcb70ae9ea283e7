/*
 * Builds the home screen's watch and alarm lists from the data service and keeps a filtered copy
 * for display. Loading calls HomeLists(false), turns each entity into a watch or alarm entry with
 * icon and overlay paths, and filters them into FilteredListViewModels. It then clears the loading
 * flags, calls HomeLists(true), and applies those entities to the entries already built, matched
 * by id and type. Typed search text, the filter command and the switch's item-changed interaction
 * all run one filter over _allHomeViewModels, combining a case-insensitive search with the
 * selected switch option.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Reactive;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Velledex.DeltaVMobile.Custom;
using Velledex.DeltaVMobile.Extensions;
using Velledex.DeltaVMobile.Infrastructure;
using Velledex.DeltaVMobile.Models;
using Velledex.DeltaVMobile.Utilities;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ReactiveUI;
using Splat;
using Xamarin.Essentials;
using Xamarin.Forms;
using MvvmHelpers;

namespace Velledex.DeltaVMobile.ViewModels.HomePage
{
    [DefaultRegistration]
    public class HomeListViewModel : BaseAppViewModel
    {
        #region Private Variables
        
        private string _searchText;
        
        private ObservableRangeCollection<HomeViewModel> _filteredLists;

        /// <summary>
        /// Master list from the last successful fetch, cleared and refilled in place; the view
        /// binds to FilteredListViewModels, which holds a subset of it.
        /// </summary>
        private readonly List<HomeViewModel> _allHomeViewModels;

        /// <summary>
        /// Serves both as the Class entry that marks a watch list entity and as the ListViewType
        /// stored on its entry; UpdateListProperties relies on the two matching.
        /// </summary>
        private const string Watchlists = "Watch";

        private const string Alarmlists = "Alarm";

        /// <summary>
        /// Maps an alarmState value to the suffix appended to an alarm list's overlay icon name.
        /// </summary>
        private StateAlarmIconResolver _alarmIconResolver;

        #endregion

        #region Properties

        public string SearchText
        {
            get => _searchText;
            set => this.RaiseAndSetIfChanged(ref _searchText, value);
        }

        public ReactiveCommand<Unit, Unit> FilterButtonPressedCommand { get; set; }

        public IDataService DataService { get; set; }

        public CustomSwitchViewModel<HomeViewModel> SwitchViewModel { get; set; }

        public ObservableRangeCollection<HomeViewModel> FilteredListViewModels
        {
            get => _filteredLists;

            set => this.RaiseAndSetIfChanged(ref _filteredLists, value);
        }

        #endregion

        #region Constructors

        public HomeListViewModel()
        {
            _allHomeViewModels = new List<HomeViewModel>();
            FilteredListViewModels = new ObservableRangeCollection<HomeViewModel>();
            DataService = Locator.Current.GetService<IDataFactory>().GetDataService();
            _alarmIconResolver = Locator.Current.GetService<StateAlarmIconResolver>();

            // SetupSwitch must run first: WhenAnyValue emits the current SearchText on
            // subscription, which queues a filter pass that dereferences
            // SwitchViewModel.SelectedSwitchOption.
            SetupSwitch();
            SetupFiltering();
        }

        #endregion
        public void SetupFiltering()
        {
            FilterButtonPressedCommand = ReactiveCommand.CreateFromTask(FilterCommandHandler);
            // Subscribing to ThrownExceptions sends command failures to the base handler instead
            // of ReactiveUI's default exception handler.
            FilterButtonPressedCommand.ThrownExceptions.Subscribe(exception => ReactiveCommandExceptionHandler(exception, nameof(FilterButtonPressedCommand)));

            // Typing is throttled to half a second so the filter runs once per pause rather than
            // on every keystroke, on the main thread, where the lists are rebuilt and shown.
            this.WhenAnyValue(x => x.SearchText)
                .Throttle(TimeSpan.FromSeconds(.5))
                .ObserveOn(RxApp.MainThreadScheduler)
                .Select(x => Unit.Default)
                .InvokeCommand(FilterButtonPressedCommand);
            
            // The interaction is static on CustomSwitchViewModel<HomeViewModel>; this handler
            // reruns the filter when the switch changes, and setting the output to true marks the
            // interaction handled.
            CustomSwitchViewModel<HomeViewModel>.CustomSwitchItemChanged.RegisterHandler(async interaction =>
            {
                await FilterCommandHandler();
                interaction.SetOutput(true);
            });
        }
        
        /// <summary>
        /// Rebuilds FilteredListViewModels in one ReplaceRange call and completes synchronously.
        /// Without search text, an entry is kept if it passes the selected switch option or its
        /// ListViewType is "AllLists". With search text, it must also match, ignoring case, its
        /// name or tag, a watch item's friendly or module name, or an alarm's description, primary
        /// alarm or module tag. For example, "pump" with "Watch Lists" selected keeps a watch list
        /// holding an item named "Feed Pump" but drops an alarm list named "Pump Alarms".
        /// </summary>
        public Task FilterCommandHandler()
        {
            if (string.IsNullOrWhiteSpace(SearchText))
            {
                FilteredListViewModels.ReplaceRange(_allHomeViewModels.Where(x => x.ListViewType == "AllLists"
                                                                                  || SwitchViewModel.SelectedSwitchOption.Filter(x)));
            }
            else
            {
                FilteredListViewModels.ReplaceRange(_allHomeViewModels
                    .Where(x => (x.ListName.Contains(SearchText, StringComparison.OrdinalIgnoreCase) ||
                                 x.ListTagName.Contains(SearchText, StringComparison.OrdinalIgnoreCase) ||
                                 x is WatchListViewModel watchList && watchList.Items.Any(watchItem =>
                                     watchItem.FriendlyName.Contains(SearchText, StringComparison.OrdinalIgnoreCase) ||
                                     watchItem.ModuleName.Contains(SearchText, StringComparison.OrdinalIgnoreCase)) ||
                                 x is AlarmListViewModel alarmList && alarmList.Alarms.Any(alarm =>
                                     alarm.AlarmOrModuleDescription.Contains(SearchText,
                                         StringComparison.OrdinalIgnoreCase) ||
                                     alarm.PrimaryAlarm.Contains(SearchText, StringComparison.OrdinalIgnoreCase) ||
                                     alarm.ModuleTagName.Contains(SearchText, StringComparison.OrdinalIgnoreCase))) &&
                                (x.ListViewType == "AllLists" || SwitchViewModel.SelectedSwitchOption.Filter(x)))
                    .ToList());
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// The first fetch fills and filters the list before the loading flags are cleared, so
        /// entries show while the second fetch is still running.
        /// </summary>
        public override async Task LoadPageCommandHook()
        {
            await FetchHomeLists();
            RunLoad = false;
            ShowLoading = false;
            IsRefreshing = false;

            await FetchHomeListChildrenMetadata();
        }

        /// <summary>
        /// The await resumes on the UI thread, where the master list is rebuilt and filtered.
        /// </summary>
        private async Task FetchHomeLists()
        {
            ApiData homeLists = await DataService
                .HomeLists(false);

            // On failure the previous master and filtered lists stay as they are, and only the
            // connection error flag is raised.
            if (homeLists != null)
            {
                ConvertToHomeListViewModels(homeLists);
                await FilterCommandHandler();
            }

            ShowConnectionError = homeLists == null;
        }
        
        private async Task FetchHomeListChildrenMetadata()
        {
            // ConfigureAwait(false) lets the rest run off the UI thread, which is why
            // UpdateListProperties posts its changes to the main thread.
            ApiData homeLists = await DataService
                .HomeLists(true)
                .ConfigureAwait(false);

            if (homeLists == null)
            {
                return;
            }
            
            UpdateListProperties(homeLists);
        }
        
        /// <summary>
        /// Entries are built in response order. Any entity whose Class lacks "Watch" becomes an
        /// AlarmListViewModel; if it lacks "Alarm" too, it gets no ListViewType or NavigateToList,
        /// so the switch filter never shows it.
        /// </summary>
        private void ConvertToHomeListViewModels(ApiData homeLists)
        {
            _allHomeViewModels.Clear();

            // Positional titles: the first entity becomes "ListItem 1", the second "ListItem 2",
            // and so on.
            var number = 1;

            foreach (var apiEntity in homeLists.Entities)
            {
                HomeViewModel homeViewModel;
                
                if (apiEntity.Class.Contains(Watchlists))
                {
                    homeViewModel = new WatchListViewModel();
                }
                else
                {
                    homeViewModel = new AlarmListViewModel();
                }
                
                var properties = apiEntity.Properties;
                
                homeViewModel.ListId = properties.GetStringValueByPropertyName("id");
                homeViewModel.ListName = properties.GetStringValueByPropertyName("name");
                homeViewModel.ListTagName = properties.GetStringValueByPropertyName("moduleTagName");
                // Status counts are set first because both the icon and the overlay are derived
                // from them.
                homeViewModel.StatusCounts = GetStatusCounts(properties);
                homeViewModel.IconPath =
                    GetIconPath(apiEntity.Class, homeViewModel.StatusCounts);
                homeViewModel.OverlayPath =
                    GetOverlayPath(apiEntity.Class, properties, homeViewModel.StatusCounts);

                homeViewModel.ListTitle = "ListItem " + number++;

                SetPropertiesForListTypes(apiEntity, homeViewModel);
                
                _allHomeViewModels.Add(homeViewModel);
            }
        }

        /// <summary>
        /// Logic to determine the icon path in the list item
        /// </summary>
        /// <param name="types">list of string pertaining to the entity. Type of list comes from here </param>
        /// <param name="statusCounts">statuscounts</param> 
        /// <returns>icon path</returns>
        private string GetIconPath(IList<string> types, List<StatusCount> statusCounts)
        {
            // Any alarm list gets "Alarm_List" whatever its counts. For other lists, a positive
            // custom notification count takes precedence over a positive abnormal count:
            // activeCustomNotificationCount 2 with abnormalCount 5 gives "cn_list", and both at 0
            // or missing leave "normal_list".
            var listPath = "normal_list";

            // SingleOrDefault yields null for a missing key, which makes the later comparison
            // false; it throws if a key appears more than once.
            var customNotificationCount = statusCounts.SingleOrDefault(x => x.JsonKey == "activeCustomNotificationCount");
            var abnormalCount = statusCounts.SingleOrDefault(x => x.JsonKey == "abnormalCount");

            if (types.Contains(Alarmlists))
            {
                listPath = "Alarm_List";
            }
            else if (customNotificationCount?.Value > 0)
            {
                listPath = "cn_list";
            }
            else if (abnormalCount?.Value > 0)
            {
                listPath = "abnormal_list";
            }

            return listPath;
        }
        
        /// <summary>
        /// Gets the overlay path when there is an alarm and a suppressed
        /// </summary>
        /// <param name="types">list of string pertaining to the entity. Type of list comes from here </param>
        /// <param name="dict"> JSON Dictionary </param>
        /// <param name="statusCounts">statuscounts</param>
        /// <returns>overlay path</returns>
        private string GetOverlayPath(IList<string> types, IDictionary<string,object> dict, List<StatusCount> statusCounts)
        {
            if (!types.Contains(Alarmlists))
            {
                return "blank_overlay";
            }

            // An alarm list carrying neither activeCount nor inactiveCount gets the blank overlay.
            var activeCountMissing = statusCounts.Exists(x => x.JsonKey.Equals("activeCount")) == false;
            var inactiveCountMissing = statusCounts.Exists(x => x.JsonKey.Equals("inactiveCount")) == false;
            if (activeCountMissing && inactiveCountMissing)
            {
                return "blank_overlay";
            }
            
            var overlayIconName = dict.GetStringValueByPropertyName("alarmIcon");
            var alarmState = dict.GetStringValueByPropertyName("alarmState");
            var alarmStateSuffix = _alarmIconResolver.GetIcon(alarmState);

            // A state with no resolved suffix falls back to the blank overlay. Otherwise the
            // alarmIcon value and the suffix are joined with an underscore: "horn" and "act" give
            // "horn_act".
            if (string.IsNullOrEmpty(alarmStateSuffix))
            {
                return "blank_overlay";

            }
            return overlayIconName + "_" + alarmStateSuffix ;
        }
        
        private List<StatusCount> GetStatusCounts(IDictionary<string, object> source)
        {
            var statusCountHelper = new StatusCountHelper();
            return statusCountHelper.ConvertRawToStatusCounts(source);
        }

        /// <summary>
        /// Runs once when an entry is built and again for each matching entity from the second
        /// fetch. Each run adds to Items or Alarms without clearing them, and reassigns
        /// ListViewType and NavigateToList.
        /// </summary>
        private void SetPropertiesForListTypes(ApiEntity apiEntity, HomeViewModel listModel)
        {
            var dictionary = apiEntity.Properties;
            var navigationService = Locator.Current.GetService<INavigationService<ReactiveObject>>();

            if (apiEntity.Class.Contains(Watchlists))
            {
                var watchListViewModel = (WatchListViewModel)listModel;
                if (dictionary.ContainsKeyAndValueIsNotNull("items"))
                {
                    // The value is written back to JSON text and reparsed, so it must hold a JSON
                    // array or JArray.Parse throws.
                    foreach (var child in JArray.Parse(dictionary["items"].ToString()).Children())
                    {
                        var item = new WatchListItemViewModel
                        {
                            ModuleName = child.GetStringValueByPropertyName("moduleTag"),
                            FriendlyName = child.GetStringValueByPropertyName("friendlyName")
                        };

                        watchListViewModel.Items.Add(item);
                    }
                }

                listModel.ListViewType = Watchlists;

                // The closure captures listModel, so ListId and ListName are read when the action
                // runs, and the page view model is resolved again on each run.
                listModel.NavigateToList = async () =>
                {
                    var watchListPageViewModel =
                        Splat.Locator.Current.GetService<WatchListPage.WatchListPageViewModel>();
                    watchListPageViewModel.WatchListId = listModel.ListId;
                    watchListPageViewModel.PageTitle = listModel.ListName;

                    await navigationService!.PushAsync(watchListPageViewModel);
                };
            }
            else if (apiEntity.Class.Contains(Alarmlists))
            {
                var alarmListViewModel = (AlarmListViewModel)listModel;
                if (dictionary.ContainsKeyAndValueIsNotNull("alarms"))
                {
                    foreach (var child in JArray.Parse(dictionary["alarms"].ToString()).Children())
                    {
                        var item = new AlarmListItemViewModel
                        {
                            AlarmDescription = child.GetStringValueByPropertyName("alarmDescription"),
                            ModuleDescription = child.GetStringValueByPropertyName("moduleDescription"),
                            ModuleTagName = child.GetStringValueByPropertyName("moduleTagName"),
                            PrimaryAlarm = child.GetStringValueByPropertyName("primaryAlarm")
                        };
                        alarmListViewModel.Alarms.Add(item);
                    }
                }

                listModel.ListViewType = Alarmlists;
                listModel.NavigateToList = async () =>
                {
                    var viewModel = Locator.Current.GetService<ViewModels.AlarmListViewModel>();
                    // Convert.ToInt32 turns a null id into 0 and throws FormatException for a
                    // non-numeric one.
                    viewModel.AlarmListId = Convert.ToInt32(listModel.ListId);
                    viewModel.PageTitle = listModel.ListName;

                    await navigationService!.PushAsync(viewModel);
                };
            }
        }

        /// <summary>
        /// An entity matches an entry with the same id whose ListViewType equals the entity's
        /// second Class entry, so a Class list shorter than two throws; entities without a match
        /// are skipped. Updates are posted to the main thread and the filter is not rerun, so
        /// search hits on new children appear only on the next filter pass.
        /// </summary>
        private void UpdateListProperties(ApiData homeLists)
        {
            foreach (var apiEntity in homeLists.Entities)
            {
                var listId = apiEntity.Properties.GetStringValueByPropertyName("id");
                var listType = apiEntity.Class[1];
                
                var listVm = _allHomeViewModels
                    .Where(x => x.ListId == listId && x.ListViewType == listType)
                    .FirstOrDefault();

                if (listVm == null)
                {
                    continue;
                }

                Device.BeginInvokeOnMainThread(() =>
                {
                    SetPropertiesForListTypes(apiEntity, listVm);
                });
            }
        }

        /// <summary>
        /// All three options share one Filter, which reads the currently selected option's label
        /// rather than its own option's. "All Lists" keeps entries typed "Watch" or "Alarm", and
        /// "Alarm Lists" keeps only "Alarm". The labels must match these exact strings.
        /// </summary>
        private void SetupSwitch()
        {
            bool Filter(HomeViewModel avm)
            {
                if (SwitchViewModel.SelectedSwitchOption.Label == "All Lists")
                {
                    if (avm.ListViewType == Watchlists || avm.ListViewType == Alarmlists)
                    {
                        return true;
                    }
                }

                if (SwitchViewModel.SelectedSwitchOption.Label == "Watch Lists" &&
                    avm.ListViewType == Watchlists)
                {
                    return true;
                }

                if (SwitchViewModel.SelectedSwitchOption.Label == "Alarm Lists" && avm.ListViewType == Alarmlists)
                {
                    return true;
                }

                return false;
            }
            var allListsSwitch = new CustomSwitchOption<HomeViewModel>
            {
                Label = "All Lists",
                Filter = Filter
            };

            var watchListSwitch = new CustomSwitchOption<HomeViewModel>
            {
                Label = "Watch Lists",
                Filter = Filter
            };

            var alarmListSwitch = new CustomSwitchOption<HomeViewModel>
            {
                Label = "Alarm Lists",
                Filter = Filter
            };
            
            // "All Lists" starts selected, so the first filter pass shows both watch and alarm
            // entries.
            SwitchViewModel = new CustomSwitchViewModel<HomeViewModel>(new[]
            {
                allListsSwitch,watchListSwitch,alarmListSwitch
            })
            {
                SelectedSwitchOption = allListsSwitch
            };
        }
    }
}

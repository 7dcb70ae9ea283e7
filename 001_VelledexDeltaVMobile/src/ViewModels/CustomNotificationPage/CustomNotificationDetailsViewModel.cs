/*
 * Shows one custom notification's details and claim state, and lets the user claim or unclaim it.
 * LoadPageCommandHook fetches the details by Id, fills the fields through SetupTheViewModel and
 * starts the timer. Poll results then reach UpdateUiAfterPolling, which runs setup only while
 * DetailsLoaded is false and refreshes the claim fields each time. The claim and unclaim commands
 * call the data service and set HasRequestedClaimingOperation while awaiting it, so
 * SetClaimInformation ignores data that arrives meanwhile. ShowClaimedNotificationInfo follows
 * ClaimedByUser.
 */
using Velledex.DeltaVMobile.Extensions;
using Velledex.DeltaVMobile.Infrastructure;
using ReactiveUI;
using Splat;
using System;
using System.Reactive.Linq;
using System.Threading.Tasks;

namespace Velledex.DeltaVMobile.ViewModels.CustomNotificationPage
{
    public class CustomNotificationDetailsViewModel : BasePollingViewModel
    {
        private int _detailId;
        private string _NotificationName;
        private string _Expression;
        private DateTime _TimeOccurred;
        private Orientation _orientation;
        private string _Message;
        private string _claimedByUser;
        private DateTime? _claimedTimestamp;
        private string _claimedTimestampDisplay;
        /// <summary>
        /// Starts true so the claim button is visible before any claim data has been applied.
        /// </summary>
        private bool _showClaimButton = true;
        private bool _showUnclaimButton;
        private bool _showUpdatingClaimMessage;
        private readonly ObservableAsPropertyHelper<bool> _showClaimedNotificationInfo;
        protected readonly IDataService DataService;

        public CustomNotificationDetailsViewModel()
        {
            ClaimCommand = ReactiveCommand.CreateFromTask(ClaimCustomNotification);
            // Exceptions thrown by the command go to ReactiveCommandExceptionHandler with the
            // command's name, not to ReactiveUI's default handler.
            ClaimCommand.ThrownExceptions.Subscribe(exception =>
            {
                ReactiveCommandExceptionHandler(exception, nameof(ClaimCommand));
            });

            UnclaimCommand = ReactiveCommand.CreateFromTask(UnclaimCustomNotification);
            UnclaimCommand.ThrownExceptions.Subscribe(exception =>
            {
                ReactiveCommandExceptionHandler(exception, nameof(UnclaimCommand));
            });

            IDataFactory dataFactory = Locator.Current.GetService<IDataFactory>();
            DataService = dataFactory.GetDataService();
            ShowLoading = true;
            // True whenever ClaimedByUser is non-empty: null or "" gives false, and any other name
            // gives true.
            this.WhenAnyValue(x => x.ClaimedByUser)
                .Select(x => !string.IsNullOrEmpty(x))
                .ToProperty(this, x => x.ShowClaimedNotificationInfo, out _showClaimedNotificationInfo);
        }

        public int DetailId
        {
            get => _detailId;
            set => this.RaiseAndSetIfChanged(ref _detailId, value);
        }

        /// <summary>
        /// The name of the notification.
        /// </summary>
        public string NotificationName
        {
            get
            {
                return _NotificationName;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref _NotificationName, value);
            }
        }

        /// <summary>
        /// A description of what conditions lead to the bell being rung.
        /// </summary>
        public string Expression
        {
            get
            {
                return _Expression;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref _Expression, value);
            }
        }

        /// <summary>
        /// Internal UTC time that the transition was logged in the server.
        /// </summary>
        public DateTime TimeOccurred
        {
            get { return _TimeOccurred; }
            set
            {
                this.RaiseAndSetIfChanged(ref _TimeOccurred, value);
            }
        }

        public Orientation Orientation
        {
            get => _orientation;
            set => this.RaiseAndSetIfChanged(ref _orientation, value);
        }

        public IReactiveCommand ClaimCommand { get; set; }
        public IReactiveCommand UnclaimCommand { get; set; }

        /// <summary>
        /// Formats TimeOccurred for display; any exception from the formatting extension yields an
        /// empty string.
        /// </summary>
        public string NotificationTime
        {
            get
            {
                try
                {
                    return TimeOccurred.NotificationTimeOccuredTimeDisplay();
                }
                catch { }
                return "";
            }
        }

        /// <summary>
        /// False at page load and true once SetupTheViewModel has run, so polls apply the fixed
        /// details only once.
        /// </summary>
        private bool DetailsLoaded { get; set; }
        /// <summary>
        /// True from the start of a claim or unclaim request until its reply arrives; while it is
        /// set, SetClaimInformation returns early.
        /// </summary>
        private bool HasRequestedClaimingOperation { get; set; }

        public string Message
        {
            get => _Message;
            set => this.RaiseAndSetIfChanged(ref _Message, value);
        }
        public string ClaimedByUser
        {
            get => _claimedByUser;
            set => this.RaiseAndSetIfChanged(ref _claimedByUser, value);
        }

        public DateTime? ClaimedTimestamp
        {
            get => _claimedTimestamp;
            set => this.RaiseAndSetIfChanged(ref _claimedTimestamp, value);
        }

        public string ClaimedTimestampDisplay
        {
            get => _claimedTimestampDisplay;
            set => this.RaiseAndSetIfChanged(ref _claimedTimestampDisplay, value);
        }

        public bool ShowClaimButton
        {
            get => _showClaimButton;
            set => this.RaiseAndSetIfChanged(ref _showClaimButton, value);
        }

        public bool ShowUnclaimButton
        {
            get => _showUnclaimButton;
            set => this.RaiseAndSetIfChanged(ref _showUnclaimButton, value);
        }

        public bool ShowUpdatingClaimMessage
        {
            get => _showUpdatingClaimMessage;
            set => this.RaiseAndSetIfChanged(ref _showUpdatingClaimMessage, value);
        }

        public bool ShowClaimedNotificationInfo => _showClaimedNotificationInfo.Value;

        /// <summary>
        /// Hides the claim button and shows the updating message before the request, so the user
        /// sees feedback while it runs. The reply is applied only when IsRelease3 is true;
        /// otherwise the buttons keep this state until the next poll result passes through
        /// SetClaimInformation.
        /// </summary>
        public async Task ClaimCustomNotification()
        {
            HasRequestedClaimingOperation = true;
            ShowClaimButton = false;
            ShowUpdatingClaimMessage = true;

            ApiData details = await DataService.ClaimCustomNotification(Id);
            // Cleared before SetClaimInformation, which would otherwise return without applying
            // the reply.
            HasRequestedClaimingOperation = false;

            if (IsRelease3)
            {
                SetClaimInformation(details);
            }
        }

        /// <summary>
        /// Mirrors ClaimCustomNotification, but hides the unclaim button instead of the claim
        /// button.
        /// </summary>
        public async Task UnclaimCustomNotification()
        {
            HasRequestedClaimingOperation = true;
            ShowUnclaimButton = false;
            ShowUpdatingClaimMessage = true;

            ApiData details = await DataService.UnclaimCustomNotification(Id);
            HasRequestedClaimingOperation = false;

            if (IsRelease3)
            {
                SetClaimInformation(details);
            }
        }

        /// <summary>
        /// No data-quality checks apply to this page; UpdateUiAfterPolling still calls this hook.
        /// </summary>
        protected override void CheckDataQuality(ApiData data)
        {
        }

        protected override void UpdateUiAfterPolling(ApiData data)
        {
            // A null result stands for a failed fetch: the error banner is shown and the displayed
            // values are left as they were.
            if (data == null)
            {
                ToggleConnectionErrorBanner(true);
            }
            else
            {
                CheckDataQuality(data);
                // The fixed details are set only while they have not been loaded; the claim fields
                // are refreshed on every result.
                if (!DetailsLoaded)
                {
                    SetupTheViewModel(data);
                }
                SetClaimInformation(data);

                ToggleConnectionErrorBanner(false);
            }
        }

        /// <summary>
        /// Fetches the details for the current Id; LoadPageCommandHook calls it directly.
        /// </summary>
        protected override Task<ApiData> GetResourcesFromApi()
        {
            return DataService.GetCustomNotificationDetails(Id);
        }

        /// <summary>
        /// Copies the fixed fields from the payload. Id is overwritten with the payload's own "id",
        /// so later fetches and claim requests use the server's value.
        /// </summary>
        private void SetupTheViewModel(ApiData notification)
        {
            //details props
            Id = notification.Properties.GetValueByPropertyName<int>("id");
            DetailId = notification.Properties.GetValueByPropertyName<int>("watchListItemId");
            NotificationName = notification.Properties.GetStringValueByPropertyName("title");
            // transitionTime is read as a UTC timestamp, matching the TimeOccurred documentation.
            TimeOccurred = notification.Properties.GetUtcTimeStampByPropertyName("transitionTime");
            Expression = notification.Properties.GetStringValueByPropertyName("friendlyExpression");
            Message = notification.Properties.GetStringValueByPropertyName("notificationMessage");

            SetClaimInformation(notification);

            DetailsLoaded = true;
        }

        /// <summary>
        /// Resets DetailsLoaded so the next result is applied in full, and enables poll UI updates.
        /// The timer starts only when the details carry at least one property; a null or empty
        /// reply leaves the fields unset and starts no timer.
        /// </summary>
        public override async Task LoadPageCommandHook()
        {
            DetailsLoaded = false;
            PollUpdateUiEnabled = true;

            ApiData notificationDetail = await GetResourcesFromApi();
            if (notificationDetail != null && notificationDetail.Properties.Count > 0)
            {
                SetupTheViewModel(notificationDetail);
                StartTimer();
            }
        }

        /// <summary>
        /// Applies claimedBy, claimedTime and canUnclaim from the payload unless a claim request is
        /// in flight. With Config.Version 2.0, an empty claimedBy shows only the claim button. A
        /// claimedBy of "operator" with canUnclaim true shows only the unclaim button, and with
        /// canUnclaim false it hides both. Below version 2.0 both buttons stay hidden.
        /// </summary>
        public void SetClaimInformation(ApiData details)
        {
            if (HasRequestedClaimingOperation)
            {
                return;
            }

            string claimedByUser = details.Properties.GetStringValueByPropertyName("claimedBy");
            ClaimedByUser = claimedByUser;
            ClaimedTimestamp = details.Properties.GetUtcTimeStampByPropertyName("claimedTime");
            // When there is no claim time, the display string is empty rather than null.
            ClaimedTimestampDisplay = ClaimedTimestamp?.ClaimedAlarmLocalDateTimeDisplay() ?? "";

            ShowClaimButton = string.IsNullOrWhiteSpace(claimedByUser) && Config.Version >= 2.0;
            ShowUnclaimButton = !string.IsNullOrWhiteSpace(claimedByUser)
                && details.Properties.GetValueByPropertyName<bool>("canUnclaim")
                && Config.Version >= 2.0;
            // Any applied payload ends the updating state that the claim and unclaim commands
            // turned on.
            ShowUpdatingClaimMessage = false;
        }
    }
}

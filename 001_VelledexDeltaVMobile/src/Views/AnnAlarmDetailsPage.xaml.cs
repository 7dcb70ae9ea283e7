using Splat;
using System.Reactive.Linq;
using ReactiveUI;
using Velledex.DeltaVMobile.Infrastructure;
using Velledex.DeltaVMobile.Infrastructure.Interactions;
using Velledex.DeltaVMobile.Utilities;
using Velledex.DeltaVMobile.ViewModels;
using static Velledex.DeltaVMobile.Utilities.AnalyticsHelper;
using System.ComponentModel;

namespace Velledex.DeltaVMobile.Views
{
    [DefaultRegistration]
    public partial class AnnAlarmDetailsPage : OrientationAwarePage, IViewFor<AnnAlarmDetailsViewModel>
    {
        private readonly ChartHeightHelper _chartHeightHelper;

        /// <summary>
        /// Initializes a new instance of the <see cref="AnnAlarmDetailsPage"/> class.
        /// </summary>
        public AnnAlarmDetailsPage()
        {
            InitializeComponent();

            Interactions.Errors.RegisterHandler(ShowErrorAsync);
            var deviceInfo = Splat.Locator.Current.GetService<IDeviceInfoWrapper>();

            // The chart height calculation takes the scroll view padding as read at construction.
            _chartHeightHelper = new ChartHeightHelper(deviceInfo)
            {
                Thickness = MainScrollView.Padding
            };
            PropertyChanged += TitlePropertyChanged;
        }

        /// <summary>
        /// Unsubscribes from the page's own PropertyChanged; the finalizer runs only once the page
        /// is unreachable.
        /// </summary>
        ~AnnAlarmDetailsPage() => PropertyChanged -= TitlePropertyChanged;

        /// <summary>
        /// This ensures that we update the page title
        /// since we can't use a TwoWayBinding
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TitlePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only Title changes refresh the displayed title; other properties are ignored.
            if (e.PropertyName == "Title")
            {
                SetPageTitle();
            }
        }

        public override void ConfigureLayout(Orientation newOrientation, Orientation oldOrientation)
        {
            var layoutRequest = new LayoutRequest {
                NewOrientation = newOrientation,
                OldOrientation = oldOrientation,
                ContentWrapper = ContentWrapper
            };

            // Chart height is requested before the landscape layout is applied, and both use the
            // same request carrying the old and new orientation.
            _chartHeightHelper.ChartHeightRequest(layoutRequest, Chart, "AnnAlarmDetailsPage");

            LandscapeViewHelper.ConfigureLayout(layoutRequest, savePadding: true, saveMargin: false);

            // The view model is told the new orientation before it recomputes visibility, so the
            // visibility step reads the updated value.
            ViewModel.Orientation = newOrientation;
            ViewModel.SetVisibilityBasedOnOrientation();
            Toolbar.IsVisible = (newOrientation == Orientation.Portrait);
        }

        protected override void OnAppearing()
        {
            // Binding is reset on every appearance because the ViewModel property can be replaced
            // while the page is hidden.
            BindingContext = ViewModel;
            // Update CustomSwitch to point to the latest ChartSwitchViewModel instance
            CustomChartFilter.SetCustomSwitchViewModel(ViewModel.ChartSwitch.ViewModel);

            ContentWrapper.IsVisible = true;
            // The timer starts only while the page is shown; OnDisappearing stops it and disposes
            // the task, so each appearance starts it again.
            ViewModel.KickStartTimer();
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            ViewModel.StopTimer();
            ViewModel.DisposeTask();
            base.OnDisappearing();
        }

        object IViewFor.ViewModel
        {
            get => ViewModel;
            set => ViewModel = (AnnAlarmDetailsViewModel)value;
        }

        public AnnAlarmDetailsViewModel ViewModel { get; set; }
    }
}

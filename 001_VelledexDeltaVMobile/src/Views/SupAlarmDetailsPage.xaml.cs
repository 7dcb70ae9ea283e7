using System.ComponentModel;
using Velledex.DeltaVMobile.Infrastructure;
using Velledex.DeltaVMobile.ViewModels;
using ReactiveUI;
using Velledex.DeltaVMobile.Utilities;
using Splat;

namespace Velledex.DeltaVMobile.Views
{
    [DefaultRegistration]
    public partial class SupAlarmDetailsPage : OrientationAwarePage, IViewFor<SupAlarmDetailsViewModel>, IActivatableView
    {
        private readonly ChartHeightHelper _chartHeightHelper;
        /// <summary>
        /// Creates the chart height helper from the registered device info service, seeded with the
        /// scroll view padding so chart sizing can take that padding into account.
        /// </summary>
        public SupAlarmDetailsPage()
        {
            InitializeComponent();
            Interactions.Errors.RegisterHandler(HandleInteractionError);
            var deviceInfoWrapper = Locator.Current.GetService<IDeviceInfoWrapper>();
            _chartHeightHelper = new ChartHeightHelper(deviceInfoWrapper)
            {
                Thickness = MainScrollView.Padding
            };

            PropertyChanged += TitlePropertyChanged;
        }

        ~SupAlarmDetailsPage()
        {
            PropertyChanged -= TitlePropertyChanged;
        }

        private void TitlePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Title")
            {
                SetPageTitle();
            }
        }

        public override void ConfigureLayout(Orientation newOrientation, Orientation oldOrientation)
        {
            var request = new LayoutRequest
            {
                NewOrientation = newOrientation,
                OldOrientation = oldOrientation,
                ContentWrapper = ContentWrapper
            };

            _chartHeightHelper.ChartHeightRequest(request, Chart, "SupAlarmDetailsPage");
            LandscapeViewHelper.ConfigureLayout(request, true, false);

            ViewModel.Orientation = newOrientation;
            ViewModel.SetVisibilityBasedOnOrientation();

            // The toolbar shows only in portrait and is hidden in landscape.
            Toolbar.IsVisible = newOrientation == Orientation.Portrait;
        }

        protected override void OnAppearing()
        {
            // The binding context is set here rather than in the constructor, because ViewModel is
            // assigned from outside after construction.
            BindingContext = ViewModel;
            // Assumes the view model derives from BaseAlarmDetailViewModel; if it does not, this
            // cast throws.
            CustomChartFilter.SetCustomSwitchViewModel(((BaseAlarmDetailViewModel)BindingContext).ChartSwitch.ViewModel);

            ContentWrapper.IsVisible = true;

            Title = "Control Module";

            // The timer starts on every appearance and is stopped in OnDisappearing, so each start
            // is paired with a stop.
            ViewModel.KickStartTimer();
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            ViewModel.StopTimer();
            ViewModel.DisposeTask();
            base.OnDisappearing();
        }

        /// <summary>
        /// Setting through the untyped interface casts, so assigning any other view model type
        /// throws.
        /// </summary>
        object IViewFor.ViewModel
        {
            get => ViewModel;
            set => ViewModel = (SupAlarmDetailsViewModel)value;
        }

        public SupAlarmDetailsViewModel ViewModel { get; set; }
    }
}

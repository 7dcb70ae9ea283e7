using Velledex.DeltaVMobile.Custom;
using Velledex.DeltaVMobile.Infrastructure;
using Velledex.DeltaVMobile.Utilities;
using Velledex.DeltaVMobile.ViewModels;
using ReactiveUI;
using Splat;
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;

namespace Velledex.DeltaVMobile.Views
{
    [DefaultRegistration]
    public partial class ParameterDetailsPage : OrientationAwarePage, IViewFor<ParameterDetailsViewModel>
    {
        private readonly ChartHeightHelper _chartHeightHelper;

        public ParameterDetailsPage()
        {
            InitializeComponent();

            Interactions.Errors.RegisterHandler(HandleErrors);

            IDeviceInfoWrapper deviceInfo = Locator.Current.GetService<IDeviceInfoWrapper>();
            _chartHeightHelper = new ChartHeightHelper(deviceInfo)
            {
                Thickness = MainScrollView.Padding
            };

            PropertyChanged += TitlePropertyChanged;
        }

        /// <summary>
        /// Unhooks the title handler attached in the constructor.
        /// </summary>
        ~ParameterDetailsPage()
        {
            PropertyChanged -= TitlePropertyChanged;
        }

        public override void ConfigureLayout(Orientation newOrientation, Orientation oldOrientation)
        {
            var request = new LayoutRequest
            {
                NewOrientation = newOrientation,
                OldOrientation = oldOrientation,
                ContentWrapper = ContentWrapper
            };

            // The chart height is computed before LandscapeViewHelper rearranges the content
            // wrapper.
            _chartHeightHelper.ChartHeightRequest(request, Chart, nameof(ParameterDetailsPage));

            LandscapeViewHelper.ConfigureLayout(request, true, false);

            ViewModel.Orientation = newOrientation;
            ViewModel.UpdateAlarmVisiblity();

            // The toolbar shows only in portrait.
            Toolbar.IsVisible = newOrientation == Orientation.Portrait;
        }

        /// <summary>
        /// Writes each non-blank process value straight into the label at child index 2 of the
        /// StackLayout at grid child i + 1, so the XAML must keep that order: the grid's first
        /// child is not a process row. A blank value leaves the label's previous text in place.
        /// </summary>
        public async Task UpdateUIHackHandler()
        {
            for (int i = 0; i < ViewModel.ProcessDatas.Count; i++)
            {
                // Skipped when the page content is not a Grid, so no label is touched.
                if (!(Content is Grid rootGrid)) continue;

                string dataValue = ViewModel.ProcessDatas[i].Value;

                if (string.IsNullOrWhiteSpace(dataValue)) continue;

                ((rootGrid.Children[i + 1] as StackLayout)?.Children[2] as Label).Text = dataValue;
            }
        }
        protected override void OnAppearing()
        {
            // Set here rather than in the constructor, because ViewModel is only assigned after
            // the page is built.
            BindingContext = ViewModel;
            ViewModel.DetailsLoaded = false;

            // Select the correct view mode button based on current view mode 
            CustomChartFilter.SetCustomSwitchViewModel(((ParameterDetailsViewModel)BindingContext).ChartSwitch.ViewModel);

            UpdateUIHack();
            ViewModel.Orientation = Orientation;
            ContentWrapper.IsVisible = true;

            ViewModel.KickStartTimer();

            // Landscape layout is applied by hand on appearing, for a page that opens already in
            // landscape.
            if (Orientation == Orientation.Landscape)
            {
                ConfigureLayout(Orientation, OldOrientation);
                OnLandscape();
            }

            base.OnAppearing();
        }

        private void TitlePropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(Title))
            {
                SetPageTitle();
            }
        }

        protected override void OnDisappearing()
        {
            // The refresh timer runs only while the page is visible and is started again in
            // OnAppearing.
            ViewModel.StopTimer();
            ViewModel.DisposeTask();

            base.OnDisappearing();
        }

        private void UpdateUIHack()
        {
            try
            {
                // A new command is created on every appearance, and each WhenAnyValue subscription
                // below is never disposed, so subscriptions from earlier appearances stay
                // attached.
                UpdateProcessData = ReactiveCommand.CreateFromTask(UpdateUIHackHandler);

                UpdateProcessData.ThrownExceptions.Subscribe(exception =>
                {
                });

                // Exactly three process values are watched, and only those that already hold text
                // when the page appears. A value that is blank at this point gets no subscription,
                // and fewer than three entries throws and is swallowed below.
                if (!string.IsNullOrWhiteSpace(ViewModel.ProcessDatas[0].Value))
                {
                    this.WhenAnyValue(x => x.ViewModel.ProcessDatas[0].Value)
                        .Select(x => Unit.Default)
                        .InvokeCommand(UpdateProcessData);
                }

                if (!string.IsNullOrWhiteSpace(ViewModel.ProcessDatas[1].Value))
                {
                    this.WhenAnyValue(x => x.ViewModel.ProcessDatas[1].Value)
                        .Select(x => Unit.Default)
                        .InvokeCommand(UpdateProcessData);
                }

                if (!string.IsNullOrWhiteSpace(ViewModel.ProcessDatas[2].Value))
                {
                    this.WhenAnyValue(x => x.ViewModel.ProcessDatas[2].Value)
                        .Select(x => Unit.Default)
                        .InvokeCommand(UpdateProcessData);
                }
            }
            catch (Exception)
            {
            }
        }

        #region IViewFor
        object IViewFor.ViewModel { get => ViewModel; set => ViewModel = (ParameterDetailsViewModel)value; }
        public ParameterDetailsViewModel ViewModel { get; set; }
        #endregion

        public ReactiveCommand<Unit, Unit> UpdateProcessData { get; set; }
        public IReactiveCommand UpdateChartSeries { get; set; }
        private double MajorStep { get; set; }
    }
}

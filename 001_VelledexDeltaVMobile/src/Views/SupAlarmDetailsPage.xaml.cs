/*
 * Builds, in code, a Xamarin.Forms page for one suppressed alarm: a header, claim buttons, the
 * suppression time, unit and tag, a trend chart and notes, each bound by property name to a
 * SupAlarmDetailsViewModel. OnAppearing makes the view model the binding context, wires the chart
 * filter, registers a handler for the shared error interaction and starts the view model's timer.
 * OnDisappearing undoes these steps. Orientation changes arrive through ConfigureLayout, which
 * resizes the chart, shows or hides tagged views and hides the toolbar outside portrait.
 */
using System;
using System.ComponentModel;
using Velledex.DeltaVMobile.Custom;
using Velledex.DeltaVMobile.Extensions;
using Velledex.DeltaVMobile.Infrastructure;
using Velledex.DeltaVMobile.ViewModels;
using ReactiveUI;
using Velledex.DeltaVMobile.Utilities;
using Splat;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Velledex.DeltaVMobile.Views
{
    /// <summary>
    /// This class implements the suppressed alarm details page.
    /// </summary>
    [DefaultRegistration]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SupAlarmDetailsPage : OrientationAwarePage, IViewFor<SupAlarmDetailsViewModel>, IActivatableView
    {
        /// <summary>
        /// Both values are ClassId tags read by LandscapeViewHelper.
        /// </summary>
        private const string VisibilityNotDependentOrientation = "VisibilityNotDependentOrientation";
        private const string VisibleInLandscape = "VisibleInLandscape";

        private ScrollView MainScrollView;
        private StackLayout ContentWrapper;
        private CustomConnectionError ConnectionErrorMessage;
        private AbnormalDataBanner AbnormalDataBanner;
        private Grid LandscapeHeaderGrid;
        private ChartFilterWithCustomFilter CustomChartFilter;
        private DvSciChart Chart;
        private StackLayout LandscapeFooterSl;
        private StackLayout Toolbar;
        private Image RefreshImage;
        private ActivityIndicator ActivityIndicator;

        private readonly ChartHeightHelper _chartHeightHelper;
        private IDisposable _errorsHandler;
        public SupAlarmDetailsPage()
        {
            // Must run before the chart height helper is built, because that helper takes
            // MainScrollView.Padding, which is only created here.
            InitializeComponent();
            var deviceInfoWrapper = Locator.Current.GetService<IDeviceInfoWrapper>();
            _chartHeightHelper = new ChartHeightHelper(deviceInfoWrapper)
            {
                Thickness = MainScrollView.Padding
            };

            // Title is bound to AlarmOrModuleDescription and also assigned in OnAppearing, and
            // either change calls SetPageTitle.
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

            // The view model works out its visibility flags from the stored orientation, so
            // Orientation is set before SetVisibilityBasedOnOrientation.
            ViewModel.Orientation = newOrientation;
            ViewModel.SetVisibilityBasedOnOrientation();

            Toolbar.IsVisible = newOrientation == Orientation.Portrait;
        }

        protected override void OnAppearing()
        {
            // The bindings built in InitializeComponent only resolve from this point, and the
            // content wrapper stays hidden until the next steps run.
            BindingContext = ViewModel;
            // The shared error interaction is handled by this page only while it is shown.
            _errorsHandler = Interactions.Errors.RegisterHandler(HandleInteraction);
            // The cast throws unless the view model derives from BaseAlarmDetailViewModel.
            CustomChartFilter.SetCustomSwitchViewModel(((BaseAlarmDetailViewModel)BindingContext).ChartSwitch.ViewModel);

            ContentWrapper.IsVisible = true;

            Title = "Control Module";

            ViewModel.KickStartTimer();
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            // These steps reverse OnAppearing, so the timer and error handler stay active only
            // while the page is visible.
            ViewModel.StopTimer();
            ViewModel.DisposeTask();
            _errorsHandler?.Dispose();
            base.OnDisappearing();
        }

        /// <summary>
        /// Handles interaction if there are errors.
        /// </summary>
        /// <param name="interaction">the interaction of type Exception and ErrorRecoveryOption</param>
        private void HandleInteraction(IInteractionContext<Exception, ErrorRecoveryOption> interaction)
        {
            if (interaction != null && interaction.Input != null)
            {
                // The exception is logged only when one is supplied. The banner is shown and Abort
                // is returned in every case.
                interaction.Input.Report<SupAlarmDetailsPage>(".ctor", $"User is going to see the communication error because of this: {interaction.Input.Message}");
            }
            ViewModel.ToggleConnectionErrorBanner(true);
            interaction.SetOutput(ErrorRecoveryOption.Abort);
        }

        private void InitializeComponent()
        {
            var notesHeader = new Style(typeof(Label));
            notesHeader.Setters.Add(new Setter { Property = View.MarginProperty, Value = new Thickness(10, 10, 10, 0) });
            notesHeader.Setters.Add(new Setter { Property = Label.FontAttributesProperty, Value = FontAttributes.Bold });

            var notesInfo = new Style(typeof(Label));
            notesInfo.Setters.Add(new Setter { Property = View.MarginProperty, Value = new Thickness(10, 0, 10, 10) });

            var tagNameStyle = new Style(typeof(Label));
            tagNameStyle.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = Color.Gray });
            tagNameStyle.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = 15d });

            var unitStyle = new Style(typeof(Label));
            unitStyle.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = Color.Gray });
            unitStyle.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = 15d });

            var claimInfoStyle = new Style(typeof(Label));
            claimInfoStyle.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = 15d });
            claimInfoStyle.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = Color.FromHex("#5C5B5C") });
            claimInfoStyle.Setters.Add(new Setter { Property = Label.VerticalTextAlignmentProperty, Value = TextAlignment.Center });

            Resources = new ResourceDictionary
            {
                { "NotesHeader", notesHeader },
                { "NotesInfo", notesInfo },
                { "TagNameStyle", tagNameStyle },
                { "UnitStyle", unitStyle },
                { "ClaimInfoStyle", claimInfoStyle }
            };

            this.SetBinding(TitleProperty, "AlarmOrModuleDescription");

            var root = new AbsoluteLayout();

            MainScrollView = new ScrollView
            {
                Padding = new Thickness(0, 0, 0, 70)
            };
            AbsoluteLayout.SetLayoutFlags(MainScrollView, AbsoluteLayoutFlags.All);
            AbsoluteLayout.SetLayoutBounds(MainScrollView, new Rectangle(1, 1, 1, 1));

            ContentWrapper = new StackLayout
            {
                Spacing = 0,
                Orientation = StackOrientation.Vertical,
                IsVisible = false
            };

            ConnectionErrorMessage = new CustomConnectionError();
            ConnectionErrorMessage.SetBinding(IsVisibleProperty, "ShowConnectionError");
            ContentWrapper.Children.Add(ConnectionErrorMessage);

            AbnormalDataBanner = new AbnormalDataBanner();
            AbnormalDataBanner.SetBinding(IsVisibleProperty, "ShowAbnormalDataBanner");
            ContentWrapper.Children.Add(AbnormalDataBanner);

            // Alarm header: icon with overlay and descriptive lines
            var headerLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(10)
            };

            var iconLayout = new AbsoluteLayout
            {
                Margin = new Thickness(0, 0, 10, 0),
                WidthRequest = 30
            };

            var iconImage = new Image { Aspect = Aspect.AspectFit };
            iconImage.SetBinding(Image.SourceProperty, "IconPath");
            iconImage.SetBinding(AutomationIdProperty, "IconPath");
            AbsoluteLayout.SetLayoutBounds(iconImage, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(iconImage, AbsoluteLayoutFlags.All);
            iconLayout.Children.Add(iconImage);

            var overlayImage = new Image { Aspect = Aspect.AspectFit };
            overlayImage.SetBinding(Image.SourceProperty, "OverlayPath");
            overlayImage.SetBinding(AutomationIdProperty, "OverlayPath");
            AbsoluteLayout.SetLayoutBounds(overlayImage, new Rectangle(1, 1, 1, 0.9));
            AbsoluteLayout.SetLayoutFlags(overlayImage, AbsoluteLayoutFlags.All);
            iconLayout.Children.Add(overlayImage);

            headerLayout.Children.Add(iconLayout);

            var descriptionLayout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Spacing = 0
            };

            var descriptionLabel = new Label
            {
                AutomationId = "LblDescription",
                LineBreakMode = LineBreakMode.TailTruncation
            };
            descriptionLabel.SetBinding(Label.TextProperty, "Description");
            descriptionLayout.Children.Add(descriptionLabel);

            var tagAndAlarmLabel = new Label
            {
                AutomationId = "LblTagAndAlarmDisplay",
                LineBreakMode = LineBreakMode.NoWrap
            };
            tagAndAlarmLabel.SetBinding(Label.TextProperty, "TagAndAlarmDisplay");
            descriptionLayout.Children.Add(tagAndAlarmLabel);

            var funcClassificationLabel = new Label
            {
                AutomationId = "LblFuncClassification",
                LineBreakMode = LineBreakMode.NoWrap,
                FontAttributes = FontAttributes.Bold
            };
            funcClassificationLabel.SetBinding(Label.TextProperty, "FuncClassification");
            descriptionLayout.Children.Add(funcClassificationLabel);

            var alarmNameLabel = new Label
            {
                AutomationId = "LblAlarmNameAndAttribute",
                LineBreakMode = LineBreakMode.NoWrap
            };
            alarmNameLabel.SetBinding(Label.TextProperty, "AlarmNameAndAttribute");
            descriptionLayout.Children.Add(alarmNameLabel);

            headerLayout.Children.Add(descriptionLayout);
            ContentWrapper.Children.Add(headerLayout);

            // Claim / unclaim
            var claimLayout = new StackLayout { Orientation = StackOrientation.Vertical };
            claimLayout.SetBinding(IsVisibleProperty, "ShowClaimAlarm");

            var claimButton = new CustomButton
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                ClassId = VisibilityNotDependentOrientation,
                Text = "Claim Alarm",
                AutomationId = "BtnClaimAlarm",
                Margin = new Thickness(10, 10, 10, 0)
            };
            claimButton.SetBinding(Button.CommandProperty, "ClaimAlarmCommand");
            claimButton.SetBinding(IsVisibleProperty, "ShowClaimAlarmButton");
            claimLayout.Children.Add(claimButton);

            var unclaimButton = new CustomButton
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                ClassId = VisibilityNotDependentOrientation,
                Text = "Unclaim Alarm",
                AutomationId = "BtnUnclaimAlarm",
                Margin = new Thickness(10, 10, 10, 0)
            };
            unclaimButton.SetBinding(Button.CommandProperty, "UnclaimAlarmCommand");
            unclaimButton.SetBinding(IsVisibleProperty, "ShowUnclaimAlarmButton");
            claimLayout.Children.Add(unclaimButton);

            var updatingClaimLabel = new Label
            {
                HorizontalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(0, 10),
                ClassId = VisibilityNotDependentOrientation,
                Text = "Attempting to update alarm claim...",
                AutomationId = "LblAttemptingToUpdate"
            };
            updatingClaimLabel.SetBinding(IsVisibleProperty, "ShowUpdatingClaimMessage");
            claimLayout.Children.Add(updatingClaimLabel);

            ContentWrapper.Children.Add(claimLayout);

            // Claimed info
            var claimedInfoLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                ClassId = VisibilityNotDependentOrientation,
                BackgroundColor = Color.FromHex("#F2F2F2"),
                Padding = new Thickness(10),
                Margin = new Thickness(0, 10)
            };
            claimedInfoLayout.SetBinding(IsVisibleProperty, "ShowClaimedAlarmInfo");

            var claimedByLabel = new Label
            {
                Text = "Claimed by: ",
                AutomationId = "LblClaimedBy",
                Style = claimInfoStyle
            };
            claimedInfoLayout.Children.Add(claimedByLabel);

            var claimedByUserLabel = new Label
            {
                AutomationId = "LblClaimedByUsername",
                Style = claimInfoStyle,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            claimedByUserLabel.SetBinding(Label.TextProperty, "ClaimedByUser");
            claimedInfoLayout.Children.Add(claimedByUserLabel);

            var claimedTimestampLabel = new Label
            {
                AutomationId = "LblClaimedTimeStamp",
                Style = claimInfoStyle
            };
            claimedTimestampLabel.SetBinding(Label.TextProperty, "ClaimedTimestampDisplay");
            claimedInfoLayout.Children.Add(claimedTimestampLabel);

            ContentWrapper.Children.Add(claimedInfoLayout);

            // Suppression time
            var topSeparator = new SeparatorLine();
            topSeparator.SetValue(BoxView.ColorProperty, Color.FromHex("#E2E2E2"));
            topSeparator.SetBinding(IsVisibleProperty, "TimestampsAvailable");
            ContentWrapper.Children.Add(topSeparator);

            var timeSuppressedTextLabel = new Label
            {
                Text = "Time Suppressed:",
                AutomationId = "LblTimeSuppressedText",
                FontSize = 16,
                TextColor = Color.Gray,
                Margin = new Thickness(10, 0)
            };
            timeSuppressedTextLabel.SetBinding(IsVisibleProperty, "TimestampsAvailable");
            ContentWrapper.Children.Add(timeSuppressedTextLabel);

            var timeSuppressedLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(10, 0)
            };
            timeSuppressedLayout.SetBinding(IsVisibleProperty, "TimestampsAvailable");

            var timeSuppressedValueLabel = new Label
            {
                AutomationId = "LblTimeSuppressedValue",
                FontSize = 22,
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            timeSuppressedValueLabel.SetBinding(Label.TextProperty, "SuppressedLocalTimestampDisplay");
            timeSuppressedLayout.Children.Add(timeSuppressedValueLabel);

            var countDownLabel = new Label
            {
                AutomationId = "LblTimeSuppressedValueCountDown",
                TextColor = Color.Gray,
                VerticalTextAlignment = TextAlignment.End
            };
            countDownLabel.SetBinding(Label.TextProperty, "TimeSuppressedCountDownDisplay");
            timeSuppressedLayout.Children.Add(countDownLabel);

            ContentWrapper.Children.Add(timeSuppressedLayout);

            var bottomSeparator = new SeparatorLine();
            bottomSeparator.SetValue(BoxView.ColorProperty, Color.FromHex("#E2E2E2"));
            ContentWrapper.Children.Add(bottomSeparator);

            // Unit, tag and role
            var unitTagRoleLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(10, 0, 10, 0)
            };
            unitTagRoleLayout.SetBinding(IsVisibleProperty, "ShowUnitTagRole");

            var primaryUnitLabel = new Label
            {
                AutomationId = "LblPrimaryUnit",
                Style = unitStyle,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                LineBreakMode = LineBreakMode.NoWrap
            };
            primaryUnitLabel.SetBinding(Label.TextProperty, "PrimaryUnit");
            unitTagRoleLayout.Children.Add(primaryUnitLabel);

            var tagAndRoleLabel = new Label
            {
                AutomationId = "LblTagAndRole",
                Style = tagNameStyle,
                LineBreakMode = LineBreakMode.NoWrap
            };
            tagAndRoleLabel.SetBinding(Label.TextProperty, "TagAndRoleDisplay");
            unitTagRoleLayout.Children.Add(tagAndRoleLabel);

            ContentWrapper.Children.Add(unitTagRoleLayout);

            LandscapeHeaderGrid = new Grid { IsVisible = false };
            ContentWrapper.Children.Add(LandscapeHeaderGrid);

            CustomChartFilter = new ChartFilterWithCustomFilter { ClassId = VisibleInLandscape };
            CustomChartFilter.SetBinding(BindingContextProperty, "CustomChartFilterVm");
            ContentWrapper.Children.Add(CustomChartFilter);

            // Trend chart
            Chart = new DvSciChart
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = 240,
                ClassId = VisibleInLandscape,
                WidthRequest = 250,
                IsVisible = true
            };
            Chart.SetValue(DvSciChart.ChartBackgroundColorProperty, Color.White);
            Chart.SetValue(DvSciChart.EnableRolloverProperty, true);
            Chart.SetValue(DvSciChart.EnablePanZoomProperty, true);
            Chart.SetValue(DvSciChart.EnablePinchZoomProperty, true);
            Chart.SetBinding(DvSciChart.LinePoints1Property, "ChartVm.ChartHistories[0]");
            Chart.SetBinding(DvSciChart.LinePoints2Property, "ChartVm.ChartHistories[1]");
            Chart.SetBinding(DvSciChart.XScaleMinimumProperty, "ChartVm.XAxisMin");
            Chart.SetBinding(DvSciChart.XScaleMaximumProperty, "ChartVm.XAxisMax");
            Chart.SetBinding(DvSciChart.YScaleMinimumProperty, "ChartVm.YAxisMin");
            Chart.SetBinding(DvSciChart.YScaleMaximumProperty, "ChartVm.YAxisMax");
            Chart.SetBinding(DvSciChart.VerticalAxisMajorStepProperty, "ChartVm.YAxisMajorStep");
            Chart.SetValue(DvSciChart.SelectedParameterProperty, (int?)0);
            Chart.SetValue(DvSciChart.XAxisProperty, DvSciChartPropSettings.XAxisShowXAxisTrue);
            Chart.SetValue(DvSciChart.YAxisProperty, DvSciChartPropSettings.YAxisLineConfig);
            Chart.SetValue(DvSciChart.LineSeriesProperty, DvSciChartPropSettings.DoubleLineSeries);
            ContentWrapper.Children.Add(Chart);

            LandscapeFooterSl = new StackLayout { IsVisible = false };
            ContentWrapper.Children.Add(LandscapeFooterSl);

            // Notes
            var suppressionReasonHeader = new Label
            {
                Style = notesHeader,
                Text = "Suppression Reason:"
            };
            ContentWrapper.Children.Add(suppressionReasonHeader);

            var suppressionReasonLabel = new Label { Style = notesInfo };
            suppressionReasonLabel.SetBinding(Label.TextProperty, "SuppressionReason");
            ContentWrapper.Children.Add(suppressionReasonLabel);

            var shelvedLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Margin = new Thickness(10, 0)
            };
            shelvedLayout.SetBinding(IsVisibleProperty, "IsShelved");

            var shelvedTimerLabel = new Label
            {
                FontAttributes = FontAttributes.Bold,
                Text = "Shelved Timer:"
            };
            shelvedLayout.Children.Add(shelvedTimerLabel);

            var timeLeftLabel = new Label { Margin = new Thickness(10, 0, 0, 0) };
            timeLeftLabel.SetBinding(Label.TextProperty, "TimeLeftTillUnshelvedDisplay");
            shelvedLayout.Children.Add(timeLeftLabel);

            ContentWrapper.Children.Add(shelvedLayout);

            var consequenceHeader = new Label
            {
                Style = notesHeader,
                Text = "Consequence of Inaction:",
                ClassId = VisibilityNotDependentOrientation
            };
            consequenceHeader.SetBinding(IsVisibleProperty, "ShowConsequenceOfInaction");
            ContentWrapper.Children.Add(consequenceHeader);

            var consequenceLabel = new Label
            {
                Style = notesInfo,
                ClassId = VisibilityNotDependentOrientation
            };
            consequenceLabel.SetBinding(Label.TextProperty, "ConsequenceOfInaction");
            consequenceLabel.SetBinding(IsVisibleProperty, "ShowConsequenceOfInaction");
            ContentWrapper.Children.Add(consequenceLabel);

            var recommendedActionHeader = new Label
            {
                Text = "Recommended Action:",
                Style = notesHeader,
                ClassId = VisibilityNotDependentOrientation
            };
            recommendedActionHeader.SetBinding(IsVisibleProperty, "ShowRecommendedAction");
            ContentWrapper.Children.Add(recommendedActionHeader);

            var recommendedActionLabel = new Label
            {
                Style = notesInfo,
                ClassId = VisibilityNotDependentOrientation
            };
            recommendedActionLabel.SetBinding(Label.TextProperty, "RecommendedAction");
            recommendedActionLabel.SetBinding(IsVisibleProperty, "ShowRecommendedAction");
            ContentWrapper.Children.Add(recommendedActionLabel);

            var probableCauseHeader = new Label
            {
                Text = "Probable Cause:",
                Style = notesHeader,
                ClassId = VisibilityNotDependentOrientation
            };
            probableCauseHeader.SetBinding(IsVisibleProperty, "ShowProbableCause");
            ContentWrapper.Children.Add(probableCauseHeader);

            var probableCauseLabel = new Label
            {
                Style = notesInfo,
                ClassId = VisibilityNotDependentOrientation
            };
            probableCauseLabel.SetBinding(Label.TextProperty, "ProbableCause");
            probableCauseLabel.SetBinding(IsVisibleProperty, "ShowProbableCause");
            ContentWrapper.Children.Add(probableCauseLabel);

            var designInformationHeader = new Label
            {
                Text = "Design Information:",
                Style = notesHeader,
                ClassId = VisibilityNotDependentOrientation
            };
            designInformationHeader.SetBinding(IsVisibleProperty, "ShowDesignInformation");
            ContentWrapper.Children.Add(designInformationHeader);

            var designInformationLabel = new Label
            {
                Style = notesInfo,
                ClassId = VisibilityNotDependentOrientation
            };
            designInformationLabel.SetBinding(Label.TextProperty, "DesignInformation");
            designInformationLabel.SetBinding(IsVisibleProperty, "ShowDesignInformation");
            ContentWrapper.Children.Add(designInformationLabel);

            MainScrollView.Content = ContentWrapper;
            root.Children.Add(MainScrollView);

            // Bottom toolbar
            Toolbar = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(10),
                BackgroundColor = Color.FromHex("#4A4A4A")
            };
            AbsoluteLayout.SetLayoutFlags(Toolbar, AbsoluteLayoutFlags.All);
            AbsoluteLayout.SetLayoutBounds(Toolbar, new Rectangle(0.5, 1, 1, 0.075));

            var shareImage = new Image
            {
                Source = ImageSource.FromFile("Share.png"),
                AutomationId = "Share.png",
                Margin = new Thickness(10, 0, 10, 0)
            };
            var shareTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            shareTap.SetBinding(TapGestureRecognizer.CommandProperty, "ShareCommand");
            shareImage.GestureRecognizers.Add(shareTap);
            Toolbar.Children.Add(shareImage);

            RefreshImage = new Image
            {
                AutomationId = "Refresh.png",
                Source = ImageSource.FromFile("Refresh.png"),
                Margin = new Thickness(10, 0, 10, 0)
            };
            var refreshTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            refreshTap.SetBinding(TapGestureRecognizer.CommandProperty, "RefreshCommand");
            RefreshImage.GestureRecognizers.Add(refreshTap);
            Toolbar.Children.Add(RefreshImage);

            root.Children.Add(Toolbar);

            // Loading overlay
            var loadingLayout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.White
            };
            AbsoluteLayout.SetLayoutFlags(loadingLayout, AbsoluteLayoutFlags.All);
            AbsoluteLayout.SetLayoutBounds(loadingLayout, new Rectangle(1, 1, 1, 1));
            loadingLayout.SetBinding(IsVisibleProperty, "ShowLoading");

            ActivityIndicator = new ActivityIndicator
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Color = Color.Gray
            };
            AbsoluteLayout.SetLayoutFlags(ActivityIndicator, AbsoluteLayoutFlags.All);
            AbsoluteLayout.SetLayoutBounds(ActivityIndicator, new Rectangle(1, 1, 1, 1));
            ActivityIndicator.SetBinding(ActivityIndicator.IsRunningProperty, "ShowLoading");
            loadingLayout.Children.Add(ActivityIndicator);

            root.Children.Add(loadingLayout);

            Content = root;
        }

        object IViewFor.ViewModel
        {
            get => ViewModel;
            // The cast accepts null but throws InvalidCastException for any other view model type.
            set => ViewModel = (SupAlarmDetailsViewModel)value;
        }

        public SupAlarmDetailsViewModel ViewModel { get; set; }
    }
}

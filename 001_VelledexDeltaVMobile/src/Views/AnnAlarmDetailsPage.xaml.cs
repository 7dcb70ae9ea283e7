/*
 * Builds, in code, a page that shows one alarm's details: claim buttons, timestamps, notes and a
 * two-line chart, all bound by property name to an AnnAlarmDetailsViewModel that is set through
 * IViewFor. The constructor builds the view tree and then creates the chart height helper from the
 * scroll view's padding. OnAppearing sets the binding context, takes over the shared error
 * interaction and starts the view model's timer; OnDisappearing stops the timer and releases the
 * handler. ConfigureLayout handles rotation: it resizes the chart, adjusts the landscape layout
 * and shows the bottom toolbar only in portrait.
 */
using System;
using Splat;
using System.Reactive.Linq;
using ReactiveUI;
using Velledex.DeltaVMobile.Custom;
using Velledex.DeltaVMobile.Extensions;
using Velledex.DeltaVMobile.Infrastructure;
using Velledex.DeltaVMobile.Utilities;
using Velledex.DeltaVMobile.ViewModels;
using System.ComponentModel;
using Xamarin.Forms;

namespace Velledex.DeltaVMobile.Views
{
    [DefaultRegistration]
    public partial class AnnAlarmDetailsPage : OrientationAwarePage, IViewFor<AnnAlarmDetailsViewModel>
    {
        ScrollView MainScrollView;
        StackLayout ContentWrapper;
        CustomConnectionError ConnectionErrorMessage;
        AbnormalDataBanner AbnormalDataBanner;
        Grid LandscapeHeaderGrid;
        ChartFilterWithCustomFilter CustomChartFilter;
        DvSciChart Chart;
        StackLayout Toolbar;
        Image RefreshImage;
        ActivityIndicator ActivityIndicator;

        private readonly ChartHeightHelper _chartHeightHelper;
        private IDisposable _errorsHandler;

        /// <summary>
        /// Initializes a new instance of the <see cref="AnnAlarmDetailsPage"/> class.
        /// </summary>
        public AnnAlarmDetailsPage()
        {
            // This has to run first, because it creates MainScrollView, whose padding is read
            // next, and every other field this class uses.
            InitializeComponent();

            var deviceInfo = Splat.Locator.Current.GetService<IDeviceInfoWrapper>();

            _chartHeightHelper = new ChartHeightHelper(deviceInfo)
            {
                Thickness = MainScrollView.Padding
            };
            // Title is bound one way to AlarmOrModuleDescription, so each time the title changes,
            // it is applied again through SetPageTitle.
            PropertyChanged += TitlePropertyChanged;
        }

        ~AnnAlarmDetailsPage() => PropertyChanged -= TitlePropertyChanged;

        /// <summary>
        /// This ensures that we update the page title
        /// since we can't use a TwoWayBinding
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TitlePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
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

            _chartHeightHelper.ChartHeightRequest(layoutRequest, Chart, "AnnAlarmDetailsPage");

            LandscapeViewHelper.ConfigureLayout(layoutRequest, savePadding: true, saveMargin: false);

            ViewModel.Orientation = newOrientation;
            ViewModel.SetVisibilityBasedOnOrientation();
            Toolbar.IsVisible = (newOrientation == Orientation.Portrait);
        }

        protected override void OnAppearing()
        {
            BindingContext = ViewModel;
            // The shared error interaction is handled by this page only while it is shown.
            _errorsHandler = Interactions.Errors.RegisterHandler(HandleConnectionError);
            // Update CustomSwitch to point to the latest ChartSwitchViewModel instance
            CustomChartFilter.SetCustomSwitchViewModel(ViewModel.ChartSwitch.ViewModel);

            // ContentWrapper is created hidden and is only shown here, after the binding context
            // has been set.
            ContentWrapper.IsVisible = true;
            ViewModel.KickStartTimer();
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            ViewModel.StopTimer();
            ViewModel.DisposeTask();
            _errorsHandler?.Dispose();
            base.OnDisappearing();
        }

        void HandleConnectionError(IInteractionContext<Exception, ErrorRecoveryOption> interaction)
        {
            // When the input is null, only the logging is skipped; the banner is still shown and
            // Abort is still returned.
            if (interaction != null && interaction.Input != null)
            {
                interaction.Input.Report<AnnAlarmDetailsPage>(".ctor", $"User is going to see the communication error because of this: {interaction.Input.Message}");
            }
            ViewModel.ToggleConnectionErrorBanner(true);
            // Setting the output completes the interaction, and Abort goes back to the code that
            // raised the error.
            interaction.SetOutput(ErrorRecoveryOption.Abort);
        }

        /// <summary>
        /// Bindings here name view-model properties as strings, so renaming one of those properties
        /// breaks its binding without a compile error. The root AbsoluteLayout stacks the scroll
        /// view, a toolbar across the bottom 7.5% of the page, and a white loading overlay last, so
        /// the overlay sits on top.
        /// </summary>
        void InitializeComponent()
        {
            var notesHeader = new Style(typeof(Label));
            notesHeader.Setters.Add(new Setter { Property = View.MarginProperty, Value = new Thickness(10, 10, 10, 0) });
            notesHeader.Setters.Add(new Setter { Property = Label.FontAttributesProperty, Value = FontAttributes.Bold });

            var notesInfo = new Style(typeof(Label));
            notesInfo.Setters.Add(new Setter { Property = View.MarginProperty, Value = new Thickness(10, 0, 10, 10) });

            var grayTextColor = new Style(typeof(Label));
            grayTextColor.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = Color.Gray });

            var separatorStyle = new Style(typeof(BoxView));
            separatorStyle.Setters.Add(new Setter { Property = BoxView.ColorProperty, Value = Color.FromHex("#E2E2E2") });
            separatorStyle.Setters.Add(new Setter { Property = VisualElement.WidthRequestProperty, Value = 100.0 });
            separatorStyle.Setters.Add(new Setter { Property = VisualElement.HeightRequestProperty, Value = 1.0 });
            separatorStyle.Setters.Add(new Setter { Property = View.MarginProperty, Value = new Thickness(0, 10) });

            var tagNameStyle = new Style(typeof(Label));
            tagNameStyle.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = Color.Gray });
            tagNameStyle.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = 15.0 });

            var unitStyle = new Style(typeof(Label));
            unitStyle.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = Color.Gray });
            unitStyle.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = 15.0 });

            var claimInfoStyle = new Style(typeof(Label));
            claimInfoStyle.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = 15.0 });
            claimInfoStyle.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = Color.FromHex("#5C5B5C") });
            claimInfoStyle.Setters.Add(new Setter { Property = Label.VerticalTextAlignmentProperty, Value = TextAlignment.Center });

            Resources = new ResourceDictionary();
            Resources.Add("NotesHeader", notesHeader);
            Resources.Add("NotesInfo", notesInfo);
            Resources.Add("GrayTextColor", grayTextColor);
            Resources.Add("SeparatorStyle", separatorStyle);
            Resources.Add("TagNameStyle", tagNameStyle);
            Resources.Add("UnitStyle", unitStyle);
            Resources.Add("ClaimInfoStyle", claimInfoStyle);

            this.SetBinding(Page.TitleProperty, "AlarmOrModuleDescription");

            ContentWrapper = new StackLayout
            {
                Spacing = 0,
                Orientation = StackOrientation.Vertical,
                IsVisible = false
            };

            ConnectionErrorMessage = new CustomConnectionError();
            ConnectionErrorMessage.SetBinding(VisualElement.IsVisibleProperty, "ShowConnectionError");
            ContentWrapper.Children.Add(ConnectionErrorMessage);

            AbnormalDataBanner = new AbnormalDataBanner();
            AbnormalDataBanner.SetBinding(VisualElement.IsVisibleProperty, "ShowAbnormalDataBanner");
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
            iconImage.SetBinding(Element.AutomationIdProperty, "IconPath");
            AbsoluteLayout.SetLayoutBounds(iconImage, new Rectangle(0, 0, 1, 1));
            AbsoluteLayout.SetLayoutFlags(iconImage, AbsoluteLayoutFlags.All);
            iconLayout.Children.Add(iconImage);

            var overlayImage = new Image { Aspect = Aspect.AspectFit };
            overlayImage.SetBinding(Image.SourceProperty, "OverlayPath");
            overlayImage.SetBinding(Element.AutomationIdProperty, "OverlayPath");
            AbsoluteLayout.SetLayoutBounds(overlayImage, new Rectangle(1, 1, 1, 0.9));
            AbsoluteLayout.SetLayoutFlags(overlayImage, AbsoluteLayoutFlags.All);
            iconLayout.Children.Add(overlayImage);

            headerLayout.Children.Add(iconLayout);

            var headerTextLayout = new StackLayout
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
            headerTextLayout.Children.Add(descriptionLabel);

            var tagAndAlarmLabel = new Label
            {
                AutomationId = "LblTagAndAlarmDisplay",
                LineBreakMode = LineBreakMode.NoWrap
            };
            tagAndAlarmLabel.SetBinding(Label.TextProperty, "TagAndAlarmDisplay");
            headerTextLayout.Children.Add(tagAndAlarmLabel);

            var funcClassificationLabel = new Label
            {
                AutomationId = "LblFuncClassification",
                LineBreakMode = LineBreakMode.NoWrap,
                FontAttributes = FontAttributes.Bold
            };
            funcClassificationLabel.SetBinding(Label.TextProperty, "FuncClassification");
            headerTextLayout.Children.Add(funcClassificationLabel);

            var alarmNameLabel = new Label
            {
                AutomationId = "LblAlarmNameAndAttribute",
                LineBreakMode = LineBreakMode.NoWrap
            };
            alarmNameLabel.SetBinding(Label.TextProperty, "AlarmNameAndAttribute");
            headerTextLayout.Children.Add(alarmNameLabel);

            headerLayout.Children.Add(headerTextLayout);
            ContentWrapper.Children.Add(headerLayout);

            // Claim / unclaim
            var claimLayout = new StackLayout { Orientation = StackOrientation.Vertical };
            claimLayout.SetBinding(VisualElement.IsVisibleProperty, "ShowClaimAlarm");

            var claimButton = new CustomButton
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                ClassId = "VisibilityNotDependentOrientation",
                Text = "Claim Alarm",
                AutomationId = "BtnClaimAlarm",
                Margin = new Thickness(10, 10, 10, 0)
            };
            claimButton.SetBinding(Button.CommandProperty, "ClaimAlarmCommand");
            claimButton.SetBinding(VisualElement.IsVisibleProperty, "ShowClaimAlarmButton");
            claimLayout.Children.Add(claimButton);

            var unclaimButton = new CustomButton
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Text = "Unclaim Alarm",
                AutomationId = "BtnUnclaimAlarm",
                ClassId = "VisibilityNotDependentOrientation",
                Margin = new Thickness(10, 10, 10, 0)
            };
            unclaimButton.SetBinding(Button.CommandProperty, "UnclaimAlarmCommand");
            unclaimButton.SetBinding(VisualElement.IsVisibleProperty, "ShowUnclaimAlarmButton");
            claimLayout.Children.Add(unclaimButton);

            var updatingClaimLabel = new Label
            {
                HorizontalTextAlignment = TextAlignment.Center,
                ClassId = "VisibilityNotDependentOrientation",
                Margin = new Thickness(0, 10),
                Text = "Attempting to update alarm claim...",
                AutomationId = "LblAttemptingToUpdate"
            };
            updatingClaimLabel.SetBinding(VisualElement.IsVisibleProperty, "ShowUpdatingClaimMessage");
            claimLayout.Children.Add(updatingClaimLabel);

            ContentWrapper.Children.Add(claimLayout);

            // Claimed alarm info
            var claimedInfoLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                ClassId = "VisibilityNotDependentOrientation",
                BackgroundColor = Color.FromHex("#F2F2F2"),
                Padding = new Thickness(10),
                Margin = new Thickness(0, 10)
            };
            claimedInfoLayout.SetBinding(VisualElement.IsVisibleProperty, "ShowClaimedAlarmInfo");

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

            // Time in
            var timeInSeparator = new BoxView { Style = separatorStyle };
            timeInSeparator.SetBinding(VisualElement.IsVisibleProperty, "TimestampsAvailable");
            ContentWrapper.Children.Add(timeInSeparator);

            var timeInLabel = new Label
            {
                Text = "Time In:",
                AutomationId = "LblTimeInText",
                FontSize = 16,
                Style = grayTextColor,
                Margin = new Thickness(10, 0, 10, 0)
            };
            timeInLabel.SetBinding(VisualElement.IsVisibleProperty, "TimestampsAvailable");
            ContentWrapper.Children.Add(timeInLabel);

            var timeInLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(10, 0, 10, 0)
            };
            timeInLayout.SetBinding(VisualElement.IsVisibleProperty, "TimestampsAvailable");

            var timeInValueLabel = new Label
            {
                AutomationId = "LblTimeInValue",
                FontSize = 22,
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            timeInValueLabel.SetBinding(Label.TextProperty, "AnnLocalTimeStampDisplay");
            timeInLayout.Children.Add(timeInValueLabel);

            var timeInCountDownLabel = new Label
            {
                AutomationId = "LblTimeInValueCountDown",
                Style = grayTextColor,
                VerticalTextAlignment = TextAlignment.End
            };
            timeInCountDownLabel.SetBinding(Label.TextProperty, "TimeInCountDownDisplay");
            timeInLayout.Children.Add(timeInCountDownLabel);

            ContentWrapper.Children.Add(timeInLayout);

            ContentWrapper.Children.Add(new BoxView { Style = separatorStyle });

            // Unit, tag and role
            var unitTagRoleLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(10, 0, 10, 0)
            };
            unitTagRoleLayout.SetBinding(VisualElement.IsVisibleProperty, "ShowUnitTagRole");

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

            // Chart
            CustomChartFilter = new ChartFilterWithCustomFilter { ClassId = "VisibleInLandscape" };
            CustomChartFilter.SetBinding(BindableObject.BindingContextProperty, "CustomChartFilterVm");
            ContentWrapper.Children.Add(CustomChartFilter);

            Chart = new DvSciChart
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = 240,
                ClassId = "VisibleInLandscape",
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

            // Time to respond
            var timeToRespondHeader = new Label
            {
                Text = "Time to Respond:",
                Style = notesHeader,
                ClassId = "VisibilityNotDependentOrientation"
            };
            timeToRespondHeader.SetBinding(VisualElement.IsVisibleProperty, "ShowTimeToRespondPanel");
            ContentWrapper.Children.Add(timeToRespondHeader);

            var timeToRespondLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Style = notesInfo,
                ClassId = "VisibilityNotDependentOrientation"
            };
            timeToRespondLayout.SetBinding(VisualElement.IsVisibleProperty, "ShowTimeToRespondPanel");

            var timeLeftLabel = new Label();
            timeLeftLabel.SetBinding(Label.TextProperty, "TimeLeftToRespondDisplay");
            timeToRespondLayout.Children.Add(timeLeftLabel);

            var timeToRespondLabel = new Label { Style = grayTextColor };
            timeToRespondLabel.SetBinding(Label.TextProperty, "TimeToRespondText");
            timeToRespondLayout.Children.Add(timeToRespondLabel);

            ContentWrapper.Children.Add(timeToRespondLayout);

            // Notes
            var consequenceHeader = new Label
            {
                Text = "Consequence of Inaction:",
                Style = notesHeader,
                ClassId = "VisibilityNotDependentOrientation"
            };
            consequenceHeader.SetBinding(VisualElement.IsVisibleProperty, "ShowConsequenceOfInaction");
            ContentWrapper.Children.Add(consequenceHeader);

            var consequenceLabel = new Label
            {
                Style = notesInfo,
                ClassId = "VisibilityNotDependentOrientation"
            };
            consequenceLabel.SetBinding(Label.TextProperty, "ConsequenceOfInaction");
            consequenceLabel.SetBinding(VisualElement.IsVisibleProperty, "ShowConsequenceOfInaction");
            ContentWrapper.Children.Add(consequenceLabel);

            var recommendedActionHeader = new Label
            {
                Text = "Recommended Action:",
                Style = notesHeader,
                ClassId = "VisibilityNotDependentOrientation"
            };
            recommendedActionHeader.SetBinding(VisualElement.IsVisibleProperty, "ShowRecommendedAction");
            ContentWrapper.Children.Add(recommendedActionHeader);

            var recommendedActionLabel = new Label
            {
                Style = notesInfo,
                ClassId = "VisibilityNotDependentOrientation"
            };
            recommendedActionLabel.SetBinding(Label.TextProperty, "RecommendedAction");
            recommendedActionLabel.SetBinding(VisualElement.IsVisibleProperty, "ShowRecommendedAction");
            ContentWrapper.Children.Add(recommendedActionLabel);

            var probableCauseHeader = new Label
            {
                Text = "Probable Cause:",
                Style = notesHeader,
                ClassId = "VisibilityNotDependentOrientation"
            };
            probableCauseHeader.SetBinding(VisualElement.IsVisibleProperty, "ShowProbableCause");
            ContentWrapper.Children.Add(probableCauseHeader);

            var probableCauseLabel = new Label
            {
                Style = notesInfo,
                ClassId = "VisibilityNotDependentOrientation"
            };
            probableCauseLabel.SetBinding(Label.TextProperty, "ProbableCause");
            probableCauseLabel.SetBinding(VisualElement.IsVisibleProperty, "ShowProbableCause");
            ContentWrapper.Children.Add(probableCauseLabel);

            var designInformationHeader = new Label
            {
                Text = "Design Information:",
                Style = notesHeader,
                ClassId = "VisibilityNotDependentOrientation"
            };
            designInformationHeader.SetBinding(VisualElement.IsVisibleProperty, "ShowDesignInformation");
            ContentWrapper.Children.Add(designInformationHeader);

            var designInformationLabel = new Label
            {
                Style = notesInfo,
                ClassId = "VisibilityNotDependentOrientation"
            };
            designInformationLabel.SetBinding(Label.TextProperty, "DesignInformation");
            designInformationLabel.SetBinding(VisualElement.IsVisibleProperty, "ShowDesignInformation");
            ContentWrapper.Children.Add(designInformationLabel);

            MainScrollView = new ScrollView
            {
                Padding = new Thickness(0, 0, 0, 70),
                Content = ContentWrapper
            };
            AbsoluteLayout.SetLayoutFlags(MainScrollView, AbsoluteLayoutFlags.All);
            AbsoluteLayout.SetLayoutBounds(MainScrollView, new Rectangle(1, 1, 1, 1));

            // Toolbar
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
                Source = "Share.png",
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
                Source = "Refresh.png",
                Margin = new Thickness(10, 0, 10, 0)
            };
            var refreshTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            refreshTap.SetBinding(TapGestureRecognizer.CommandProperty, "RefreshCommand");
            RefreshImage.GestureRecognizers.Add(refreshTap);
            Toolbar.Children.Add(RefreshImage);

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
            loadingLayout.SetBinding(VisualElement.IsVisibleProperty, "ShowLoading");

            ActivityIndicator = new ActivityIndicator
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Color = Color.Gray
            };
            AbsoluteLayout.SetLayoutFlags(ActivityIndicator, AbsoluteLayoutFlags.All);
            AbsoluteLayout.SetLayoutBounds(ActivityIndicator, new Rectangle(1, 1, 1, 1));
            ActivityIndicator.SetBinding(ActivityIndicator.IsRunningProperty, "ShowLoading");
            loadingLayout.Children.Add(ActivityIndicator);

            var rootLayout = new AbsoluteLayout();
            rootLayout.Children.Add(MainScrollView);
            rootLayout.Children.Add(Toolbar);
            rootLayout.Children.Add(loadingLayout);

            Content = rootLayout;
        }

        object IViewFor.ViewModel
        {
            get => ViewModel;
            // The setter casts, so assigning an object of any other type throws
            // InvalidCastException.
            set => ViewModel = (AnnAlarmDetailsViewModel)value;
        }

        public AnnAlarmDetailsViewModel ViewModel { get; set; }
    }
}

using System;
using System.ComponentModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Velledex.DeltaVMobile.Custom;
using Velledex.DeltaVMobile.Events;
using Velledex.DeltaVMobile.Infrastructure;
using Velledex.DeltaVMobile.Resources;
using Velledex.DeltaVMobile.Service;
using Velledex.DeltaVMobile.Service.RestServices;
using Velledex.DeltaVMobile.ViewModels;
using ReactiveUI;
using Splat;
using Xamarin.Forms;

namespace Velledex.DeltaVMobile.Views
{
    [DefaultRegistration]
    public partial class AnnAlarmDetailsPage : OrientationAwarePage, IViewFor<AnnAlarmDetailsViewModel>, IActivatableView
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

        public AnnAlarmDetailsPage()
        {
            InitializeComponent();

            Chart.ZoomExtents();

            this.WhenActivated(disposables =>
            {
                OnBindViewModel();
                // Runs once on activation with the current connectivity; the IsConnected watch
                // below keeps it in step afterwards.
                OnDetailsReceived(this.Get<IConnectivityQueryService>().IsConnected);

                Observable.Merge(
                                ViewModel.WhenAnyValue(
                                    vm => vm.AnnAlarmChartOrientation)
                                .Select(_ => Unit.Default),
                                ViewModel.WhenAnyValue(
                                    vm => vm.AnnAlarmChartWorkArea)
                                .Select(_ => Unit.Default))
                                .Subscribe(_ =>
                                {
                                    // Old data is cleared before the axes and reload, so a
                                    // rotation or work-area switch never shows history from the
                                    // previous layout.
                                    ViewModel.ClearChartData();
                                    // Axes without a GrowBy get an empty range before loading, so
                                    // the load starts with padding set on both axes.
                                    if (Chart.XAxis.GrowBy == null)
                                    {
                                        Chart.XAxis.GrowBy = ViewModel.EmptyDoubleRange();
                                    }

                                    if (Chart.YAxis.GrowBy == null)
                                    {
                                        Chart.YAxis.GrowBy = ViewModel.EmptyDoubleRange();
                                    }

                                    ViewModel.LoadChartData(
                                        ViewModel.AnnAlarmChartOrientation == PageOrientation.Portrait,
                                        () => {
                                            // A negative width means the wrapper has not been laid
                                            // out yet; the seven series are hidden so nothing
                                            // draws against an unsized chart. Indexes 0 to 6 must
                                            // exist in CurrentRenderableSeries or this throws.
                                            if (ContentWrapper.Width < 0)
                                            {
                                                Chart.CurrentRenderableSeries[0].IsVisible = false;
                                                Chart.CurrentRenderableSeries[1].IsVisible = false;
                                                Chart.CurrentRenderableSeries[2].IsVisible = false;
                                                Chart.CurrentRenderableSeries[3].IsVisible = false;
                                                Chart.CurrentRenderableSeries[4].IsVisible = false;
                                                Chart.CurrentRenderableSeries[5].IsVisible = false;
                                                Chart.CurrentRenderableSeries[6].IsVisible = false;
                                            }
                                        });

                                    // The filter strip follows the wrapper's width, not the
                                    // chart's fixed request, so it spans the page in landscape.
                                    ContentWrapper.WhenAnyValue(cw => cw.Width).Where(w => w != Chart.WidthRequest).Select(w => w).Subscribe( wr =>
                                    {
                                        CustomChartFilter.WidthRequest = wr;
                                    });

                                    // Each orientation or work-area change adds another
                                    // subscription here and to the width watch above; neither is
                                    // added to disposables, so earlier ones stay live and
                                    // LoadChartData runs once per accumulated subscription when
                                    // the time range changes.
                                    this.WhenAnyValue(v => v.ViewModel.CustomChartFilterVm.RelativeTimeRange)
                                        .Subscribe(_ =>
                                        {
                                            ViewModel.LoadChartData(
                                                ViewModel.AnnAlarmChartOrientation ==
                                                PageOrientation.Portrait);
                                        });
                                    
                                }).DisposeWith(disposables);

                // When claim or unclaim updates the ViewModel, detail properties also updated - causing a refresh.
                ViewModel.WhenAnyValue(vm => vm.AlarmDetails).Where(ad => ad != null)
                    .Subscribe(v => { UpdateInstanceDependentText(); }).DisposeWith(disposables);

                ViewModel.WhenAnyValue(vm => vm.IsConnected)
                    .Subscribe(isConnected => OnDetailsReceived(isConnected))
                    .DisposeWith(disposables);
            });
        }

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

        void UpdateInstanceDependentText()
        {
        }

        /// <summary>
        /// Called when leaving the page; it clears the group and path permissions and then stops
        /// the ViewModel's polling.
        /// </summary>
        void GoBackAction()
        {
            ViewModel.PermissionsInactiveForGroupAndPath();
            ViewModel.StopPolling();
        }

        /// <summary>
        /// Writing IsConnected back to the ViewModel re-fires its WhenAnyValue watch, which calls
        /// this method again with the same value.
        /// </summary>
        void OnDetailsReceived(bool isConnected)
        {
            ViewModel.IsConnected = isConnected;

            // When we're hydrated from cache, we may not have these details until the rest service provides them
            if (ViewModel.AlarmDetails == null ||
                ViewModel.AlarmDetails.ClaimedTimestamp.Year < 2000 || ViewModel.PrimaryUnit == null ||
                ViewModel.PrimaryUnit.Equals(string.Empty))
            {
                return;
            }
        }

        void OnBindViewModel()
        {
            // With no details loaded, the share and refresh toolbar is hidden and any error text
            // on this page and its parent pages is cleared.
            if (ViewModel.AlarmDetails == null)
            {
                Toolbar.IsVisible = false;
                ScheduleErrors();
            }
            else
            {
                // The message handler is registered only when details exist, keyed by the runtime
                // platform.
                DeltaVApplicationBase.Instance.SubscribeForMessageReceivedEvent<DisplayDeltaVMessageEventArgs>(
                    Device.RuntimePlatform, DvMessageReceived);
            }

            ScheduleRenderChart();
        }

        async void ScheduleErrors()
        {
            Page page = this;
            // Walks up the Parent chain, clearing DisplayedErrorMessage on every
            // OrientationAwarePage with a non-empty message.
            while (page != null)
            {
                if (page is OrientationAwarePage p)
                {
                    if (p.DisplayedErrorMessage.Any())
                    {
                        p.DisplayedErrorMessage = string.Empty;
                    }
                }

                page = page.Parent as Page;
            }
        }

        private void DvMessageReceived(object sender, PropertyChangedEventArgs e)
        {
        }

        void ScheduleRenderChart()
        {
            const int delay = 1000;
            // Returning false makes this a one-shot timer that fires once, one second after
            // activation.
            Device.StartTimer(TimeSpan.FromMilliseconds(delay), () =>
            {
                return false;
            });
        }
        
        /// <summary>
        /// Chart sizing is reapplied on every layout change; an exception is logged instead of
        /// thrown, so a failed resize does not break the layout pass.
        /// </summary>
        protected override void HandleLayoutChanged(double width)
        {
            base.HandleLayoutChanged(width);

            try
            {
                if (Chart != null) HandleChartOnOrientation(Orientation == PageOrientation.Portrait);
            }
            catch (Exception e)
            {
                Locator.Current.GetService<IUserLogService>()?.LogException(e);
            }
        }

        /// <summary>
        /// Sizes for tablet landscape are 250 by 240, phone landscape 190 by 160, portrait 160 by
        /// 160. The time filter shows only in landscape.
        /// </summary>
        private void HandleChartOnOrientation(bool isPortrait)
        {
            CustomChartFilter.IsVisible = !isPortrait;

            if (!isPortrait && DeviceHelper.DeviceScreenType == DvDeviceHelper.ScreenType.Tablet)
            {
                Chart.SetValue(VisualElement.HeightRequestProperty, 240.0);
                Chart.SetValue(VisualElement.WidthRequestProperty, 250.0);
            }
            else if (!isPortrait)
            {
                Chart.SetValue(VisualElement.HeightRequestProperty, 160.0);
                Chart.SetValue(VisualElement.WidthRequestProperty, 190.0);
            }
            else
            {
                Chart.SetValue(VisualElement.HeightRequestProperty, 160.0);
                Chart.SetValue(VisualElement.WidthRequestProperty, 160.0);
            }
        }
    }
}

/*
 * Shows one parameter's details: a chart, its conditions, alarms and notifications, and its
 * process values, all bound to a ParameterDetailsViewModel. The constructor builds the list row
 * templates in code and a chart height helper. OnAppearing wires the page to the view model in a
 * fixed order: binding context, error handler, chart filter, process value subscriptions, then the
 * timer. OnDisappearing undoes that wiring. Until the page appears again, errors are no longer
 * shown here and process value changes no longer reach the labels. Orientation changes go through
 * ConfigureLayout, which resizes the chart, rearranges the content and shows the toolbar only in
 * portrait.
 */
using Velledex.DeltaVMobile.Custom;
using Velledex.DeltaVMobile.Extensions;
using Velledex.DeltaVMobile.Infrastructure;
using Velledex.DeltaVMobile.Utilities;
using Velledex.DeltaVMobile.ViewModels;
using ReactiveUI;
using Splat;
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.PlatformConfiguration;

namespace Velledex.DeltaVMobile.Views
{
    /// <summary>
    /// The view that represents the details of the chosen parameter.
    /// </summary>
    [DefaultRegistration]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ParameterDetailsPage : OrientationAwarePage, IViewFor<ParameterDetailsViewModel>
    {
        /// <summary>
        /// Built once in the constructor from the device info service and the scroll view padding,
        /// and reused for every orientation change.
        /// </summary>
        private readonly ChartHeightHelper _chartHeightHelper;
        /// <summary>
        /// Registration of OnConnectionError on the shared error interaction; it exists only
        /// between OnAppearing and OnDisappearing.
        /// </summary>
        private IDisposable _errorsHandler;
        /// <summary>
        /// Holds the three process value subscriptions of the current appearance.
        /// </summary>
        private readonly CompositeDisposable _processDataSubscriptions = new CompositeDisposable();

        public ParameterDetailsPage()
        {
            // The navigation bar is hidden before the XAML is loaded, so the page never lays out
            // with one.
            NavigationPage.SetHasNavigationBar(this, false);
            InitializeComponent();

            // Rows are built in code rather than XAML; see CreateConditionCell,
            // CreateAlarmItemTemplate and CreateNotificationCell.
            ConditionTemplate =
                new DataTemplate(CreateConditionCell);
            ConditionsList.ItemTemplate = ConditionTemplate;
            AlarmsList.ItemTemplate = CreateAlarmItemTemplate();
            NotificationsList.ItemTemplate = new DataTemplate(CreateNotificationCell);

            IDeviceInfoWrapper deviceInfo = Locator.Current.GetService<IDeviceInfoWrapper>();
            _chartHeightHelper = new ChartHeightHelper(deviceInfo)
            {
                Thickness = MainScrollView.Padding
            };

            // Title changes are routed to SetPageTitle through TitlePropertyChanged.
            PropertyChanged += TitlePropertyChanged;
        }

        ~ParameterDetailsPage()
        {
            // Detaches the Title handler that the constructor attached.
            PropertyChanged -= TitlePropertyChanged;
        }

        public override void ConfigureLayout(Orientation newOrientation, Orientation oldOrientation)
        {
            // One request carries both orientations and the content wrapper to the chart height
            // helper and to LandscapeViewHelper.
            var request = new LayoutRequest
            {
                NewOrientation = newOrientation,
                OldOrientation = oldOrientation,
                ContentWrapper = ContentWrapper
            };

            _chartHeightHelper.ChartHeightRequest(request, Chart, nameof(ParameterDetailsPage));

            LandscapeViewHelper.ConfigureLayout(request, true, false);

            // The view model receives the new orientation before alarm visibility is recomputed.
            ViewModel.Orientation = newOrientation;
            ViewModel.UpdateAlarmVisibility();

            // The toolbar is visible only in portrait and is hidden in landscape.
            Toolbar.IsVisible = newOrientation == Orientation.Portrait;
        }

        public async Task UpdateUIHackHandler()
        {
            // Copies each process value into its label: entry i goes to the third child of the
            // StackLayout at root grid child i + 1. For example, ProcessDatas[0] lands in
            // rootGrid.Children[1].Children[2].
            for (int i = 0; i < ViewModel.ProcessDatas.Count; i++)
            {
                // Nothing is written unless the page content is a Grid.
                if (!(Content is Grid rootGrid)) continue;

                string dataValue = ViewModel.ProcessDatas[i].Value;

                // Blank values are skipped, so the label keeps the text it already shows.
                if (string.IsNullOrWhiteSpace(dataValue)) continue;

                ((rootGrid.Children[i + 1] as StackLayout)?.Children[2] as Label).Text = dataValue;
            }
        }
        protected override void OnAppearing()
        {
            // Assigned on each appearance, so the XAML bindings follow whichever view model is
            // current.
            BindingContext = ViewModel;
            ViewModel.DetailsLoaded = false;
            // The shared error interaction is handled by this page only while it is shown.
            _errorsHandler = Interactions.Errors.RegisterHandler(OnConnectionError);

            // Select the correct view mode button based on current view mode 
            CustomChartFilter.SetCustomSwitchViewModel(((ParameterDetailsViewModel)BindingContext).ChartSwitch.ViewModel);

            // The process value subscriptions are created before the timer is started.
            UpdateUIHack();
            ViewModel.Orientation = Orientation;
            ContentWrapper.IsVisible = true;

            ViewModel.KickStartTimer();

            // Appearing in landscape gets no orientation change event, so the landscape layout is
            // applied here with the current and previous orientation.
            if (Orientation == Orientation.Landscape)
            {
                ConfigureLayout(Orientation, OldOrientation);
                OnLandscape();
            }

            base.OnAppearing();
        }

        /// <summary>
        /// Only changes to Title matter; every other property change is ignored.
        /// </summary>
        private void TitlePropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(Title))
            {
                SetPageTitle();
            }
        }

        protected override void OnDisappearing()
        {
            // Each resource acquired in OnAppearing is released here. Clear, unlike Dispose,
            // disposes the subscriptions and leaves the composite usable for the next appearance.
            ViewModel.StopTimer();
            ViewModel.DisposeTask();
            _errorsHandler?.Dispose();
            _processDataSubscriptions.Clear();

            base.OnDisappearing();
        }

        private void UpdateUIHack()
        {
            try
            {
                // A new command is created on every appearance; the WhenAnyValue subscriptions
                // below are disposed in OnDisappearing, so none from earlier appearances stay
                // attached.
                UpdateProcessData = ReactiveCommand.CreateFromTask(UpdateUIHackHandler);

                // With a subscriber on ThrownExceptions, errors from UpdateUIHackHandler are
                // observed and dropped. They do not reach ReactiveUI's default exception handler.
                UpdateProcessData.ThrownExceptions.Subscribe(exception =>
                {
                });

                // Exactly three process values are watched, also those still blank when the page
                // appears, so they show once the data arrives; fewer than three entries throws and
                // is swallowed below.
                this.WhenAnyValue(x => x.ViewModel.ProcessDatas[0].Value)
                    .Select(x => Unit.Default)
                    .InvokeCommand(UpdateProcessData)
                    .DisposeWith(_processDataSubscriptions);

                // Same chain as above, for the second process value.
                this.WhenAnyValue(x => x.ViewModel.ProcessDatas[1].Value)
                    .Select(x => Unit.Default)
                    .InvokeCommand(UpdateProcessData)
                    .DisposeWith(_processDataSubscriptions);

                // Same chain as above, for the third process value.
                this.WhenAnyValue(x => x.ViewModel.ProcessDatas[2].Value)
                    .Select(x => Unit.Default)
                    .InvokeCommand(UpdateProcessData)
                    .DisposeWith(_processDataSubscriptions);
            }
            catch (Exception)
            {
            }
        }

        #region Connection error

        /// <summary>
        /// Reports the communication error and shows the connection error banner.
        /// </summary>
        /// <param name="interaction">The interaction carrying the error.</param>
        private void OnConnectionError(IInteractionContext<Exception, ErrorRecoveryOption> interaction)
        {
            // The error is reported only when the interaction carries an exception; the banner is
            // shown either way.
            if (interaction?.Input != null)
            {
                interaction.Input.Report<ParameterDetailsPage>(".ctor", $"User is going to see the communication error because of this: {interaction.Input.Message}");
            }

            ViewModel.ToggleConnectionErrorBanner(true);
            // Abort is returned to whoever raised the error, so it does not retry.
            interaction.SetOutput(ErrorRecoveryOption.Abort);
        }

        #endregion

        #region Templates

        /// <summary>
        /// Creates the template of an alarm row: icon, alarm name and elapsed time.
        /// </summary>
        /// <returns>The alarm row template.</returns>
        private DataTemplate CreateAlarmItemTemplate()
        {
            // Each row is a one-row grid. A 10-unit icon column is followed by two star columns
            // that split the rest equally: in a 210-unit row each gets 97 units, after the two
            // 6-unit spacings.
            return new DataTemplate(() =>
            {
                var alarmRowGrid = new Grid
                {
                    ColumnSpacing = 6,
                    RowSpacing = 0,
                    RowDefinitions = { new RowDefinition { Height = GridLength.Auto } },
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = new GridLength(10) },
                        new ColumnDefinition { Width = GridLength.Star },
                        new ColumnDefinition { Width = GridLength.Star }
                    }
                };

                var icon = new Image
                {
                    HeightRequest = 5,
                    Aspect = Aspect.AspectFit
                };
                // Bound to the row item's Icon; the image sits in a ContentView in column 0.
                icon.SetBinding(Image.SourceProperty, "Icon");
                var iconView = new ContentView { Content = icon };
                iconView.SetValue(Grid.RowProperty, 0);
                iconView.SetValue(Grid.ColumnProperty, 0);
                alarmRowGrid.Children.Add(iconView);

                var alarmNameLabel = new Label();
                alarmNameLabel.SetBinding(Label.TextProperty, "AlarmNameNew");
                // The alarm name and the elapsed time share the AlarmsLines style.
                alarmNameLabel.Style = FindStyle("AlarmsLines");
                var alarmNameLayout = new StackLayout { Orientation = StackOrientation.Vertical, Spacing = 0 };
                alarmNameLayout.SetValue(Grid.RowProperty, 0);
                alarmNameLayout.SetValue(Grid.ColumnProperty, 1);
                alarmNameLayout.Children.Add(alarmNameLabel);
                alarmRowGrid.Children.Add(alarmNameLayout);

                var timeAgoLabel = new Label();
                timeAgoLabel.SetBinding(Label.TextProperty, "TimeAgo");
                timeAgoLabel.Style = FindStyle("AlarmsLines");
                var timeAgoLayout = new StackLayout { Orientation = StackOrientation.Vertical, Spacing = 0 };
                timeAgoLayout.SetValue(Grid.RowProperty, 0);
                timeAgoLayout.SetValue(Grid.ColumnProperty, 2);
                timeAgoLayout.Children.Add(timeAgoLabel);
                alarmRowGrid.Children.Add(timeAgoLayout);

                return new ViewCell { View = alarmRowGrid };
            });
        }

        /// <summary>
        /// Looks up a style in the page resources first and then in the application resources.
        /// </summary>
        /// <param name="key">The resource key.</param>
        /// <returns>The style, or null when it is not found.</returns>
        private Style FindStyle(string key)
        {
            // Page resources win over application resources. If the page holds the key with a
            // non-Style value, the method returns null and never looks in the application
            // resources.
            if (Resources != null && Resources.TryGetValue(key, out var localResource))
            {
                return localResource as Style;
            }

            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out var innerResource))
            {
                return innerResource as Style;
            }

            // A null result leaves the label on its default style.
            return null;
        }

        /// <summary>
        /// Kept as a property so the same condition template is both assigned to ConditionsList and
        /// exposed.
        /// </summary>
        public DataTemplate ConditionTemplate { get; }

        private object CreateConditionCell()
        {
            var layout = new AbsoluteLayout();
            // All flags make layout bounds proportional, so 1,1 means the whole available size.
            AbsoluteLayout.SetLayoutFlags(layout, AbsoluteLayoutFlags.All);

            var abnormalSign = new Image
            {
                Source = ImageSource.FromFile("abnormal_sign"),
                AutomationId = "abnormal_sign",
                Aspect = Aspect.AspectFit,
                HorizontalOptions = LayoutOptions.Start
            };
            // The sign is sized proportionally to fill the cell and aligned to the start.
            AbsoluteLayout.SetLayoutBounds(abnormalSign, new Rectangle(0d, 0d, 1d, 1d));
            AbsoluteLayout.SetLayoutFlags(abnormalSign, AbsoluteLayoutFlags.All);
            layout.Children.Add(abnormalSign);

            // Added after the sign, so the name is drawn over it, shifted 20 units to the right.
            var conditionName = new Label
            {
                AutomationId = "LblConditionName",
                Style = FindStyle("ConditionsLines"),
                Margin = new Thickness(20d, 0d, 0d, 0d)
            };
            conditionName.SetBinding(Label.TextProperty, "ConditionName");
            layout.Children.Add(conditionName);

            return new ViewCell { View = layout };
        }

        /// <summary>
        /// Creates a notification row: the flag with its overlay, the title with an arrow, and the
        /// time since the notification.
        /// </summary>
        private object CreateNotificationCell()
        {
            var cell = new ViewCell();

            // The three columns are 35 units, the rest, and 30 units. The rows split the height
            // 3:2:2, so a 70-unit cell gets rows of 30, 20 and 20. No child is placed in the third
            // row.
            var grid = new Grid { RowSpacing = 0d };
            grid.SetBinding(Element.AutomationIdProperty, "ListTitle");
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(35) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(30) });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(3, GridUnitType.Star) });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(2, GridUnitType.Star) });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(2, GridUnitType.Star) });

            var flagLayout = new AbsoluteLayout();
            Grid.SetRow(flagLayout, 0);
            Grid.SetColumn(flagLayout, 0);

            var flagImage = new Image
            {
                Source = "cn_flag",
                AutomationId = "cn_flag",
                Aspect = Aspect.AspectFit
            };
            // The flag takes 90 percent of the flag area's height.
            AbsoluteLayout.SetLayoutBounds(flagImage, new Rectangle(0d, 0d, 1d, 0.9));
            AbsoluteLayout.SetLayoutFlags(flagImage, AbsoluteLayoutFlags.All);
            flagLayout.Children.Add(flagImage);

            var overlayImage = new Image();
            overlayImage.SetBinding(Image.SourceProperty, "OverlayPath");
            overlayImage.SetBinding(Element.AutomationIdProperty, "OverlayPath");
            overlayImage.HeightRequest = 5d;
            overlayImage.Aspect = Aspect.AspectFit;
            // The overlay is bound to the item's OverlayPath and sized at 110 percent of the
            // height, so it reaches past the flag.
            AbsoluteLayout.SetLayoutBounds(overlayImage, new Rectangle(0d, 0d, 1d, 1.1));
            AbsoluteLayout.SetLayoutFlags(overlayImage, AbsoluteLayoutFlags.All);
            flagLayout.Children.Add(overlayImage);
            grid.Children.Add(flagLayout);

            var titleLabel = new Label();
            titleLabel.SetBinding(Label.TextProperty, "Title");
            titleLabel.AutomationId = "LblNotificationTitle";
            Grid.SetColumn(titleLabel, 1);
            Grid.SetRow(titleLabel, 0);
            titleLabel.Style = FindStyle("NotificationTitle");
            // The title, the arrow and the time each get their own recognizer, so a tap on any of
            // them selects the notification.
            titleLabel.GestureRecognizers.Add(CreateSelectionTap());
            grid.Children.Add(titleLabel);

            var arrowLabel = new Label { Text = ">" };
            Grid.SetColumn(arrowLabel, 2);
            Grid.SetRow(arrowLabel, 0);
            arrowLabel.HorizontalOptions = LayoutOptions.Center;
            arrowLabel.GestureRecognizers.Add(CreateSelectionTap());
            grid.Children.Add(arrowLabel);

            var minutesAgoLabel = new Label();
            minutesAgoLabel.SetBinding(Label.TextProperty, "MinutesAgo");
            minutesAgoLabel.AutomationId = "LblNotificationMinutesAgo";
            minutesAgoLabel.HorizontalOptions = LayoutOptions.Start;
            Grid.SetColumn(minutesAgoLabel, 1);
            Grid.SetRow(minutesAgoLabel, 1);
            minutesAgoLabel.Style = FindStyle("TimeAgo");
            minutesAgoLabel.GestureRecognizers.Add(CreateSelectionTap());
            grid.Children.Add(minutesAgoLabel);

            cell.View = grid;
            return cell;
        }

        /// <summary>
        /// Builds a new recognizer on every call, one for each view that uses it.
        /// </summary>
        private TapGestureRecognizer CreateSelectionTap()
        {
            var tap = new TapGestureRecognizer();
            // The command is taken from the element named DetailsPage, which is looked up with
            // FindByName. The cell's own BindingContext is the row item, not the view model.
            tap.SetBinding(TapGestureRecognizer.CommandProperty,
                new Binding("BindingContext.NotificationSelectedCommand", source: FindByName("DetailsPage")));
            // The "." path passes the tapped row's item as the command parameter.
            tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
            return tap;
        }

        #endregion

        #region IViewFor
        /// <summary>
        /// The non-generic setter casts, so assigning another view model type throws
        /// InvalidCastException.
        /// </summary>
        object IViewFor.ViewModel { get => ViewModel; set => ViewModel = (ParameterDetailsViewModel)value; }
        public ParameterDetailsViewModel ViewModel { get; set; }
        #endregion

        /// <summary>
        /// Replaced on every appearance by UpdateUIHack and run each time a watched process value
        /// changes.
        /// </summary>
        public ReactiveCommand<Unit, Unit> UpdateProcessData { get; set; }
        public IReactiveCommand UpdateChartSeries { get; set; }
        private double MajorStep { get; set; }
    }
}

/*
 * Shows the alarm list of an AlarmListViewModel and moves the user to an alarm's details.
 * OnAppearing connects the view model to the list and the alarm-type switch, registers a handler
 * for communication errors, and starts the timer and the load. OnDisappearing stops the timer and
 * the task. A tapped alarm's type picks a detail view model from the service locator; it gets the
 * alarm's Id and is pushed through the navigation service. Orientation changes adjust the refresh
 * image margin and redraw the list.
 */
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;

using Xamarin.Forms;

using Velledex.DeltaVMobile.Custom;
using Velledex.DeltaVMobile.Extensions;
using Velledex.DeltaVMobile.Infrastructure;
using Velledex.DeltaVMobile.ViewModels;
using ReactiveUI;
using Splat;
using Xamarin.Forms.Xaml;

namespace Velledex.DeltaVMobile.Views
{
    [DefaultRegistration]
    public partial class AlarmListPage : OrientationAwarePage, IViewFor<AlarmListViewModel>
    {
        /// <summary>
        /// True only between OnAppearing and OnDisappearing; OnLandscape reads it to ignore
        /// rotations while the page is hidden.
        /// </summary>
        private bool _isCurrentlyAppeared = false;
        protected override void OnAppearing()
        {
            // Bind to this View's view model
            this.BindingContext = this.ViewModel;

            this.AlarmTypeSwitch.ViewModel = this.ViewModel.SwitchViewModel;

            this.AlarmLv.ItemsSource = this.ViewModel.FilteredAlarms;

            // Communication errors go to this page while it is shown; OnDisappearing disposes the
            // registration.
            Interactions.Errors.RegisterHandler(
                interaction =>
                {
                    // Logs the error text before the user sees it; the null-conditional calls skip
                    // logging when the interaction or its input is null.
                    interaction?.Input?.Report<AlarmListPage>(".ctor", $"User is going to see the communication error because of this: {interaction.Input.Message}");

                    ViewModel.ToggleConnectionErrorBanner(true);

                    // Answers the interaction with Abort once the banner has been turned on.
                    interaction.SetOutput(ErrorRecoveryOption.Abort);
                })
                .DisposeWith(disposables);

            ViewModel.KickStartTimer();

            ViewModel.RunLoad = true;

            this.Title = this.ViewModel.PageTitle;
            ContentWrapper.IsVisible = true;

            // Set only after the list, handler and timer are wired, so a landscape change during
            // setup does nothing.
            _isCurrentlyAppeared = true;
            base.OnAppearing();
        }
        protected override void OnDisappearing()
        {
            // Timer and task are stopped each time the page hides, and OnAppearing starts the
            // timer again.
            ViewModel.StopTimer();
            ViewModel.DisposeTask();
            _isCurrentlyAppeared = false;
            this.Title = null;


            base.OnDisappearing();
        }

        protected override void OnLandscape()
        {
            if (!_isCurrentlyAppeared)
                return;

            base.OnLandscape();
            this.SetTitleBarVisibility(true);
        }

        public override void ConfigureLayout(Orientation newOrientation, Orientation oldOrientation)
        {


            // Example: going from portrait to landscape gives a margin of 7; going back gives 10.
            if (newOrientation != oldOrientation)
                this.RefreshImage.Margin = newOrientation == Orientation.Landscape ? new Thickness(7) : new Thickness(10);

            // Begin followed at once by End makes the list redraw its rows for the new layout.
            AlarmLv.BeginRefresh();
            AlarmLv.EndRefresh();

        }

        public AlarmListPage()
        {

            this.InitializeComponent();

            AlarmLv.ItemTapped += (sender, args) => ItemTapped(args);

            // Clearing the selection keeps rows from staying highlighted and lets the same row be
            // tapped again; navigation is done in ItemTapped.
            AlarmLv.ItemSelected += (sender, e) => ((ListView)sender).SelectedItem = null;


        }

        /// <summary>
        /// Rows with an Id of 0 are skipped, and a non-AlarmViewModel item is skipped too.
        /// </summary>
        private void ItemTapped(ItemTappedEventArgs args)
        {
            // Cast item tapped
            AlarmViewModel item = args.Item as AlarmViewModel;

            // Avoid tap on add item button
            if (item == null || item.Id == 0)
                return;

            // Get alarm detail view model
            BaseAlarmDetailViewModel viewModel = GetAlarmDetailViewModel(item.AlarmType);

            // Set alarm identifier
            viewModel.Id = item.Id;

            // Push view
            Locator.Current.GetService<INavigationService<ReactiveObject>>()
                .PushAsync(viewModel);
        }

        /// <summary>
        /// "Annunciated" resolves AnnAlarmDetailsViewModel and "Suppressed" resolves
        /// SupAlarmDetailsViewModel; the match is case-sensitive.
        /// </summary>
        private BaseAlarmDetailViewModel GetAlarmDetailViewModel(string alarmType)
        {
            switch (alarmType)
            {
                case "Annunciated":
                    return Locator.Current.GetService<AnnAlarmDetailsViewModel>();
                case "Suppressed":
                    return Locator.Current.GetService<SupAlarmDetailsViewModel>();                
            }

            // Any other type string, including null, reaches here and throws, so the tap opens no
            // page.
            throw new ArgumentOutOfRangeException(nameof(alarmType), alarmType, null);
        }

        public AlarmListViewModel ViewModel
        {
            get;
            set;
        }

        object IViewFor.ViewModel
        {
            get => ViewModel;
            set => ViewModel = (AlarmListViewModel)value;
        }
    }
}

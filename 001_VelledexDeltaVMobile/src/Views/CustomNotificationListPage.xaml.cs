using Velledex.DeltaVMobile.Custom;
using Velledex.DeltaVMobile.Infrastructure;
using Velledex.DeltaVMobile.ViewModels;
using System;
using System.Reactive.Disposables;
using Xamarin.Forms;
using ReactiveUI;
using Splat;
using Velledex.DeltaVMobile.Extensions;
using Velledex.DeltaVMobile.ViewModels.CustomNotificationPage;
using Velledex.DeltaVMobile.ViewModels.WatchListPage;

namespace Velledex.DeltaVMobile.Views
{
    [LockPotraitOrientation, DefaultRegistrationAttribute]
    public partial class CustomNotificationListPage : OrientationAwarePage, IViewFor<CustomNotificationListViewModel>
    {
        // This boolean is needed because the class is singleton and the behavior
        // is changed when the onLandscape occurs
        private bool _isCurrentlyAppeared;

        public CustomNotificationListPage()
        {
            InitializeComponent();
            ParameterLv.ItemTapped += (sender, args) => ItemTapped(args);
            // Clearing the selection means tapping the same row again still raises ItemTapped and
            // avoids leaving a highlighted row.
            ParameterLv.ItemSelected += (sender, e) => ((ListView) sender).SelectedItem = null;
        }

        private void ItemTapped(ItemTappedEventArgs args)
        {
            // Rows of any other type are ignored, so only WatchItemViewModel rows open details.
            if (!(args.Item is WatchItemViewModel viewModel))
            {
                return;
            }

            var navigationService = Locator.Current.GetService<INavigationService<ReactiveObject>>();

            var detailsViewModel = Locator.Current.GetService<ParameterDetailsViewModel>();
            // Only the id is passed; the details page loads the rest.
            detailsViewModel.Id = viewModel.ParameterId;

            // We are passing the essential part of WatchItemViewModel
            // That way we can initialize those when we go the details page

            navigationService.PushAsync(detailsViewModel);
        }

        public override void ConfigureLayout(Orientation newOrientation, Orientation oldOrientation)
        {
            // Instead of connecting the controls to onOrientation events
            // Application content area is being changed in Landscape mode
            // We have to update the corresponding views size changes
            // to make the page visually good

            // We need to arrange only items inside the list view, we don't need to
            // re-arrange other layout controls
            if (newOrientation != oldOrientation)


                RefreshImage.Margin =
                    newOrientation == Orientation.Landscape ? new Thickness(7) : new Thickness(10);
            // Unconditional, so it runs on every orientation change, even when the margin was not
            // updated; forces the ListView to re-measure its rows in the resized content area.
            ParameterLv.BeginRefresh();
            ParameterLv.EndRefresh();
        }

        protected override void OnAppearing()
        {
            Title = "Active Notifications";
            BindingContext = ViewModel;
            // ItemsSource is set in code as well as BindingContext, so a ViewModel swapped between
            // appearances takes effect on the next OnAppearing.
            ParameterLv.ItemsSource = ((CustomNotificationListViewModel) BindingContext).FilteredParameterViewModels;
            // Communication errors go to this page while it is shown; OnDisappearing disposes the
            // registration.
            Interactions.Errors.RegisterHandler(HandleConnectionError)
                .DisposeWith(disposables);
            ViewModel.RunLoad = true;
            ViewModel.KickStartTimer();

            // The content starts hidden in XAML and is shown only once the list source and timer
            // are set up.
            ContentWrapper.IsVisible = true;
            _isCurrentlyAppeared = true;

            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            // Timers are stopped before the task is disposed, so no tick starts a load on a
            // disposed task.
            ViewModel.StopTimer();
            ViewModel.DisposeTask();
            Title = null;

            _isCurrentlyAppeared = false;

            ViewModel.StopTimer();

            base.OnDisappearing();
        }

        protected override void OnLandscape()
        {
            // OnLandscape can fire while the page is off screen, so the title bar is left
            // untouched then.
            if (!_isCurrentlyAppeared)
            {
                return;
            }

            base.OnLandscape();
            SetTitleBarVisibility(true);
        }

        #region IViewFor Implementation

        object IViewFor.ViewModel
        {
            get => ViewModel;
            set => ViewModel = (CustomNotificationListViewModel) value;
        }

        public CustomNotificationListViewModel ViewModel { get; set; }

        #endregion

        private void HandleConnectionError(IInteractionContext<Exception, ErrorRecoveryOption> interaction)
        {
            Exception exc = interaction?.Input;
            exc?.Report<CustomNotificationListPage>(".ctor",
                "User is going to see the communication error because of this: " + exc.Message);

            ViewModel.ToggleConnectionErrorBanner(true);
            // Abort tells the interaction no retry will happen; the banner stays visible until the
            // view model hides it.
            interaction?.SetOutput(ErrorRecoveryOption.Abort);
        }
    }
}

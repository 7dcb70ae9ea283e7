using System;
using MvvmHelpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Velledex.DeltaVMobile.ViewModels;
using ReactiveUI;
using Splat;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Velledex.DeltaVMobile.Extensions;
using Velledex.DeltaVMobile.Infrastructure;

namespace Velledex.DeltaVMobile.Views
{
    [DefaultRegistration]
    public partial class WatchListPage : OrientationAwarePage, IViewFor<ViewModels.WatchListPage.WatchListPageViewModel>, IActivatableView
    {
        bool _isCurrentlyAppeared;

        public WatchListPage()
        {
            InitializeComponent();
            
            ParameterLv.ItemTapped += (sender, args) => { ItemTapped(args); };

            ParameterLv.ItemSelected += (sender, e) =>
            {
                var list = (ListView) sender;
                // Clearing the selection right away lets the same row be tapped again and keeps it
                // from staying highlighted after navigation.
                list.SelectedItem = null;
            };
        }

        /// <summary>
        /// Binding the data to the values in XAML document and creating a click action upon tapping the list item by invoking navigation service.
        /// </summary>
        void ItemTapped(ItemTappedEventArgs args)
        {
            // Rows that are not watch items are ignored, so no navigation happens for them.
            var item = args.Item as ViewModels.WatchListPage.WatchItemViewModel;

            if (item == null)
                return;

            var navigationService = Locator.Current.GetService<INavigationService<ReactiveObject>>();
            var navModel = Locator.Current.GetService<ViewModels.ParameterDetailsViewModel>();

            /**
             * Binding specific item id (or name in this case) to the Id property in Parameter Details ViewModel
             * to determine the correct parameter data to be loaded in the new details page.
             */
            navModel.Id = item.ParameterId;

            // On success binding then push the page to the stack.
            navigationService.PushAsync(navModel);
        }

        public override void ConfigureLayout(Orientation newOrientation, Orientation oldOrientation)
        {
            if (newOrientation != oldOrientation)
            {
                // Landscape uses a 7-unit margin around the refresh icon instead of 10, since the
                // toolbar takes 7.5 % of the page height.
                RefreshImage.Margin = newOrientation == Orientation.Landscape ? new Thickness(7) : new Thickness(10);
            }
            
            //refresh listview in order to be able to display all labels without all the shortening caused by the current orientation
            ParameterLv.BeginRefresh();
            ParameterLv.EndRefresh();
        }

        public ViewModels.WatchListPage.WatchListPageViewModel ViewModel { get; set; }

        protected override void OnAppearing()
        {
            BindingContext = ViewModel;

            /**
             * Observable that watches property changes of FilteredParameterViewModels in view model
             * to show a collection of values to be bound to the listview ItemSource.
             */
            this.OneWayBind(ViewModel, x => x.FilteredParameterViewModels, x => x.ParameterLv.ItemsSource)
                .DisposeWith(disposables);
            
            // Binds search bar text value to the property in ViewModel to filter through the parameter list.
            this.Bind(ViewModel, x => x.ParameterSearchText, x => x.ParameterSearch.Text)
                .DisposeWith(disposables);

            // Communication errors go to this page while it is shown.
            Interactions.Errors.RegisterHandler(HandleCommunicationError)
                .DisposeWith(disposables);
            
            // The view model's loading flag is set before the timer starts, so the first tick
            // already sees loading enabled; both are reversed in OnDisappearing.
            ViewModel.RunLoad = true;
            ViewModel.KickStartTimer();

            Title = ViewModel.PageTitle;
            
            // The content starts hidden in XAML and is revealed only after the bindings and title
            // are set.
            ContentWrapper.IsVisible = true;

            // This flag gates OnLandscape, so rotations that happen while the page is hidden do
            // not change the title bar.
            _isCurrentlyAppeared = true;

            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            // Polling stops whenever the page leaves the screen, so a hidden page does not keep
            // querying; OnAppearing restarts it.
            ViewModel.StopTimer();
            ViewModel.DisposeTask();
            
            _isCurrentlyAppeared = false;

            Title = null;

            base.OnDisappearing();
        }

        protected override void OnLandscape()
        {
            // Rotation events can arrive while the page is not shown; skipping them keeps the
            // title bar of whichever page is visible.
            if (!_isCurrentlyAppeared)
            {
                return;
            }
            
            base.OnLandscape();
            
            SetTitleBarVisibility(true);
        }

        object IViewFor.ViewModel
        {
            get => ViewModel;
            set => ViewModel = (ViewModels.WatchListPage.WatchListPageViewModel) value;
        }

        void HandleCommunicationError(IInteractionContext<Exception, ErrorRecoveryOption> interaction)
        {
            interaction?.Input?.Report<WatchListPage>(".ctor",
                $"User is going to see the communication error because of this: {interaction.Input.Message}");

            // The connection banner is raised before the interaction is answered, and Abort is
            // always the chosen recovery option.
            ViewModel.ToggleConnectionErrorBanner(true);
            interaction?.SetOutput(ErrorRecoveryOption.Abort);
        }
    }
}

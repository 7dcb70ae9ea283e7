#pragma warning disable SA1633 // File should have header

using System;
using System.Reactive.Disposables;
using Velledex.DeltaVMobile.Extensions;
using Velledex.DeltaVMobile.Infrastructure;
using Velledex.DeltaVMobile.ViewModels;
using Velledex.DeltaVMobile.ViewModels.CustomNotificationPage;
using Velledex.DeltaVMobile.ViewModels.HomePage;
using ReactiveUI;
using Splat;
using Xamarin.Forms;

namespace Velledex.DeltaVMobile.Views
{
    /// <summary>
    /// HomePage xaml.
    /// </summary>
    [DefaultRegistration]
    public partial class HomePage : OrientationAwarePage, IViewFor<HomeListViewModel>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="HomePage"/> class.
        /// </summary>
        public HomePage()
        {
            this.InitializeComponent();
            HomeLv.ItemTapped += HomeLv_ItemTapped;
            // Clearing the selection removes the row highlight and lets the same row be tapped
            // again; navigation happens in ItemTapped, not here.
            HomeLv.ItemSelected += (sender, e) => ((ListView)sender).SelectedItem = null;
            NavigationPage.SetHasBackButton(this, false);
        }

        /// <summary>
        /// Tapped items that are not HomeViewModel instances are ignored.
        /// </summary>
        private void HomeLv_ItemTapped(object sender, ItemTappedEventArgs args)
        {
            (args.Item as HomeViewModel)?.NavigateToList();
        }

        /// <inheritdoc />
        protected override void OnAppearing()
        {
            // The XAML {Binding} expressions (ShowConnectionError, RefreshCommand, IsRefreshing,
            // ShowLoading) resolve against this context, and the next line reads it back, so it
            // must be set first.
            BindingContext = ViewModel;
            HomeListViewSwitch.ViewModel = ((HomeListViewModel)BindingContext).SwitchViewModel;

            this.OneWayBind(
                    ViewModel,
                    x => x.FilteredListViewModels,
                    x => x.HomeLv.ItemsSource)
                .DisposeWith(disposables);

            this.Bind(
                ViewModel,
                x => x.SearchText,
                x => x.Search.Text)
                .DisposeWith(disposables);

            // Communication errors raised through this interaction show the connection banner on
            // this page and are answered with Abort, while the page is shown.
            Infrastructure.Interactions.Errors.RegisterHandler(HandleError)
                .DisposeWith(disposables);

            // The content is hidden in XAML until the view model is bound, so an unbound list is
            // not shown.
            ContentWrapper.IsVisible = true;
            Title = "Home";
            // Set after the bindings exist, so data produced by the load reaches the bound list
            // and search box.
            ViewModel.RunLoad = true;

            base.OnAppearing();
        }

        /// <inheritdoc />
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // The title is restored to "Home" in OnAppearing.
            Title = null;
        }

        object IViewFor.ViewModel
        {
            get => ViewModel;
            // A value of any other type throws InvalidCastException.
            set => ViewModel = (HomeListViewModel)value;
        }

        /// <inheritdoc />
        public override void ConfigureLayout(Orientation newOrientation, Orientation oldOrientation)
        {
            if (newOrientation != oldOrientation)
            {
                // The bottom toolbar takes 7.5% of the page height, which is shorter in landscape,
                // so the refresh icon gets a smaller margin there.
                RefreshImage.Margin = newOrientation == Orientation.Landscape ? new Thickness(7.0) : new Thickness(10.0);
            }

            // This little business is required go get the listview to draw correctly when going from landscape to
            // portrait.  For some reason, when going to portrait, after the list has been drawn in landscape, the items
            // on the list are cut of at the width of the screen in landscape.  Items that lie of area outside the
            // bounds of the landscape window aren't drawn until one of these calls is made.  Without this, the bug only
            // manifests itself if there's enough vertical room to draw more than the number of items that are visible
            // in landscape mode; otherwise the horizontal scroll is present to view the entire contents of each row.
            HomeLv.BeginRefresh();
            HomeLv.EndRefresh();
        }

        /// <summary>
        /// Gets or sets the home list view model.
        /// </summary>
        public HomeListViewModel ViewModel { get; set; }

        private void SettingsToolbarItem_OnClicked(object sender, EventArgs e)
        {
            NavigateToPreferences();
        }

        private static System.Threading.Tasks.Task NavigateToPreferences()
        {
            var navService = Locator.Current.GetService<INavigationService<ReactiveObject>>();
            var viewModel = Locator.Current.GetService<PreferencesViewModel>();
            return navService.PushAsync(viewModel);
        }

        private void NavigateToActiveNotifications_OnClick(object sender, EventArgs e)
        {
            var navService = Locator.Current.GetService<INavigationService<ReactiveObject>>();
            var viewModel = Locator.Current.GetService<CustomNotificationListViewModel>();
            navService.PushAsync(viewModel);
        }

        /// <summary>
        /// Reports the exception, shows the connection banner, and answers Abort, so the operation
        /// that raised the error is not retried.
        /// </summary>
        private void HandleError(IInteractionContext<Exception, ErrorRecoveryOption> interaction)
        {
            Exception exception = interaction?.Input;

            exception?.Report<HomePage>(".ctor", $"User is going to see the communication error because of this: {interaction.Input.Message}");

            ViewModel.ShowConnectionError = true;
            interaction.SetOutput(ErrorRecoveryOption.Abort);
        }
    }
}

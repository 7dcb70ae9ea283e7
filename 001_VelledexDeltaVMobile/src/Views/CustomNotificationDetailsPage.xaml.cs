/*
 * Binds the page to its view model while it is on screen. On appearing it sets the binding
 * context, binds two wrappers' visibility to IsRelease3 and starts the view model's timer. On
 * disappearing it stops the timer and disposes the task. A flag makes landscape handling run only
 * while the page is shown.
 */
using System.Reactive.Disposables;
using ReactiveUI;
using Velledex.DeltaVMobile.Infrastructure;
using Velledex.DeltaVMobile.ViewModels.CustomNotificationPage;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Velledex.DeltaVMobile.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CustomNotificationDetailsPage : OrientationAwarePage, IViewFor<CustomNotificationDetailsViewModel>
    {
        private bool _isCurrentlyAppeared;

        public CustomNotificationDetailsPage()
        {
            InitializeComponent();

            // Both wrappers stay hidden until OnAppearing binds their visibility to IsRelease3.
            this.ContentWrapper.IsVisible = false;

            this.ClaimInfoWrapper.IsVisible = false;
        }

        #region Lifecycle methods
        protected override void OnAppearing()
        {
            // Setting the context first lets the IsRelease3 bindings below resolve against this
            // view model.
            this.BindingContext = ViewModel;
            this.ContentWrapper.SetBinding(Xamarin.Forms.VisualElement.IsVisibleProperty, "IsRelease3");
            this.ClaimInfoWrapper.SetBinding(Xamarin.Forms.VisualElement.IsVisibleProperty, "IsRelease3");

            ViewModel.RunLoad = true;

            ViewModel.KickStartTimer();
            _isCurrentlyAppeared = true;

            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            ViewModel.StopTimer();
            ViewModel.DisposeTask();

            // From here OnLandscape returns early until the page appears again.
            _isCurrentlyAppeared = false;

            base.OnDisappearing();
        }
        #endregion

        #region IViewFor
        public CustomNotificationDetailsViewModel ViewModel { get; set; }

        object IViewFor.ViewModel
        {
            get => ViewModel;
            // A value of another type makes this cast throw InvalidCastException.
            set => ViewModel = (CustomNotificationDetailsViewModel) value;
        }
        #endregion

        #region Layout logic
        public override void ConfigureLayout(Orientation newOrientation, Orientation oldOrientation)
        {
        }

        protected override void OnLandscape()
        {
            if (!_isCurrentlyAppeared)
                return;

            base.OnLandscape();

            // The title bar is shown only after the base landscape handling has run on a visible
            // page.
            SetTitleBarVisibility(true);
        }
        #endregion
    }
}

/*
 * Base page that works out portrait or landscape from its allocated size and calls the subclass's
 * ConfigureLayout with the new and previous orientation whenever that changes. The starting
 * orientation is read from the shared DeviceOrientation service, and each landscape change is
 * written back to it. Portrait changes are written back too, except on Android. OnSizeAllocated
 * ignores repeated sizes and sizes that keep the current orientation, except on iOS before the
 * page first appears, when setup runs anyway. Landscape hides the title bar; portrait shows it and
 * resets the page title. On Android the page also publishes appearing and disappearing messages
 * through MessagingCenter, and subscriptions added to disposables are cleared when the page
 * disappears.
 */
using System.Reactive.Disposables;
using Velledex.DeltaVMobile.Custom;
using Velledex.DeltaVMobile.Utilities;
using Splat;
using Xamarin.Forms;

namespace Velledex.DeltaVMobile.Infrastructure
{
    public abstract class OrientationAwarePage : BaseContentPage
    {
        public abstract void ConfigureLayout(Orientation newOrientation, Orientation oldOrientation);
        private bool _hasAppeared = false;

        private double _width { get; set; }
        private double _height { get; set; }

        public double ScreenHeight
        {
            get { return _height; }
        }

        public Orientation Orientation { get; private set; }

        protected Orientation OldOrientation { get; private set; }
        /// <summary>
        /// Subclasses add subscriptions here; OnDisappearing clears them, and the collection stays
        /// usable for the next appearance.
        /// </summary>
        protected readonly CompositeDisposable disposables = new CompositeDisposable();

        protected OrientationAwarePage()
        {
            Orientation = Locator.Current.GetService<DeviceOrientation>().Orientation;
            _hasAppeared = false;
        }

        protected override void OnAppearing()
        {
            SendOrientationMessage("appearing");
            // Set after the message is sent and never reset, so the iOS forced setup in
            // OnSizeAllocated can only happen before the first appearance.
            _hasAppeared = true;
            base.OnAppearing();
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            // _width and _height change only when the orientation logic below runs, so they hold
            // the last size that triggered a layout, not every size seen.
            if (_width == width && _height == height)
            {
                return;
            }

            // Example: with Orientation Portrait, a size of 800 by 400 gives Landscape and
            // proceeds, while 400 by 800 returns here unless iOS has not yet appeared.
            if (!DidOrientationChanged(width, height) && !MustCallOrientationSetup())
            {
                return;
            }

            _width = width;
            _height = height;

            // OldOrientation has to be captured before Orientation is overwritten, or
            // ConfigureLayout would receive the same value twice.
            OldOrientation = Orientation;
            Orientation = GetUpdatedOrientation(width, height);

            if (Orientation == Orientation.Landscape)
            {
                OnLandscape();
            }
            else
            {
                OnPortrait();
            }
        }

        protected override void OnDisappearing()
        {
            SendOrientationMessage("disappearing");
            disposables.Clear();
            base.OnDisappearing();
        }

        protected virtual void OnLandscape()
        {
            SetTitleBarVisibility(false);
            ConfigureLayout(Orientation, OldOrientation);
            UpdateDeviceOrientation();
        }

        protected virtual void OnPortrait()
        {
            SetTitleBarVisibility(true);
            ConfigureLayout(Orientation, OldOrientation);
            // On Android the shared DeviceOrientation is not updated for portrait, so it keeps its
            // previous value after a return to portrait.
            if (Device.RuntimePlatform == "Android")
                return;
            UpdateDeviceOrientation();
        }

        protected void SetTitleBarVisibility(bool isVisible)
        {
            if (isVisible == true)
            {
                LandscapeViewHelper.SetTitleBarVisibilityIfNecessary(this, true);
                SetPageTitle();
            }
            else
            {
                LandscapeViewHelper.SetTitleBarVisibilityIfNecessary(this, false);
            }
        }

        private void UpdateDeviceOrientation()
        {
            Locator.Current.GetService<DeviceOrientation>().Orientation = Orientation;
        }

        private void SendOrientationMessage(string message)
        {
            if (Device.RuntimePlatform != "Android")
                return;

            MessagingCenter.Send(this, message);
        }

        private bool DidOrientationChanged(double width, double height)
        {
            return GetUpdatedOrientation(width, height) != Orientation;
        }

        private Orientation GetUpdatedOrientation(double width, double height)
        {
            // Equal width and height count as Portrait.
            return width > height
                ? Orientation.Landscape
                : Orientation.Portrait;
        }

        private bool MustCallOrientationSetup()
        {
            // On iOS, allocations before OnAppearing run the setup even when the orientation
            // matches the stored one, so the initial layout is configured with the constructor's
            // orientation as both new and old.
            return Device.RuntimePlatform == "iOS" && !_hasAppeared;
        }
    }
}

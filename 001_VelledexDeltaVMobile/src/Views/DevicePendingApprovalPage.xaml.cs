/*
 * Builds the page from its compiled XAML, tightens margins and spacing on small form factors, then
 * resolves its view model from the Splat locator. The same instance backs both the XAML bindings
 * and the ReactiveUI view-model property.
 */
using Velledex.DeltaVMobile.ViewModels;
using ReactiveUI;
using Splat;
using System.Reactive.Disposables;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;
using Velledex.DeltaVMobile.Utilities;

namespace Velledex.DeltaVMobile.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [LockPotraitOrientation]
    [DefaultRegistration]
    public partial class DevicePendingApprovalPage : ContentPage, IViewFor<DevicePendingApprovalViewModel>, IActivatableView
    {

        public DevicePendingApprovalPage()
        {
            InitializeComponent();

            // These values replace the XAML ones, so this must run after InitializeComponent
            // creates the named elements.
            if (FormFactorHelper.SmallFormFactor)
            {
                NavigationContainer.Margin = new Thickness(0, 15, 0, 0);
                NavigationContainer.Spacing = 15;

                DeviceLabelContainer.Margin = new Thickness(0, -5, 0, 10);

                RequestRegButton.Margin = new Thickness(30, 20, 30, 30);
            }
            ViewModel = Locator.Current.GetService<DevicePendingApprovalViewModel>();
            // Using the resolved view model as the BindingContext means XAML bindings and
            // ReactiveUI bindings read the same instance.
            BindingContext = ViewModel;

            On<iOS>().SetUseSafeArea(true);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        #region IViewFor

        /// <summary>
        /// The non-generic setter casts the value, so assigning any other type throws
        /// InvalidCastException.
        /// </summary>
        object IViewFor.ViewModel { get => ViewModel; set => ViewModel = (DevicePendingApprovalViewModel)value; }
        public DevicePendingApprovalViewModel ViewModel { get; set; }
        #endregion
    }
}

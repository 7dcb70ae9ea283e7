/*
 * Page for DeviceTermsAndConditionsViewModel, which NavigationService finds through its IViewFor<>
 * interface and gives its view model through the non-generic ViewModel property.
 */
using Velledex.DeltaVMobile.ViewModels;
using ReactiveUI;
using Xamarin.Forms;

namespace Velledex.DeltaVMobile.Views
{
    [DefaultRegistration]
    [LockPotraitOrientation]
    public partial class DeviceTermsAndConditionsPage : ContentPage, IViewFor<DeviceTermsAndConditionsViewModel>
    {
        public DeviceTermsAndConditionsPage()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            // The binding context is set on each appearance rather than when ViewModel is set. A
            // view model assigned after the page appears is bound only at its next appearance.
            BindingContext = ViewModel;
        }

        object IViewFor.ViewModel
        {
            get => ViewModel;
            // Any other view model type throws InvalidCastException; null passes through.
            set => ViewModel = (DeviceTermsAndConditionsViewModel)value;
        }

        public DeviceTermsAndConditionsViewModel ViewModel { get; set; }
    }
}

/*
 * Device registration screen that tightens its layout on small form factors and keeps content
 * inside the iOS safe area. The view model is set from outside through the ReactiveUI view
 * interface and becomes the binding context only when the page appears, at which point the scroll
 * view is shown.
 */
using Velledex.DeltaVMobile.Utilities;
using Velledex.DeltaVMobile.ViewModels;
using ReactiveUI;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace Velledex.DeltaVMobile.Views
{
	[DefaultRegistration]
    [LockPotraitOrientation]
    public partial class DeviceRegistrationPage : ContentPage, IViewFor<DeviceRegistrationViewModel>
    {
        public DeviceRegistrationPage()
        {
            InitializeComponent();

            //Adjust margins/spacing if its small device
            if (FormFactorHelper.SmallFormFactor)
			{   
                NavigationContainer.Margin = new Thickness {Top = 15, Bottom = 0, Left = 0, Right = 0};
				NavigationContainer.Spacing = 15;
				DeviceLabelContainer.Margin = new Thickness {Top = -5, Bottom = 10, Left = 0, Right = 0};
                RequestRegButton.Margin = new Thickness {Top = 20, Bottom = 30, Left = 30, Right = 30};
			}

            On<iOS>().SetUseSafeArea(true);

        }
        
        protected override void OnAppearing() {

            // Reassigned on every appearance, so a view model set after construction still reaches
            // the XAML bindings; a null ViewModel leaves them unbound.
            BindingContext = ViewModel;
            ScrollView.IsVisible = true;
        }

        #region Properties
        object IViewFor.ViewModel
        {
            get => ViewModel;
            // Any other type throws InvalidCastException here, while null passes through.
            set => ViewModel = (DeviceRegistrationViewModel)value;
        }

        public DeviceRegistrationViewModel ViewModel { get; set; }

        #endregion
    }
}

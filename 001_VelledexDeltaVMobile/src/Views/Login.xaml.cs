/*
 * Sets up the login page. It shifts margins and shrinks images for Android and small screens,
 * takes its view model from the Splat locator, and makes that view model the binding context. It
 * then registers an alert handler for the view model's login errors before filling in stored
 * credentials. Certificate errors also show the server's thumbprint and offer to install the
 * certificate. Pressing return in each entry moves focus down the form.
 */
using System;
using ReactiveUI;
using Velledex.DeltaVMobile.Custom;
using Velledex.DeltaVMobile.Infrastructure;
using Velledex.DeltaVMobile.Utilities;
using Velledex.DeltaVMobile.ViewModels;
using Splat;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Velledex.DeltaVMobile.Views {
    
    [LockPotraitOrientation]
    [DefaultRegistration]
    public partial class Login : Velledex.DeltaVMobile.Custom.BaseContentPage, IViewFor<Velledex.DeltaVMobile.ViewModels.LoginViewModel>, IViewFor, IActivatableView {
        
        public Login()
        {
            InitializeComponent();

            if(Xamarin.Forms.Device.RuntimePlatform == "Android")
            {
                LoginGrid.Margin = new Thickness(0, -10, 0, 0);               
                BackgroundLayout.Margin = new Thickness(0, -10, 0, 0);
            }

            // Runs after the Android block, so on a small Android device the grid margin goes back
            // to zero while the background keeps its -10 offset.
            if (FormFactorHelper.SmallFormFactor)
            {
                LoginGrid.Margin = new Thickness(0, 0, 0, 0);
                LoginHeader.Margin = new Thickness(0, -75, 0, 0);
                LoginDeltaV.Margin = new Thickness(0, -150, 0, 10);
                LoginDeltaV.HeightRequest = 22;
                LoginDeltaV.WidthRequest = 25;

                VelledexLogo.HeightRequest = 45;
                VelledexLogo.WidthRequest = 95;
            }          

            ViewModel = Locator.Current.GetService<LoginViewModel>();
            BindingContext = ViewModel;

            // The view model must already be set here, because the handler is registered on it; a
            // null result from the locator would throw.
            ViewModel.LogInteraction.RegisterHandler(async interaction =>
            {
                string errorMessage = interaction.Input.GetUserErrorMessage();

                // Only errors named "InvalidSSL" get the certificate option; every other error
                // shows a plain alert.
                if(interaction.Input.DisplayName == "InvalidSSL")
                {
                    string thumbprint = CertificateHelper.GetCertificateThumbprint(ViewModel.Server);
                    string afterClick = "\n\nVerify the certificate thumbprint with your administrator before installing.";
                   

                    errorMessage = errorMessage + "\n\nThumbprint:\n" + thumbprint + afterClick;

                    // DisplayAlert returns true when the first button, "Install" or "Download
                    // Certificate", is tapped.
                    bool answer = await DisplayAlert("Connection Failed", errorMessage, Xamarin.Forms.Device.RuntimePlatform == "Android" ? "Install" : "Download Certificate", "Cancel");

                    if (answer)
                    {
                        CertificateHelper.InstallSSLCert();
                    }
                }
                else
                {
                    await DisplayAlert("Login Failed", errorMessage, "Ok");
                }

                // Setting the output marks the interaction as handled, so the view model's
                // awaiting call resumes after whichever alert was shown.
                interaction.SetOutput(true);
            });

            ViewModel.PopulateLoginCredentials();
        }

        /// <summary>
        /// Completing the username entry passes focus to the password field, and so on down to the
        /// login button.
        /// </summary>
        private void UsernameOnCompleted(object sender, EventArgs e)
        {
            PasswordField.Focus();
        }

        private void PasswordOnCompleted(object sender, EventArgs e)
        {
            ServerField.Focus();
        }

        private void ServerOnCompleted(object sender, EventArgs e)
        {
            LoginButton.Focus();
        }
        
        object IViewFor.ViewModel
        {
            get { return ViewModel; }
            // Assigning anything other than a LoginViewModel through this untyped interface throws
            // an invalid cast exception.
            set { ViewModel = (Velledex.DeltaVMobile.ViewModels.LoginViewModel)value; }
        }

        public Velledex.DeltaVMobile.ViewModels.LoginViewModel ViewModel { get; set; }
    }
}

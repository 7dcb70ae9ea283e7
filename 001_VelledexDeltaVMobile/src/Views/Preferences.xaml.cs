/*
 * Shows a list of preference links and acts on whichever one the user taps. When the page appears,
 * it makes the assigned view model its binding context, fills the list from that model's link
 * collection and then reveals the content. Tapped links typed as Uri either send feedback through
 * the device service or open in an external app, with these alert methods as fallbacks. Links
 * typed as a view model are resolved from the service locator and pushed onto navigation.
 */
using System;
using System.Threading.Tasks;
using Velledex.DeltaVMobile.Custom;
using Velledex.DeltaVMobile.Infrastructure;
using Velledex.DeltaVMobile.Utilities;
using Velledex.DeltaVMobile.ViewModels;
using ReactiveUI;
using Splat;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Velledex.DeltaVMobile.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    [LockPotraitOrientation]
    public partial class Preferences : BaseContentPage, IViewFor<PreferencesViewModel>
    {
        PreferencesViewModel _viewModel;
        public PreferencesViewModel ViewModel
        {
            get => _viewModel;
            set => _viewModel = value;
        }

        object IViewFor.ViewModel
        {
            get => ViewModel;
            set => ViewModel = (PreferencesViewModel)value;
        }

        public Preferences()
        {
            InitializeComponent();
            // Clearing the selection as soon as it is set stops rows from staying highlighted;
            // taps are handled separately in PreferencesList_OnItemTapped.
            PreferencesList.ItemSelected += (sender, e) => ((ListView)sender).SelectedItem = null;
        }

        protected override void OnAppearing()
        {           
            BindingContext = ViewModel;
            // ViewModel must be set before the page appears, because a null model makes this
            // property access throw.
            PreferencesList.ItemsSource = ((PreferencesViewModel)BindingContext).PreferencesLinkViewModels;
            ContentWrapper.IsVisible = true;
            base.OnAppearing();          
        }

        private async void PreferencesList_OnItemTapped(object sender, ItemTappedEventArgs e)
        {
            // Taps on items that are not PreferencesLinkModel are ignored.
            if (!(e.Item is PreferencesLinkModel linkModel))
            {
                return;
            }
            var device = Locator.Current.GetService<IDevice>();
            if (linkModel.LinkType == typeof(Uri))
            {              
                var uri = (Uri)linkModel.LinkData;
                // The feedback link is identified by its display name, so renaming it routes the
                // link through the browser launcher instead.
                if (linkModel.LinkName == "Send Feedback")
                {
                    await device.SendFeedBack(uri, NoEmailClientAlertAsync);
                }
                else
                {
                    await ExternalApplicationLauncherHelper.LaunchUri(uri, NoBrowserClientAlertAsync);
                }                              
            }
            else if (linkModel.LinkType.Namespace.EndsWith("ViewModels"))
            {               
                var navigationService = Locator.Current.GetService<INavigationService<ReactiveObject>>();               
                // The as cast yields null if the resolved service is not a ReactiveObject.
                var nextViewModel = Locator.Current.GetService(linkModel.LinkType) as ReactiveObject;
                await navigationService.PushAsync(nextViewModel);
            }
        }

        /// <summary>
        /// This is passed as the fallback to SendFeedBack for when no mail client can handle the
        /// request.
        /// </summary>
        internal Task NoEmailClientAlertAsync()
        {
            return DisplayAlert("Unable to Send Feedback",
                "Configure your mail client\nor send your feedback to mobile.feedback@vendor.example", "OK");
        }
        
        internal Task NoBrowserClientAlertAsync()
        {
            return DisplayAlert("Unable to view Support Page", "Please make sure that you have a browser installed.",
                "OK");
        }
    }
}

/*
 * Shows a custom push notification as an alert and, when the user confirms, opens the parameter
 * details for its Id. The flow matches the alarm notification: the alert is posted to the main
 * thread and not awaited, and it appears only when Id is positive. The targets differ:
 * ParameterDetailsViewModel is pushed, and a pending Id is kept in
 * Config.NotificationWatchListItemId. In demo mode the stack is popped to the root without
 * animation and the Id is only recorded, with IsNotification left unchanged. A logged-in user gets
 * IsNotification set and an immediate push. Any other user gets IsNotification set and the Id
 * stored.
 */
using Velledex.DeltaVMobile.Utilities;
using Velledex.DeltaVMobile.ViewModels;
using Velledex.DeltaVMobile.ViewModels.HomePage;
using ReactiveUI;
using Splat;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Velledex.DeltaVMobile.Infrastructure.Notifications
{
    public class PushCustomNotification : IPushNotification
    {
        private Config _config { get; set; }

        public int Id { get; set; }
        public string Detail { get; set; }
        public string Title { get; set; }
        public string Username { get; set; }

        public PushCustomNotification()
        {
            _config = Locator.Current.GetService<Config>();
        }

        public async Task ShowNotification()
        {
            if (Id > 0)
            {
#pragma warning disable 4014

            bool okPressed = false;

            Device.BeginInvokeOnMainThread(async () =>
            { 
                string detail = NotificationFormatter.Format(Title, Detail);

                // Ok returns true and Cancel false; only Ok continues to NotificationClicked.
                okPressed = await Application.Current.MainPage.DisplayAlert("DeltaV Mobile Custom Notification", detail, "Ok", "Cancel");

                if (okPressed)
                    await NotificationClicked();
            });
            }

#pragma warning restore 4014
        }
        
        public async Task NotificationClicked()
        {
            if (_config.IsInDemoMode)
            {
                var navService = Locator.Current.GetService<INavigationService<ReactiveObject>>();
                // The pop is awaited first, so the root page is showing before the Id is stored.
                await navService.PopToRootAsync(false);
                await GoToLoginThenCustomNotificationPage();
            }
            else if (_config.IsUserLoggedIn())
            {
                _config.IsNotification = true;
                await GoToCustomNotificationPage();
            }
            else
            {
                _config.IsNotification = true;
                await GoToLoginThenCustomNotificationPage();
                
            }
        }

        private async Task GoToCustomNotificationPage()
        {
            if (Id > 0)
            {
                var homeViewModel = Locator.Current.GetService<HomeListViewModel>();

                var detailsViewModel = Locator.Current.GetService<ParameterDetailsViewModel>();
                // The Id is assigned to the resolved details view model before it is pushed with
                // the home list view model on the main thread.
                detailsViewModel.Id = Id;

                var navService = Locator.Current.GetService<INavigationService<ReactiveObject>>();
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await navService.PushWithNewMainPageFromPushAsync(detailsViewModel, homeViewModel);
                });
            }
        }

        private async Task GoToLoginThenCustomNotificationPage()
        {
            // Only stores the Id for later use; it neither navigates nor awaits anything.
            _config.NotificationWatchListItemId = Id;
        }
    }
}

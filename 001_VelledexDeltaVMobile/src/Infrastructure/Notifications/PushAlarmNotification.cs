/*
 * Shows an alarm push notification as an alert and, when the user confirms, opens the alarm list
 * it refers to. ShowNotification does nothing unless Id is positive, and it posts the alert to the
 * main thread without awaiting it, so its task completes before the user answers.
 * NotificationClicked branches on Config. In demo mode it navigates straight away. For a logged-in
 * user it sets IsNotification and then navigates. Otherwise it sets IsNotification and stores the
 * Id in NotificationAlarmListId for use after login.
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
    public class PushAlarmNotification : IPushNotification
    {
        private Config _config { get; set; }

        public int Id { get; set; }
        public string Detail { get; set; }
        public string Title { get; set; }
        public string Username { get; set; }

        public PushAlarmNotification()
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

                    // The result is true for Ok and false for Cancel, and only Ok leads on to
                    // navigation; okPressed is read only inside this callback.
                    okPressed = await Application.Current.MainPage.DisplayAlert("DeltaV Mobile Alarm", detail, "Ok", "Cancel");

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
                await GoToAlarmNotificationPage();
            }
            else if (_config.IsUserLoggedIn())
            {
                _config.IsNotification = true;
                await GoToAlarmNotificationPage();
            }
            else
            {
                _config.IsNotification = true;
                await GoToLoginThenAlarmListPage();
            }
        }

        private async Task GoToAlarmNotificationPage()
        {
            if (Id > 0)
            {
                var homeViewModel = Locator.Current.GetService<HomeListViewModel>();

                var vm = Locator.Current.GetService<ViewModels.AlarmListViewModel>();
                // The Id is set on the resolved alarm list view model before the push, which runs
                // on the main thread together with the home list view model.
                vm.AlarmListId = Id;

                var navService = Locator.Current.GetService<INavigationService<ReactiveObject>>();

                Device.BeginInvokeOnMainThread(async () =>
                {
                    await navService.PushWithNewMainPageFromPushAsync(vm, homeViewModel);
                });
            }
        }
        
        private async Task GoToLoginThenAlarmListPage()
        {
            // Only records the Id in Config; no navigation happens, and the method completes
            // synchronously despite being async.
            _config.NotificationAlarmListId = Id;
        }
    }
}

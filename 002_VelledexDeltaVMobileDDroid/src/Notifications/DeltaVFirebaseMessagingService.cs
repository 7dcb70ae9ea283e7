/*
 * Passes each incoming Firebase message to a new notification helper. Depending on which id keys
 * the data holds, it may post an alarm banner, a custom banner, both or neither.
 */
using Android.App;
using Android.Util;
using Firebase.Messaging;
using Xamarin.Essentials;

namespace Velledex.DeltaVMobile.D.Droid.Notifications
{
    [Service(Exported = false), IntentFilter(new[] { "com.google.firebase.MESSAGING_EVENT" })]
    public class DeltaVFirebaseMessagingService : FirebaseMessagingService
    {
        const string TAG = "DeltaVFirebaseMessagingService";

        public override void OnMessageReceived(RemoteMessage message)
        {
            Log.Debug(TAG, "From: " + message.From);

            var helper = new AndroidPushNotificationHelper();
            helper.ShowAlarmNotificationBanner(this, message);

            helper.ShowCustomNotificationBanner(this, message);

           
        }
    }
}

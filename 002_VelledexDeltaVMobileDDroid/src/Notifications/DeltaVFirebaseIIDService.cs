/*
 * Keeps the current Firebase instance-id token in a static field. The field is seeded when the
 * class is first used and replaced whenever Firebase reports a refresh.
 */
using Android.App;
using Android.Util;
using Firebase.Iid;

namespace Velledex.DeltaVMobile.D.Droid.Notifications
{
    [Service(Exported = false), IntentFilter(new[] { "com.google.firebase.INSTANCE_ID_EVENT" })]
    public class DeltaVFirebaseIIDService : FirebaseInstanceIdService
    {
        const string TAG = "DeltaVFirebaseIIDService";

        public static string TOKEN = FirebaseInstanceId.Instance.Token;

        public override void OnTokenRefresh()
        {
            // Read again from the instance because the refresh callback itself carries no token.
            var refreshedToken = FirebaseInstanceId.Instance.Token;


            Log.Debug(TAG, "FCM Refreshed token: " + refreshedToken);
            TOKEN = refreshedToken;
            SendRegistrationToServer(refreshedToken);
        }

        void SendRegistrationToServer(string token)
        {

        }
    }
}

// Plain stand-ins, for a plain process with no device, for the Android libraries the app's Android head calls:
// Google Play services availability (Xamarin.GooglePlayServices.Base: always available), Firebase Cloud
// Messaging (Xamarin.Firebase.Iid / Messaging: the token is whatever a test sets; messages arrive when Android's
// part calls the service's OnMessageReceived), RootBeer (Com.Scottyab.Rootbeer: answers from a setting) and
// Plugin.CurrentActivity (keeps the activity it is given).
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.OS;

namespace Android.Gms.Common
{
    public static class ConnectionResult
    {
        public const int Success = 0;
    }

    public class GoogleApiAvailability : Java.Lang.Object
    {
        public static GoogleApiAvailability Instance { get; } = new GoogleApiAvailability();

        public int IsGooglePlayServicesAvailable(Context context)
        {
            return ConnectionResult.Success;
        }

        public bool IsUserResolvableError(int errorCode)
        {
            return false;
        }

        public string GetErrorString(int errorCode)
        {
            return errorCode == ConnectionResult.Success ? "SUCCESS" : "UNKNOWN_ERROR_CODE(" + errorCode + ")";
        }
    }
}

namespace Firebase
{
    public class FirebaseApp : Java.Lang.Object
    {
        private static FirebaseApp _instance;

        private FirebaseApp()
        {
        }

        /// <summary>The default app once InitializeApp ran, else null.</summary>
        public static FirebaseApp Instance => _instance;

        public static FirebaseApp InitializeApp(Context context)
        {
            if (_instance == null)
            {
                _instance = new FirebaseApp();
            }
            return _instance;
        }
    }
}

namespace Firebase.Iid
{
    public class FirebaseInstanceId : Java.Lang.Object
    {
        private FirebaseInstanceId()
        {
        }

        public static FirebaseInstanceId Instance { get; } = new FirebaseInstanceId();

        /// <summary>The device's registration token; null until a test or the example sets one.</summary>
        public string Token { get; set; }
    }

    public class FirebaseInstanceIdService : Service
    {
        public virtual void OnTokenRefresh()
        {
        }
    }
}

namespace Firebase.Messaging
{
    public class RemoteMessage : Java.Lang.Object
    {
        public RemoteMessage(string from, IDictionary<string, string> data)
        {
            From = from;
            Data = new Dictionary<string, string>(data ?? new Dictionary<string, string>());
        }

        public string From { get; }

        public IDictionary<string, string> Data { get; }
    }

    public class FirebaseMessagingService : Service
    {
        public virtual void OnMessageReceived(RemoteMessage message)
        {
        }
    }
}

namespace Com.Scottyab.Rootbeer
{
    public class RootBeer : Java.Lang.Object
    {
        public RootBeer(Context context)
        {
        }

        /// <summary>What every RootBeer check answers; false (no root found) unless a test says otherwise.</summary>
        public static bool DeviceIsRooted { get; set; }

        public bool IsRootedWithoutBusyBoxCheck => DeviceIsRooted;
    }
}

namespace Plugin.CurrentActivity
{
    public interface ICurrentActivity
    {
        Activity Activity { get; set; }

        void Init(Activity activity, Bundle bundle);
    }

    public static class CrossCurrentActivity
    {
        public static ICurrentActivity Current { get; } = new CurrentActivityImplementation();

        private class CurrentActivityImplementation : ICurrentActivity
        {
            public Activity Activity { get; set; }

            public void Init(Activity activity, Bundle bundle)
            {
                Activity = activity;
            }
        }
    }
}

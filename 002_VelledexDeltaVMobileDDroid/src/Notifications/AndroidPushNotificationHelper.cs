/*
 * Turns incoming push messages into system notifications and, when one is tapped, sends the app to
 * the matching page. Message data is parsed into alarm or custom notification objects. Each gets a
 * MainActivity intent whose extras (ALARM_ID, WatchListItemId, Title, Detail, Username) carry the
 * target. NotificationMightHaveBeenClicked later reads those extras back. Depending on demo mode
 * and login state, it either navigates at once or stores the ids in the shared Config for handling
 * after login.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Support.V4.App;
using Velledex.DeltaVMobile.Infrastructure;
using Velledex.DeltaVMobile.Infrastructure.Notifications;
using Velledex.DeltaVMobile.Utilities;
using Velledex.DeltaVMobile.ViewModels;
using Velledex.DeltaVMobile.ViewModels.HomePage;
using Firebase.Messaging;
using ReactiveUI;
using Splat;
namespace Velledex.DeltaVMobile.D.Droid.Notifications
{
    public class AndroidPushNotificationHelper
    {
        /// <summary>
        /// Settings object from the service locator. Click handling reads mode and login state from
        /// it, and writes pending ids and the IsNotification flag into it.
        /// </summary>
        private readonly Config _config;

        public AndroidPushNotificationHelper()
        {
            _config = Locator.Current.GetService<Config>();
        }

        public void ShowAlarmNotificationBanner(DeltaVFirebaseMessagingService firebaseMessagingService, RemoteMessage message)
        {
            PushAlarmNotification pushAlarmNotification = GetPushAlarmNotification(message);

            if (pushAlarmNotification == null)
                return;

            // An id above 0 shows an alarm banner with the id attached. An id of 0, which includes
            // an unparsable id because TryParse yields 0, shows a general banner without it. A
            // negative id shows nothing.
            if (pushAlarmNotification.Id > 0)
            {
                Intent intent = new Intent(firebaseMessagingService, typeof(MainActivity));
                intent.PutExtra("ALARM_ID", pushAlarmNotification.Id.ToString());
                intent.AddFlags(ActivityFlags.ClearTop);

                string alarmBody = NotificationFormatter.Format(pushAlarmNotification.Title, pushAlarmNotification.Detail);
                ShowNotification("DeltaV Mobile Alarm", alarmBody, intent);
            }

            if (pushAlarmNotification.Id == 0)
            {
                Intent intent = new Intent(firebaseMessagingService, typeof(MainActivity));
                intent.AddFlags(ActivityFlags.ClearTop);

                ShowNotification("DeltaV Mobile", pushAlarmNotification.Detail, intent);
            }
        }

        public PushAlarmNotification GetPushAlarmNotification(RemoteMessage message)
        {
            PushAlarmNotification notification = null;

            string alarmId = "";
            // Both key spellings are accepted. The second lookup runs only when the first fails,
            // so the first spelling wins when both are present.
            if (message.Data.TryGetValue("AlarmListId", out alarmId) || message.Data.TryGetValue("AlarmlistId", out alarmId))
            {
                // A missing or non-numeric value leaves the id at 0, which the banner code treats
                // as a general message.
                int.TryParse(alarmId, out var alarmIdInt32);

                // Missing keys leave the matching fields null.
                message.Data.TryGetValue("AlarmDetail", out var alarmDetail);
                message.Data.TryGetValue("AlarmTitle", out var alarmTitle);
                message.Data.TryGetValue("Username", out var username);

                notification = new PushAlarmNotification()
                    {
                        Id = alarmIdInt32,
                        Detail = alarmDetail,
                        Title = alarmTitle,
                        Username = username
                    };
            }

            return notification;
        }

        public void ShowCustomNotificationBanner(DeltaVFirebaseMessagingService firebaseMessagingService, RemoteMessage message)
        {
            PushCustomNotification pushCustomNotification = GetPushCustomNotification(message);

            if (pushCustomNotification == null)
                return;

            // Unlike alarms, a custom message needs a positive id; 0 or a failed parse shows
            // nothing.
            if (pushCustomNotification.Id <= 0)
                return;

            Intent intent = new Intent(firebaseMessagingService, typeof(MainActivity));
            intent.PutExtra("WatchListItemId", pushCustomNotification.Id.ToString());
            intent.PutExtra("Detail", pushCustomNotification.Detail);
            intent.PutExtra("Title", pushCustomNotification.Title);
            intent.PutExtra("Username", pushCustomNotification.Username);
            intent.AddFlags(ActivityFlags.ClearTop);
            // The body joins title and detail with a slash; for example, "Pump" and "Stopped" give
            // "Pump/Stopped".
            ShowNotification("DeltaV Mobile Custom Notification",
                $"{pushCustomNotification.Title}/{pushCustomNotification.Detail}", intent);
        }

        /// <summary>
        /// Static so the demo creator can post through the same channel with the same tap
        /// behaviour.
        /// </summary>
        public static void ShowNotification(string title, string body, Intent intent)
        {
            Context ctx = Application.Context;

            var notificationManager = NotificationManager.FromContext(Application.Context);

            // Milliseconds since midnight serve as both the pending-intent request code and the
            // notification id, so postings made at different moments get distinct values. For
            // example, 09:30:00.250 gives 34200250.
            int pendingIntentId = Convert.ToInt32(DateTime.Now.TimeOfDay.TotalMilliseconds);

            // Notification channels exist only from Android 8.0 (API 26) on. Creating a channel
            // with an existing id does not make a second one, so this runs on every call.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
            {
                NotificationChannel channel = new NotificationChannel("main", 
                    "Notifications Channel", NotificationImportance.High);

                notificationManager.CreateNotificationChannel(channel);
            }

            var notificationBuilder = new NotificationCompat.Builder(ctx, "main")
                .SetSmallIcon(Resource.Drawable.AppIcon)
                .SetContentTitle(title)
                .SetStyle(new NotificationCompat.BigTextStyle().BigText(body))
                .SetContentText(body)
                .SetAutoCancel(true);

            //  Add back stack to new created intent
            TaskStackBuilder stackBuilder = TaskStackBuilder.Create(ctx);
            stackBuilder.AddNextIntent(intent);
            // UpdateCurrent replaces the extras of a matching pending intent, which only happens
            // if a request code repeats.
            PendingIntent resultPendingIntent = PendingIntent.GetActivity(Application.Context, pendingIntentId, intent, PendingIntentFlags.UpdateCurrent);
            notificationBuilder.SetContentIntent(resultPendingIntent);

            // Uses the same number as the request code, so a new notification replaces an earlier
            // one only if both were posted in the same millisecond.
            notificationManager.Notify(pendingIntentId, notificationBuilder.Build());
        }

        /// <summary>
        /// Reads the watch-list payload, taking the title from the Header key; returns null when
        /// WatchListItemId is absent.
        /// </summary>
        public PushCustomNotification GetPushCustomNotification(RemoteMessage message)
        {
            PushCustomNotification notification = null;

            var messageData = message.Data;

            if (messageData.TryGetValue("WatchListItemId", out var watchListItemId))
            {
                int.TryParse(watchListItemId, out var itemId);

                messageData.TryGetValue("Detail", out var detail);
                messageData.TryGetValue("Header", out var header);
                messageData.TryGetValue("Username", out var username);

                notification = new PushCustomNotification()
                {
                    Id = itemId,
                    Detail = detail,
                    Title = header,
                    Username = username
                };
            }

            return notification;
        }

        /// <summary>
        /// Runs with the launching intent. In demo mode, a demo alarm opens the alarm page, and
        /// anything else resets navigation to the root and stores the watch-list id. When the user
        /// is logged in, both the alarm page and the custom page are attempted. Otherwise the ids
        /// are stored in Config.
        /// </summary>
        public void NotificationMightHaveBeenClicked(Intent intent)
        {
            if (_config.IsInDemoMode)
            {
                if (IsDemoAlarm(intent))
                {
                    // Flagged so the resume that follows a tap does not leave demo mode.
                    _config.IsNotification = true;
                    GoToAlarmNotificationPage(intent);
                }
                else
                {
                    //  Clicking on custom notification in demo mode.
                    var nav = Locator.Current.GetService<INavigationService<ReactiveObject>>();
                    // The returned task is not awaited, so this method goes on while navigation
                    // runs.
                    nav.PopToRootAsync(false);

                    GoToLoginThenCustomNotificationPage(intent);
                }
            }
            else if (_config.IsUserLoggedIn())
            {
                _config.IsNotification = true;
                GoToAlarmNotificationPage(intent);
                GoToCustomNotificationPage(intent);
            }
            else
            {
                // A plain launch carries no extras, so it is not flagged as opened from a notification.
                _config.IsNotification = intent.Extras != null;
                GoToLoginThenAlarmListPage(intent);
                GoToLoginThenCustomNotificationPage(intent);
            }
        }

        private bool IsDemoAlarm(Intent intent)
        {
            // Any non-blank value counts; the demo creator sets it to "true".
            string isDemoAlarm = intent.GetStringExtra("DEMO_ALARM");
            return !string.IsNullOrWhiteSpace(isDemoAlarm);
        }

        private void GoToLoginThenCustomNotificationPage(Intent intent)
        {
            string watchListItemId = intent.GetStringExtra("WatchListItemId");

            // A missing or non-numeric extra leaves the stored id unchanged.
            if (int.TryParse(watchListItemId, out var watchListItemIdInt32))
            {
                _config.NotificationWatchListItemId = watchListItemIdInt32;
            }
        }

        private void GoToLoginThenAlarmListPage(Intent intent)
        {
            string alarmListId = intent.GetStringExtra("ALARM_ID");

            // A missing or non-numeric extra leaves the stored id unchanged.
            if (int.TryParse(alarmListId, out var alarmListIdInt32))
            {
                _config.NotificationAlarmListId = alarmListIdInt32;
            }
        }

        private void GoToAlarmNotificationPage(Intent intent)
        {
            // A launch without extras has nothing to open.
            if(intent.Extras == null)
                return;

            string alarmListId = intent.GetStringExtra("ALARM_ID");

            int.TryParse(alarmListId, out var alarmListIdInt32);

            // Zero covers both a missing and an unparsable ALARM_ID, so neither one navigates.
            if (alarmListIdInt32 > 0)
            {
                var nav = Locator.Current.GetService<INavigationService<ReactiveObject>>();
                HomeListViewModel homeViewModel = Locator.Current.GetService<HomeListViewModel>();

                var alarmListVM = Locator.Current.GetService<ViewModels.AlarmListViewModel>();
                // The id is set on the resolved view model before it is pushed, so the alarm page
                // opens on that list.
                alarmListVM.AlarmListId = alarmListIdInt32;

                nav.PushWithNewMainPageFromPushAsync(alarmListVM, homeViewModel);
            }
        }

        private void GoToCustomNotificationPage(Intent intent)
        {
            var pushCustomNotification = GetPushCustomNotification(intent);
            // Blocks the calling thread until the click-handling task finishes.
            pushCustomNotification.NotificationClicked().ConfigureAwait(false).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Always returns an object. Without extras or without an auth token, none of the intent's
        /// values are filled in.
        /// </summary>
        private PushCustomNotification GetPushCustomNotification(Intent intent)
        {
            PushCustomNotification notification = new PushCustomNotification();

            if (intent.Extras == null || string.IsNullOrEmpty(_config.AuthToken))
                return notification;

            string watchListItemId = intent.GetStringExtra("WatchListItemId");

            // A non-numeric or absent id becomes 0.
            int.TryParse(watchListItemId, out var watchListItemIdInt32);

            notification.Id = watchListItemIdInt32;
            notification.Title = intent.GetStringExtra("Title");
            notification.Detail = intent.GetStringExtra("Detail");
            notification.Username = intent.GetStringExtra("Username");

            return notification;
        }
    }
}

// Stand-in for Android's Android.App (Xamarin.Android binding), for a plain process with no device. Android's
// part (a test or the example) creates the activity and drives its lifecycle through the Perform* methods, as
// Android's activity manager would. Recreate and Finish are recorded, not carried out. Posted notifications and
// their channels are recorded in lists a test can read; nothing is shown.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using Android.Views;

namespace Android.App
{
    /// <summary>
    /// Lets an activity run as a plain object: it takes its requested orientation from its Activity
    /// attribute, or Unspecified when it has none, and gets its own window. The posted
    /// notifications and created channels sit in static lists that every caller shares, and they
    /// stay there until ClearRecords empties them.
    /// </summary>
    public class Application : Context
    {
        private Application()
        {
        }

        /// <summary>The application's context.</summary>
        public static Context Context { get; } = new Application();
    }

    public class Activity : Context
    {
        public Activity()
        {
            Intent = new Intent("android.intent.action.MAIN");
            var attribute = (ActivityAttribute)Attribute.GetCustomAttribute(GetType(), typeof(ActivityAttribute));
            RequestedOrientation = attribute != null ? attribute.ScreenOrientation : ScreenOrientation.Unspecified;
            Window = new Window(this);
        }

        /// <summary>The intent that started the activity; a plain MAIN intent unless Android's part sets another.</summary>
        public Intent Intent { get; set; }

        public ScreenOrientation RequestedOrientation { get; set; }

        public Window Window { get; }

        /// <summary>
        /// Here this is the application's context. On Android, an activity's base context is its
        /// own ContextImpl, not the Application object.
        /// </summary>
        public Context BaseContext => Application.Context;

        /// <summary>The theme resource set last with SetTheme.</summary>
        public int ThemeResId { get; private set; }

        /// <summary>How many times Recreate was called.</summary>
        public int RecreateCount { get; private set; }

        public bool IsFinishing { get; private set; }

        public virtual void SetTheme(int resid)
        {
            ThemeResId = resid;
        }

        public T FindViewById<T>(int id) where T : View
        {
            return Window.DecorView.FindViewById(id) as T;
        }

        public void Recreate()
        {
            RecreateCount++;
        }

        public virtual void Finish()
        {
            IsFinishing = true;
        }

        public virtual void OnConfigurationChanged(Configuration newConfig)
        {
        }

        public virtual bool OnOptionsItemSelected(IMenuItem item)
        {
            return false;
        }

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected virtual void OnStart()
        {
        }

        protected virtual void OnResume()
        {
        }

        protected virtual void OnPause()
        {
        }

        protected virtual void OnStop()
        {
        }

        protected virtual void OnDestroy()
        {
        }

        protected virtual void OnNewIntent(Intent intent)
        {
        }

        // What Android's activity manager calls.

        public void PerformCreate(Bundle savedInstanceState)
        {
            // The Perform methods only call the matching On method. On Android, a
            // SuperNotCalledException is thrown when an override of a lifecycle method does not
            // call the base method; this stub does no such check.
            OnCreate(savedInstanceState);
        }

        public void PerformStart()
        {
            OnStart();
        }

        public void PerformResume()
        {
            OnResume();
        }

        public void PerformPause()
        {
            OnPause();
        }

        public void PerformStop()
        {
            OnStop();
        }

        public void PerformDestroy()
        {
            OnDestroy();
        }

        /// <summary>A new intent for the running activity (launch mode singleTask or singleTop).</summary>
        public void PerformNewIntent(Intent intent)
        {
            OnNewIntent(intent);
        }
    }

    public class Service : Context
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public bool MainLauncher { get; set; }

        public string Label { get; set; }

        public string Icon { get; set; }

        public string Theme { get; set; }

        public ScreenOrientation ScreenOrientation { get; set; } = ScreenOrientation.Unspecified;

        public LaunchMode LaunchMode { get; set; }

        public ConfigChanges ConfigurationChanges { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions)
        {
            Actions = actions;
        }

        public string[] Actions { get; }

        public bool AutoVerify { get; set; }

        public string[] Categories { get; set; }

        public string DataScheme { get; set; }

        public string DataHost { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
        public bool Exported { get; set; }
    }

    public enum NotificationImportance
    {
        High = 4
    }

    public class NotificationChannel : Java.Lang.Object
    {
        public NotificationChannel(string id, string name, NotificationImportance importance)
        {
            Id = id;
            Name = name;
            Importance = importance;
        }

        public string Id { get; }

        public string Name { get; }

        public NotificationImportance Importance { get; }
    }

    /// <summary>A notification as its builder made it.</summary>
    public class Notification : Java.Lang.Object
    {
        public string ChannelId { get; internal set; }

        public int SmallIcon { get; internal set; }

        public string ContentTitle { get; internal set; }

        public string ContentText { get; internal set; }

        /// <summary>The text of a big-text style, or null.</summary>
        public string BigText { get; internal set; }

        public bool AutoCancel { get; internal set; }

        public PendingIntent ContentIntent { get; internal set; }
    }

    /// <summary>Records what is posted; nothing is shown.</summary>
    public class NotificationManager : Java.Lang.Object
    {
        private static readonly NotificationManager _manager = new NotificationManager();
        private static readonly List<(int Id, Notification Notification)> _posted = new List<(int Id, Notification Notification)>();
        private static readonly List<NotificationChannel> _channels = new List<NotificationChannel>();

        private NotificationManager()
        {
        }

        /// <summary>Every Notify call, in order.</summary>
        public static IReadOnlyList<(int Id, Notification Notification)> Posted
        {
            get { lock (_posted) return _posted.ToArray(); }
        }

        /// <summary>Every channel created, in order (creating the same id again is recorded again).</summary>
        public static IReadOnlyList<NotificationChannel> Channels
        {
            get { lock (_channels) return _channels.ToArray(); }
        }

        public static void ClearRecords()
        {
            lock (_posted) _posted.Clear();
            lock (_channels) _channels.Clear();
        }

        public static NotificationManager FromContext(Context context)
        {
            return _manager;
        }

        public void CreateNotificationChannel(NotificationChannel channel)
        {
            lock (_channels) _channels.Add(channel);
        }

        public void Notify(int id, Notification notification)
        {
            lock (_posted) _posted.Add((id, notification));
        }
    }

    [Flags]
    public enum PendingIntentFlags
    {
        UpdateCurrent = 0x8000000
    }

    /// <summary>Keeps the intent that a tap on its notification would start.</summary>
    public class PendingIntent : Java.Lang.Object
    {
        private PendingIntent(int requestCode, Intent intent, PendingIntentFlags flags)
        {
            RequestCode = requestCode;
            Intent = intent;
            Flags = flags;
        }

        public int RequestCode { get; }

        public Intent Intent { get; }

        public PendingIntentFlags Flags { get; }

        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags)
        {
            // Each call gives a new object here. On Android, asking again for an equal intent with
            // the same request code returns the existing pending intent, and UpdateCurrent
            // replaces its extras.
            return new PendingIntent(requestCode, intent, flags);
        }
    }

    public class TaskStackBuilder : Java.Lang.Object
    {
        private readonly List<Intent> _intents = new List<Intent>();

        private TaskStackBuilder()
        {
        }

        public static TaskStackBuilder Create(Context context)
        {
            return new TaskStackBuilder();
        }

        public TaskStackBuilder AddNextIntent(Intent nextIntent)
        {
            _intents.Add(nextIntent);
            return this;
        }
    }
}

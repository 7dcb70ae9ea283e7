// Stand-in for Android's Android.Content, Android.Content.PM and Android.Content.Res (Xamarin.Android binding),
// for a plain process with no device. The context answers for the installed app (package name, version,
// manifest meta-data from settings a test or the example can change). Activities started through a context are
// recorded, not run: Android's part (a test or the example) reads them; only the device's certificate installer
// acts (a certificate file viewed through a FileProvider goes into the stand-in device's trust store).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;

namespace Android.Content
{
    public class Context : Java.Lang.Object
    {
        private static readonly List<Intent> _startedActivities = new List<Intent>();
        private static readonly Resources _resources = new Resources();

        /// <summary>The installed app's package name.</summary>
        public static string AppPackageName { get; set; } = "com.velledex.deltavmobile";

        /// <summary>Every intent handed to StartActivity, in order.</summary>
        public static IReadOnlyList<Intent> StartedActivities
        {
            get { lock (_startedActivities) return _startedActivities.ToArray(); }
        }

        /// <summary>Raised after an intent is recorded by StartActivity, on the caller's thread.</summary>
        public static event Action<Intent> ActivityStarted;

        public static void ClearStartedActivities()
        {
            lock (_startedActivities) _startedActivities.Clear();
        }

        public virtual string PackageName => AppPackageName;

        public virtual PackageManager PackageManager { get; } = new PackageManager();

        public virtual Context ApplicationContext => Android.App.Application.Context;

        public virtual Resources Resources => _resources;

        public virtual void StartActivity(Intent intent)
        {
            lock (_startedActivities) _startedActivities.Add(intent);
            InstallCertificate(intent);
            ActivityStarted?.Invoke(intent);
        }

        /// <summary>
        /// The device's certificate installer: a certificate file viewed through the app's
        /// FileProvider is added to the device's trust store (as if the user confirmed it).
        /// </summary>
        private static void InstallCertificate(Intent intent)
        {
            var file = intent.Action == Intent.ActionView && intent.Type == "application/pkix-cert" && intent.Data != null
                ? Android.Support.V4.Content.FileProvider.GetFileForUri(intent.Data)
                : null;
            if (file != null)
            {
                ModernHttpClient.NativeMessageHandler.AddTrustedCertificate(
                    System.Security.Cryptography.X509Certificates.X509CertificateLoader.LoadCertificateFromFile(file.Path));
            }
        }
    }

    public class Intent : Java.Lang.Object, IParcelable
    {
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionSend = "android.intent.action.SEND";
        public const string ActionChooser = "android.intent.action.CHOOSER";
        public const string CategoryDefault = "android.intent.category.DEFAULT";
        public const string CategoryBrowsable = "android.intent.category.BROWSABLE";
        public const string ExtraSubject = "android.intent.extra.SUBJECT";
        public const string ExtraText = "android.intent.extra.TEXT";
        public const string ExtraStream = "android.intent.extra.STREAM";
        public const string ExtraIntent = "android.intent.extra.INTENT";
        public const string ExtraTitle = "android.intent.extra.TITLE";

        private Bundle _extras;

        public Intent()
        {
        }

        public Intent(string action)
        {
            Action = action;
        }

        /// <summary>An intent for the given component (an activity or service class of the app).</summary>
        public Intent(Context packageContext, Type type)
        {
            ComponentType = type;
        }

        public string Action { get; set; }

        public Android.Net.Uri Data { get; set; }

        public string Type { get; set; }

        public ActivityFlags Flags { get; set; }

        /// <summary>The class an explicit intent names, or null.</summary>
        public Type ComponentType { get; }

        /// <summary>Null until an extra is put, as on Android.</summary>
        public Bundle Extras => _extras;

        public Intent SetAction(string action)
        {
            Action = action;
            return this;
        }

        public Intent SetType(string type)
        {
            Type = type;
            return this;
        }

        public Intent SetDataAndType(Android.Net.Uri data, string type)
        {
            Data = data;
            Type = type;
            return this;
        }

        public Intent AddFlags(ActivityFlags flags)
        {
            Flags |= flags;
            return this;
        }

        public Intent PutExtra(string name, string value)
        {
            GetOrCreateExtras().PutString(name, value);
            return this;
        }

        public Intent PutExtra(string name, IParcelable value)
        {
            GetOrCreateExtras().PutParcelable(name, value);
            return this;
        }

        public string GetStringExtra(string name)
        {
            return _extras?.GetString(name);
        }

        public Java.Lang.Object GetParcelableExtra(string name)
        {
            return _extras?.Get(name);
        }

        /// <summary>An ACTION_CHOOSER intent that carries the target intent and the chooser's title.</summary>
        public static Intent CreateChooser(Intent target, string title)
        {
            var chooser = new Intent(ActionChooser);
            chooser.PutExtra(ExtraIntent, target);
            chooser.PutExtra(ExtraTitle, title);
            return chooser;
        }

        private Bundle GetOrCreateExtras()
        {
            if (_extras == null)
            {
                _extras = new Bundle();
            }
            return _extras;
        }
    }

    [Flags]
    public enum ActivityFlags
    {
        GrantReadUriPermission = 0x1,
        NewDocument = 0x80000,
        ClearTop = 0x4000000,
        NewTask = 0x10000000,
        SingleTop = 0x20000000
    }
}

namespace Android.Content.PM
{
    public class PackageManager : Java.Lang.Object
    {
        /// <summary>The installed app's versionName.</summary>
        public static string InstalledVersionName { get; set; } = "1.0";

        /// <summary>The installed app's versionCode.</summary>
        public static int InstalledVersionCode { get; set; } = 1;

        /// <summary>The manifest's application meta-data (name to value).</summary>
        public static Dictionary<string, string> ApplicationMetaData { get; } = new Dictionary<string, string>();

        /// <summary>
        /// The installed app's AndroidManifest.xml, copied beside the program, gives its version and
        /// meta-data.
        /// </summary>
        static PackageManager()
        {
            var path = Path.Combine(AppContext.BaseDirectory, "AndroidManifest.xml");
            if (!File.Exists(path))
            {
                return;
            }

            XNamespace android = "http://schemas.android.com/apk/res/android";
            var manifest = XDocument.Load(path).Root;
            InstalledVersionName = (string)manifest.Attribute(android + "versionName") ?? InstalledVersionName;
            InstalledVersionCode = (int?)manifest.Attribute(android + "versionCode") ?? InstalledVersionCode;
            foreach (var metaData in manifest.Element("application")?.Elements("meta-data") ?? Enumerable.Empty<XElement>())
            {
                ApplicationMetaData[(string)metaData.Attribute(android + "name")] = (string)metaData.Attribute(android + "value");
            }
        }

        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
        {
            return new PackageInfo
            {
                PackageName = packageName,
                VersionName = InstalledVersionName,
                VersionCode = InstalledVersionCode
            };
        }

        /// <summary>MetaData is filled only when PackageInfoFlags.MetaData is asked for, as on Android.</summary>
        public ApplicationInfo GetApplicationInfo(string packageName, PackageInfoFlags flags)
        {
            var info = new ApplicationInfo { PackageName = packageName };
            if ((flags & PackageInfoFlags.MetaData) != 0)
            {
                info.MetaData = new Bundle();
                lock (ApplicationMetaData)
                {
                    foreach (var entry in ApplicationMetaData)
                    {
                        info.MetaData.PutString(entry.Key, entry.Value);
                    }
                }
            }
            return info;
        }
    }

    public class PackageInfo : Java.Lang.Object
    {
        public string PackageName { get; set; }

        public string VersionName { get; set; }

        public int VersionCode { get; set; }
    }

    public class ApplicationInfo : Java.Lang.Object
    {
        public string PackageName { get; set; }

        public Bundle MetaData { get; set; }
    }

    [Flags]
    public enum PackageInfoFlags
    {
        MetaData = 0x80
    }

    public enum ScreenOrientation
    {
        Unspecified = -1,
        Portrait = 1,
        Sensor = 4,
        FullSensor = 10
    }

    public enum LaunchMode
    {
        SingleTask = 2
    }

    [Flags]
    public enum ConfigChanges
    {
        Orientation = 0x80,
        ScreenSize = 0x400
    }
}

namespace Android.Content.Res
{
    public class Configuration : Java.Lang.Object
    {
        public Orientation Orientation { get; set; }
    }

    public enum Orientation
    {
        Undefined = 0
    }

    public class ColorStateList : Java.Lang.Object
    {
        private ColorStateList(int color)
        {
            DefaultColor = color;
        }

        public int DefaultColor { get; }

        public static ColorStateList ValueOf(int color)
        {
            return new ColorStateList(color);
        }
    }

    /// <summary>
    /// The app's resources. Identifiers are known by name ("android:id/search_plate"); a view that a stand-in
    /// widget builds gets its id from here, so GetIdentifier finds it.
    /// </summary>
    public class Resources : Java.Lang.Object
    {
        private static readonly Dictionary<string, int> _identifiers = new Dictionary<string, int>();

        public Android.Util.DisplayMetrics DisplayMetrics { get; } = new Android.Util.DisplayMetrics();

        /// <summary>The identifier of a known resource, or 0 when there is none.</summary>
        public int GetIdentifier(string name, string defType, string defPackage)
        {
            var fullName = name.Contains("/") ? name : $"{defPackage}:{defType}/{name}";
            lock (_identifiers)
            {
                return _identifiers.TryGetValue(fullName, out var id) ? id : 0;
            }
        }

        internal static int Identifier(string fullName)
        {
            lock (_identifiers)
            {
                if (!_identifiers.TryGetValue(fullName, out var id))
                {
                    id = 0x01020000 + _identifiers.Count + 1;
                    _identifiers.Add(fullName, id);
                }
                return id;
            }
        }
    }
}

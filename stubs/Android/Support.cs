// Stand-in for the Android support libraries (Xamarin.Android.Support.v4 / v7.AppCompat bindings): the v4
// NotificationCompat builder, the v4 FileProvider and the v7 Toolbar, for a plain process with no device.
// FileProvider gives content:// URIs for files and can tell which file a URI it gave stands for (as the
// receiving app reads it through the provider).
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Views;

namespace Android.Support.V4.App
{
    public static class NotificationCompat
    {
        public abstract class Style : Java.Lang.Object
        {
        }

        public class BigTextStyle : Style
        {
            public string Text { get; private set; }

            public BigTextStyle BigText(string text)
            {
                Text = text;
                return this;
            }
        }

        public class Builder : Java.Lang.Object
        {
            private readonly Notification _notification = new Notification();

            public Builder(Context context, string channelId)
            {
                _notification.ChannelId = channelId;
            }

            public Builder SetSmallIcon(int icon)
            {
                _notification.SmallIcon = icon;
                return this;
            }

            public Builder SetContentTitle(string title)
            {
                _notification.ContentTitle = title;
                return this;
            }

            public Builder SetContentText(string text)
            {
                _notification.ContentText = text;
                return this;
            }

            public Builder SetStyle(Style style)
            {
                _notification.BigText = (style as BigTextStyle)?.Text;
                return this;
            }

            public Builder SetAutoCancel(bool autoCancel)
            {
                _notification.AutoCancel = autoCancel;
                return this;
            }

            public Builder SetContentIntent(PendingIntent intent)
            {
                _notification.ContentIntent = intent;
                return this;
            }

            public Notification Build()
            {
                return new Notification
                {
                    ChannelId = _notification.ChannelId,
                    SmallIcon = _notification.SmallIcon,
                    ContentTitle = _notification.ContentTitle,
                    ContentText = _notification.ContentText,
                    BigText = _notification.BigText,
                    AutoCancel = _notification.AutoCancel,
                    ContentIntent = _notification.ContentIntent
                };
            }
        }
    }
}

namespace Android.Support.V4.Content
{
    public class FileProvider : Java.Lang.Object
    {
        private static readonly Dictionary<string, string> _files = new Dictionary<string, string>();

        /// <summary>content://authority/root/absolute-path-of-the-file</summary>
        public static Android.Net.Uri GetUriForFile(Context context, string authority, Java.IO.File file)
        {
            var path = System.IO.Path.GetFullPath(file.Path);
            var uri = "content://" + authority + "/root" + new System.Uri(path).AbsolutePath;
            lock (_files) _files[uri] = path;
            return Android.Net.Uri.Parse(uri);
        }

        /// <summary>The file a URI from GetUriForFile stands for, or null for any other URI.</summary>
        public static Java.IO.File GetFileForUri(Android.Net.Uri uri)
        {
            lock (_files)
            {
                return _files.TryGetValue(uri.ToString(), out var path) ? new Java.IO.File(path) : null;
            }
        }
    }
}

namespace Android.Support.V7.Widget
{
    /// <summary>An app bar; its insets are Material's defaults (16dp, and 72dp next to a navigation icon).</summary>
    public class Toolbar : ViewGroup
    {
        public Toolbar(Context context) : base(context)
        {
            var density = context.Resources.DisplayMetrics.Density;
            ContentInsetStart = (int)(16 * density);
            ContentInsetStartWithNavigation = (int)(72 * density);
        }

        public int ContentInsetStart { get; set; }

        public int ContentInsetStartWithNavigation { get; set; }
    }
}

/*
 * Shares the current screen as a PNG, together with a link, through the Android chooser.
 * ShowShareDialog does nothing for a blank url. Otherwise, building the send intent captures the
 * current activity's root view. During that capture, a depth-first walk looks for a leaf view
 * whose text form contains "RenderSurface" and captures that view separately. The chart image is
 * painted over the matching area of the screenshot, and the result is saved under the app data
 * Screenshots folder. The saved file is then exposed on the intent through a FileProvider content
 * URI.
 */
using System;
using System.Threading.Tasks;

using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Net;
using Android.OS;
using Android.Support.V4.Content;
using Android.Views;

using Velledex.DeltaVMobile.Custom;

using Java.IO;

using Plugin.CurrentActivity;

using File = System.IO.File;
using Path = System.IO.Path;
using Directory = System.IO.Directory;
using FileInfo = System.IO.FileInfo;

using Uri = Android.Net.Uri;
using Xamarin.Essentials;

namespace Velledex.DeltaVMobile.D.Droid.Custom
{
    public class AndroidShareView : ICustomShareView
    {
        /// <summary>
        /// The trailing slash lets SaveImage append the file name by plain string interpolation.
        /// </summary>
        const string SCREENSHOTS_FOLDER = "Screenshots/";

        Context context;

        /// <summary>
        /// IterateViewChildren sets these during a capture, and MergeBitmap reads them for the
        /// chart's screen position and image. Capture clears both before it returns.
        /// </summary>
        private Android.Views.View _chartView;
        private Android.Graphics.Bitmap _chartBitmap;

        public async Task ShowShareDialog(string url)
        {
            context = Application.Context;

            await AuthorizedShowShareDialog(url);
        }

        private async Task AuthorizedShowShareDialog(string url)
        {
            // A blank url returns before any screenshot is taken or any file is written.
            if (string.IsNullOrWhiteSpace(url))
            { return; }

            // A VM policy built with no detections replaces whatever VM policy was active, so no
            // VM-level StrictMode checks apply while the chooser starts.
            var builder = new StrictMode.VmPolicy.Builder();
            StrictMode.SetVmPolicy(builder.Build());

            var intent = GetIntent(url);
            var activity = CrossCurrentActivity.Current.Activity;

            // A failure to start the chooser is swallowed, so the method completes without showing
            // anything.
            try
            {
                activity.StartActivity(Intent.CreateChooser(intent, "Share Image…"));
            }
            catch (Exception)
            { }
        }

        private Intent GetIntent(string url)
        {

            var intent = new Intent();
            intent.SetAction(Intent.ActionSend);
            intent.SetType("image/*");
            intent.PutExtra(Intent.ExtraSubject, "Check this DeltaV Mobile Page");
            intent.PutExtra(Intent.ExtraText, url);
            // The screenshot is taken and saved here, as a side effect of building the intent.
            intent.PutExtra(Intent.ExtraStream, GetScreenshotUri());
            intent.PutExtra("sms_body", url);
            // Grants the app chosen in the chooser read access to the content URI in ExtraStream.
            intent.AddFlags(ActivityFlags.GrantReadUriPermission);

            return intent;
        }

        private Uri GetScreenshotUri()
        {
            var screenshotBitmap = Capture();

            var uri = SaveImage(screenshotBitmap);

            context = Android.App.Application.Context;

            // The file URI from SaveImage is turned back into a file and mapped to a content URI.
            // FileProvider throws unless its configured paths cover the Screenshots folder.
            var contentUri = Android.Support.V4.Content.FileProvider.GetUriForFile(context, "com.velledex.deltavmobile.fileprovider", new Java.IO.File(uri.Path));

            return contentUri;
        }

        private Uri SaveImage(Bitmap bitmap)
        {
            Uri uri;
            try
            {
                if (!Directory.Exists(Path.Combine(FileSystem.AppDataDirectory, SCREENSHOTS_FOLDER)))
                {
                    Directory.CreateDirectory(Path.Combine(FileSystem.AppDataDirectory, SCREENSHOTS_FOLDER));
                }

                // The name uses local time on a 12-hour clock with an AM/PM marker. Two captures
                // in the same second therefore share a name, and FileMode.Create overwrites the
                // earlier file.
                var fileName = Path.Combine(FileSystem.AppDataDirectory, $"{SCREENSHOTS_FOLDER}deltav_{DateTime.Now:yyyy-MM-dd_hh-mm-ss-tt}.png");

                using (var fs = new System.IO.FileStream(fileName, System.IO.FileMode.Create))
                {
                    // The quality value is ignored for PNG, which is lossless.
                    bitmap.Compress(Bitmap.CompressFormat.Png, 100, fs);
                }

                var file = new Java.IO.File(fileName);
                uri = Uri.FromFile(file);
            }
            catch (Exception e)
            {
                System.Console.WriteLine(e);
                throw;
            }

            return uri;
        }

        private Bitmap Capture()
        {
            var activity = CrossCurrentActivity.Current.Activity;
            var view = activity.Window.DecorView.RootView;

            // This must run before the merge because it fills _chartView and _chartBitmap. If
            // several views match, the last one found wins.
            IterateViewChildren(view);

            var bitmap = GetScreenshot(view);

            if (_chartBitmap != null)
            {
                bitmap = MergeBitmap(bitmap, _chartBitmap);
            }

            // Clearing these keeps a later capture of a screen without a chart from reusing a
            // stale chart image.
            _chartBitmap = null;
            _chartView = null;

            return bitmap;
        }

        /// <summary>
        /// Copy makes a mutable ARGB_8888 bitmap that the canvas can draw on, leaving largeBitmap
        /// untouched. The chart's on-screen rectangle is filled white first, so transparent chart
        /// pixels show white instead of the screenshot underneath. The whole chart bitmap is then
        /// scaled into that rectangle. This relies on _chartView being set.
        /// </summary>
        public Bitmap MergeBitmap(Bitmap largeBitmap, Bitmap chartBitmap)
        {
            Bitmap mergeBitmap = largeBitmap.Copy(Android.Graphics.Bitmap.Config.Argb8888, true);
            Canvas merger = new Canvas(mergeBitmap);

            Rect sourceRect = new Rect(0, 0, chartBitmap.Width, chartBitmap.Height);

            int[] location = new int[2];
            _chartView.GetLocationOnScreen(location);

            Rect chartScreenRect = new Rect(location[0], location[1],
                _chartView.Width + location[0],
                _chartView.Height + location[1]);

            Paint whitePaint = new Paint
            {
                AntiAlias = true,
                Color = Color.Rgb(255, 255, 255)
            };

            merger.DrawRect(chartScreenRect, whitePaint);

            merger.DrawBitmap(chartBitmap, sourceRect, chartScreenRect, null);

            return mergeBitmap;
        }

        public string OutputString { get; private set; }

        /// <summary>
        /// Only leaf views are tested, so a ViewGroup whose text contains the marker is never
        /// picked.
        /// </summary>
        private void IterateViewChildren(Android.Views.View view)
        {
            if (view is ViewGroup viewGroup)
            {
                for (var i = 0; i < viewGroup.ChildCount; i++)
                {
                    var vChild = viewGroup.GetChildAt(i);
                    IterateViewChildren(vChild);
                }
            }
            else
            {
                if (view.ToString().Contains("RenderSurface"))
                {
                    _chartView = view;
                    _chartBitmap = GetScreenshot(view);
                }
            }
        }

        /// <summary>
        /// Returns null for a view with zero width or height, or when drawing throws. A null chart
        /// capture makes Capture skip the merge.
        /// </summary>
        private Bitmap GetScreenshot(Android.Views.View view)
        {
            try
            {
                if (view.Width == 0 || view.Height == 0)
                {
                    return null;
                }

                var bitmap = Bitmap.CreateBitmap(view.Width, view.Height, Bitmap.Config.Argb8888);
                var canvas = new Canvas(bitmap);
                view.Draw(canvas);

                return bitmap;
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}

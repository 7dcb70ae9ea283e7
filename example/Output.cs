// What the example prints: the screen (the current page, its title and what it shows, through the Forms
// platform stand-in's Screen) and what happened since the last print: alerts and action sheets, toasts,
// notifications posted, activities started, URIs opened and exceptions on the main thread (and in renderers).
// A chart is printed from what the app's chart renderer handed its SciChart surface.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Widget;
using SciChart.Charting.Visuals;
using Velledex.DeltaVMobile.D.Droid.Custom;
using Xamarin.Essentials;
using Xamarin.Forms.Platform.Android;

namespace Example
{
    public static class Output
    {
        private static int _alerts;
        private static int _toasts;
        private static int _notifications;
        private static int _started;
        private static int _launched;
        private static int _opened;
        private static int _errors;

        /// <summary>
        /// Waits until the main thread is idle and the screen and the records have not changed for half a second
        /// with nothing showing as busy, at most 15 s (awaited network work finishes meanwhile).
        /// </summary>
        public static void Settle()
        {
            var deadline = DateTime.UtcNow.AddSeconds(15);
            string last = null;
            var stableSince = DateTime.UtcNow;
            while (DateTime.UtcNow < deadline)
            {
                FormsPlatform.WaitForIdle(deadline - DateTime.UtcNow);
                var now = string.Join("\n", ScreenLines()) + FormsPlatform.Alerts.Count + Toast.Shown.Count
                    + NotificationManager.Posted.Count + Context.StartedActivities.Count + Launcher.OpenedUris.Count;
                if (now != last)
                {
                    last = now;
                    stableSince = DateTime.UtcNow;
                }
                else if (DateTime.UtcNow - stableSince >= TimeSpan.FromSeconds(0.5) && !now.Contains("(busy)"))
                {
                    return;
                }
                Thread.Sleep(100);
            }
        }

        public static void PrintScreen()
        {
            ScreenLines().ForEach(Console.WriteLine);
            foreach (var a in FormsPlatform.Alerts.Skip(_alerts))
            {
                var buttons = new[] { a.Accept, a.Destruction }.Concat(a.Buttons).Append(a.Cancel).Where(b => b != null);
                var answer = a.Answer is bool accepted ? (accepted ? a.Accept : a.Cancel) : a.Answer as string ?? "(cancelled)";
                var text = string.Join(" / ", new[] { a.Title, OneLine(a.Message) }.Where(t => t != null));
                Console.WriteLine($"{a.Kind.ToLowerInvariant()}: {text} [{string.Join("|", buttons)}] -> {answer}");
            }
            foreach (var toast in Toast.Shown.Skip(_toasts))
            {
                Console.WriteLine("toast: " + toast);
            }
            foreach (var (id, notification) in NotificationManager.Posted.Skip(_notifications))
            {
                Console.WriteLine($"notification {id}: {notification.ContentTitle} / {OneLine(notification.ContentText)} ({Describe(notification.ContentIntent?.Intent)})");
            }
            foreach (var intent in Context.StartedActivities.Skip(_started))
            {
                Console.WriteLine("started activity: " + Describe(intent));
            }
            foreach (var uri in Launcher.OpenedUris.Skip(_launched).Concat(FormsPlatform.OpenedUris.Skip(_opened)))
            {
                Console.WriteLine("opened: " + uri);
            }
            foreach (var e in FormsPlatform.Errors.Skip(_errors))
            {
                Console.WriteLine($"error: {e.GetType().Name}: {e.Message}");
            }
            _alerts = FormsPlatform.Alerts.Count;
            _toasts = Toast.Shown.Count;
            _notifications = NotificationManager.Posted.Count;
            _started = Context.StartedActivities.Count;
            _launched = Launcher.OpenedUris.Count;
            _opened = FormsPlatform.OpenedUris.Count;
            _errors = FormsPlatform.Errors.Count;
        }

        private static List<string> ScreenLines()
        {
            return Program.Ui(() =>
            {
                var page = FormsPlatform.CurrentPage;
                var lines = new List<string> { $"== {page?.GetType().Name} '{page?.Title}'" };
                if (page != null)
                {
                    lines.AddRange(Screen.Describe(page, DrawChart).Select(l => "  " + l));
                }
                return lines;
            });
        }

        // One line a series on the surface, with its points; a chart without its renderer draws nothing.
        private static string DrawChart(Xamarin.Forms.VisualElement chart)
        {
            if (!(FormsPlatform.GetRenderer(chart) is DvSciChartAndroid renderer) || !(renderer.Control is SciChartSurface surface))
            {
                return "[chart: not drawn]";
            }
            var points = surface.RenderableSeries.Select(series => series.DataSeries?.Count ?? 0).ToList();
            return points.Count == 0
                ? "[chart: no lines]"
                : $"[chart: {points.Count} line{(points.Count == 1 ? "" : "s")}, {string.Join("/", points)} points]";
        }

        // The intent's action (or class), type, data, flags, and the extras the app puts (the Bundle stand-in
        // cannot list its keys).
        private static string Describe(Intent intent)
        {
            if (intent == null)
            {
                return "no intent";
            }
            var parts = new List<string> { intent.Action ?? intent.ComponentType?.Name };
            if (intent.Type != null)
            {
                parts.Add("type=" + intent.Type);
            }
            if (intent.Data != null)
            {
                parts.Add("data=" + intent.Data);
            }
            if (intent.Flags != 0)
            {
                parts.Add("flags=" + intent.Flags);
            }
            foreach (var key in new[] { Intent.ExtraSubject, Intent.ExtraText, Intent.ExtraStream, Intent.ExtraTitle, "sms_body",
                "ALARM_ID", "DEMO_ALARM", "WatchListItemId", "Title", "Detail", "Username" })
            {
                if (intent.GetParcelableExtra(key) is Java.Lang.Object value)
                {
                    parts.Add($"{key}={value}");
                }
            }
            if (intent.GetParcelableExtra(Intent.ExtraIntent) is Intent target)
            {
                parts.Add($"intent=({Describe(target)})");
            }
            return OneLine(string.Join(" ", parts));
        }

        private static string OneLine(string text)
        {
            return text == null ? null : string.Join(" / ", text.Split(new[] { "\r\n", "\r", "\n" }, StringSplitOptions.None));
        }
    }
}

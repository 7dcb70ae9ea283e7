// The start: does Android's part for the app and no more. Usage: example [--physical-device] [link-url]. It
// launches the app's MainActivity (a MAIN intent, or a VIEW intent for the link), then reads the user's touches
// and the system's events from standard input, one command a line, hands each to the app as Android would and
// prints the screen after it. Commands: tap <target>, enter <target> <text>, pick <target> <index>,
// refresh [target], back, answer <accept|cancel|button text|yyyy-MM-dd|HH:mm> (for the next alert, or date or
// time dialog, given before the tap),
// wait <seconds>, link <url>, push <key>=<value>;..., open-notification [n], background, foreground,
// offline, online, show; "#" lines are comments. Closing standard input ends the activity.
using System;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Firebase.Messaging;
using Plugin.Connectivity;
using Splat;
using Velledex.DeltaVMobile.CannedData.Models;
using Velledex.DeltaVMobile.D.Droid;
using Velledex.DeltaVMobile.D.Droid.Notifications;
using Velledex.DeltaVMobile.Utilities.Realm;
using Xamarin.Essentials;
using Xamarin.Forms.Platform.Android;

namespace Example
{
    public static class Program
    {
        private static MainActivity _activity;

        public static int Main(string[] args)
        {
            var intent = new Intent("android.intent.action.MAIN");
            foreach (var arg in args)
            {
                if (arg == "--physical-device")
                {
                    DeviceInfo.DeviceType = DeviceType.Physical;
                }
                else
                {
                    intent = ViewIntent(arg);
                }
            }

            FormsPlatform.Install();
            Launch(intent);
            var deadline = DateTime.UtcNow.AddSeconds(30);
            while (Locator.Current.GetService<DemoDataRealmStore>()?.Any<CannedHomeList>() != true && DateTime.UtcNow < deadline)
            {
                Thread.Sleep(100);
            }
            Output.Settle();
            Output.PrintScreen();

            string line;
            while ((line = Console.ReadLine()) != null)
            {
                line = line.Trim();
                if (line.Length == 0 || line.StartsWith("#"))
                {
                    continue;
                }
                Console.WriteLine("> " + line);
                try
                {
                    if (!Run(line))
                    {
                        continue;
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine("error: " + e.Message);
                }
                if (_activity.RecreateCount > 0)
                {
                    // Android carries out Activity.Recreate: the activity is destroyed and a new one created.
                    Console.WriteLine("activity: recreated");
                    Ui(_activity.PerformPause, _activity.PerformStop, _activity.PerformDestroy);
                    Launch(_activity.Intent);
                }
                Output.Settle();
                Output.PrintScreen();
                if (_activity.IsFinishing || FormsPlatform.QuitRequested)
                {
                    Console.WriteLine("activity: finished");
                    break;
                }
            }

            Ui(_activity.PerformPause, _activity.PerformStop, _activity.PerformDestroy);
            Console.WriteLine("stopped");
            return 0;
        }

        /// <summary>
        /// Runs the func on the main thread. If the main thread does not run it within 10 s, the app is not
        /// responding (Android would show its ANR dialog): that is reported and the example ends.
        /// </summary>
        public static T Ui<T>(Func<T> func)
        {
            var result = default(T);
            var task = FormsPlatform.RunOnMainThreadAsync(() =>
            {
                result = func();
                return Task.CompletedTask;
            });
            if (!task.Wait(TimeSpan.FromSeconds(10)))
            {
                Console.WriteLine("error: the app is not responding (its main thread has been blocked for 10 s)");
                Environment.Exit(1);
            }
            return result;
        }

        private static void Ui(params Action[] actions)
        {
            Ui(() =>
            {
                foreach (var action in actions)
                {
                    action();
                }
                return true;
            });
        }

        private static void Launch(Intent intent)
        {
            _activity = new MainActivity { Intent = intent };
            Ui(() => _activity.PerformCreate(null), _activity.PerformStart, _activity.PerformResume);
        }

        // Runs one command; false when there is nothing new to show.
        private static bool Run(string line)
        {
            var space = line.IndexOf(' ');
            var verb = space < 0 ? line : line.Substring(0, space);
            var rest = space < 0 ? "" : line.Substring(space + 1).Trim();
            switch (verb)
            {
                case "tap":
                    return Report(Ui(() => Screen.Tap(FormsPlatform.CurrentPage, rest)), rest);
                case "enter":
                    var target = rest.Split(' ')[0];
                    var text = rest.Substring(target.Length).Trim();
                    return Report(Ui(() => Screen.Enter(FormsPlatform.CurrentPage, target, text)), target);
                case "pick":
                    var lastSpace = rest.LastIndexOf(' ');
                    var picker = lastSpace < 0 ? "" : rest.Substring(0, lastSpace);
                    var index = int.Parse(rest.Substring(lastSpace + 1));
                    return Report(Ui(() => Screen.Pick(FormsPlatform.CurrentPage, picker, index)), picker);
                case "refresh":
                    return Report(Ui(() => Screen.Refresh(FormsPlatform.CurrentPage, rest)), rest);
                case "back":
                    // The Forms pages get the back press first; with nothing to pop, Android moves the app's task
                    // to the background.
                    if (!Ui(() => Xamarin.Forms.Application.Current.MainPage.SendBackButtonPressed()))
                    {
                        Console.WriteLine("back: nothing to pop, the app goes to the background");
                        Ui(_activity.PerformPause, _activity.PerformStop);
                    }
                    return true;
                case "answer":
                    if (rest == "accept" || rest == "cancel")
                    {
                        FormsPlatform.QueueAnswer(rest == "accept");
                    }
                    else
                    {
                        FormsPlatform.QueueAnswer(rest);
                    }
                    return false;
                case "wait":
                    Thread.Sleep(TimeSpan.FromSeconds(double.Parse(rest, CultureInfo.InvariantCulture)));
                    return true;
                case "link":
                    Ui(() => _activity.PerformNewIntent(ViewIntent(rest)));
                    return true;
                case "push":
                    // Firebase delivers data messages to the service on a worker thread.
                    var data = rest.Split(';', StringSplitOptions.RemoveEmptyEntries).Select(p => p.Split('=', 2))
                        .ToDictionary(p => p[0].Trim(), p => p.Length > 1 ? p[1] : "");
                    new DeltaVFirebaseMessagingService().OnMessageReceived(new RemoteMessage("example", data));
                    return true;
                case "open-notification":
                    var posted = NotificationManager.Posted;
                    var n = rest.Length == 0 ? posted.Count : int.Parse(rest);
                    if (n < 1 || n > posted.Count)
                    {
                        Console.WriteLine($"error: there is no notification {n} ({posted.Count} posted)");
                        return false;
                    }
                    Ui(() => _activity.PerformNewIntent(posted[n - 1].Notification.ContentIntent.Intent));
                    return true;
                case "background":
                    Ui(_activity.PerformPause, _activity.PerformStop);
                    return true;
                case "foreground":
                    Ui(_activity.PerformStart, _activity.PerformResume);
                    return true;
                case "offline":
                case "online":
                    Ui(() => CrossConnectivity.Current.IsConnected = verb == "online");
                    return true;
                case "show":
                    return true;
                default:
                    Console.WriteLine("error: unknown command: " + line);
                    return false;
            }
        }

        private static Intent ViewIntent(string url)
        {
            return new Intent(Intent.ActionView) { Data = Android.Net.Uri.Parse(url) };
        }

        private static bool Report(bool matched, string target)
        {
            if (!matched)
            {
                Console.WriteLine("error: nothing on screen matches '" + target + "'");
            }
            return matched;
        }
    }
}

// Stand-in for the Xamarin.Forms Android platform (Xamarin.Forms.Platform.Android): what Xamarin.Forms needs from
// a platform so that an Application and its pages run in a plain process with no device. It draws nothing.
// Install() gives Forms its platform services ("Android", a phone): one long-lived main thread that runs queued
// work in order (with a SynchronizationContext that posts back to it, as Android's main looper does), timers and
// an animation ticker on that thread, and alerts, action sheets and prompts that are recorded and answered from
// answers a test or the example queues (otherwise cancelled). Show(app, activity) makes pages appear and disappear as
// Android's renderers would: the main page when it is set or replaced, and the top page of the main
// NavigationPage as pages are pushed and popped, each laid out on a phone's screen, and, as Android's platform
// does, creates the renderer registered for each view of a page it shows (and for views added to it later).
// A DatePicker's or TimePicker's renderer opens the date or time dialog on focus, answered from the same queue.
#nullable disable
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Reactive.Concurrency;
using ReactiveUI;
using Splat;
using Xamarin.Forms.Internals;
using AContext = Android.Content.Context;

namespace Xamarin.Forms.Platform.Android
{
    public static class FormsPlatform
    {
        private static readonly object _installLock = new object();
        private static readonly object _queueLock = new object();
        private static readonly Queue<Action> _queue = new Queue<Action>();
        private static readonly HashSet<Timer> _timers = new HashSet<Timer>();
        private static readonly List<Exception> _errors = new List<Exception>();
        private static readonly List<ShownAlert> _alerts = new List<ShownAlert>();
        private static readonly Queue<object> _answers = new Queue<object>();
        private static readonly List<Uri> _openedUris = new List<Uri>();
        private static readonly object _subscriber = new object();
        private static readonly ConditionalWeakTable<VisualElement, IVisualElementRenderer> _renderers = new ConditionalWeakTable<VisualElement, IVisualElementRenderer>();
        private static AContext _context;
        private static Thread _mainThread;
        private static int _pending;
        private static int _quitRequests;
        private static Application _application;
        private static Page _mainPage;
        private static Page _navigationTop;

        /// <summary>Raised when an alert, action sheet or prompt is shown, before it is answered.</summary>
        public static event Action<ShownAlert> AlertShown;

        public static bool IsMainThread => _mainThread != null && Thread.CurrentThread == _mainThread;

        /// <summary>The page on screen: the top of the main NavigationPage's stack, or the main page.</summary>
        public static Page CurrentPage
        {
            get
            {
                var page = _mainPage;
                return page is NavigationPage navigationPage ? navigationPage.CurrentPage : page;
            }
        }

        /// <summary>Every alert, action sheet and prompt shown so far, in order.</summary>
        public static IReadOnlyList<ShownAlert> Alerts
        {
            get { lock (_alerts) return _alerts.ToArray(); }
        }

        /// <summary>Uris handed to Device.OpenUri.</summary>
        public static IReadOnlyList<Uri> OpenedUris
        {
            get { lock (_openedUris) return _openedUris.ToArray(); }
        }

        /// <summary>True once Forms asked the platform to quit the application.</summary>
        public static bool QuitRequested => Volatile.Read(ref _quitRequests) > 0;

        /// <summary>Exceptions thrown by work on the main thread (on a device they would end the app).</summary>
        public static IReadOnlyList<Exception> Errors
        {
            get { lock (_errors) return _errors.ToArray(); }
        }

        /// <summary>The stand-in phone's screen in device-independent units (1080 x 1920 pixels at 2.625).</summary>
        public const double ScreenWidth = 411, ScreenHeight = 731;

        public static void Install()
        {
            lock (_installLock)
            {
                if (_mainThread != null)
                {
                    return;
                }

                _mainThread = new Thread(RunMainLoop) { IsBackground = true, Name = "Forms main thread" };
                _mainThread.Start();

                // As ReactiveUI's Android build does, its main-thread scheduler is the main thread, on
                // every thread: a phone runs no unit test runner, whose schedulers ReactiveUI would
                // otherwise choose.
                ModeDetector.OverrideModeDetector(new PhoneModeDetector());
                RxApp.MainThreadScheduler = new SynchronizationContextScheduler(new MainThreadSynchronizationContext());
                Device.PlatformServices = new PlatformServices();
                Device.SetIdiom(TargetIdiom.Phone);
                DependencyService.Register<ISystemResourcesProvider, SystemResourcesProvider>();

                MessagingCenter.Subscribe<Page, AlertArguments>(_subscriber, Page.AlertSignalName, OnAlert);
                MessagingCenter.Subscribe<Page, ActionSheetArguments>(_subscriber, Page.ActionSheetSignalName, OnActionSheet);
                MessagingCenter.Subscribe<Page, PromptArguments>(_subscriber, Page.PromptSignalName, OnPrompt);
            }
        }

        /// <summary>
        /// Puts the application on screen in the activity: its main page appears, and so do the pages it shows later.
        /// </summary>
        public static void Show(Application application, AContext activity)
        {
            RunOnMainThread(() =>
            {
                _context = activity;
                if (application == _application)
                {
                    return;
                }

                if (_application != null)
                {
                    _application.PropertyChanged -= OnApplicationPropertyChanged;
                    ShowMainPage(null);
                }

                _application = application;
                if (Application.Current != application)
                {
                    Application.Current = application;
                }

                application.PropertyChanged += OnApplicationPropertyChanged;
                ShowMainPage(application.MainPage);
            });
        }

        /// <summary>Application.OnStart, as the activity's first start raises it.</summary>
        public static void Start()
        {
            RunOnMainThread(() => _application?.SendStart());
        }

        /// <summary>Application.OnSleep, as the activity going to the background raises it.</summary>
        public static void Sleep()
        {
            RunOnMainThread(() => _application?.SendSleep());
        }

        /// <summary>Application.OnResume, as the activity coming back raises it.</summary>
        public static void Resume()
        {
            RunOnMainThread(() => _application?.SendResume());
        }

        /// <summary>Runs the action on the main thread and waits for it; its exception is rethrown here.</summary>
        public static void RunOnMainThread(Action action)
        {
            RunOnMainThread<object>(() =>
            {
                action();
                return null;
            });
        }

        public static T RunOnMainThread<T>(Func<T> func)
        {
            EnsureInstalled();
            if (IsMainThread)
            {
                return func();
            }

            var done = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            Enqueue(() =>
            {
                try
                {
                    done.SetResult(func());
                }
                catch (Exception e)
                {
                    done.SetException(e);
                }
            });
            return done.Task.GetAwaiter().GetResult();
        }

        /// <summary>Starts the func on the main thread; the task completes when the func's task does.</summary>
        public static Task RunOnMainThreadAsync(Func<Task> func)
        {
            EnsureInstalled();
            var done = new TaskCompletionSource<object>(TaskCreationOptions.RunContinuationsAsynchronously);
            Enqueue(async () =>
            {
                try
                {
                    await func();
                    done.SetResult(null);
                }
                catch (Exception e)
                {
                    done.SetException(e);
                }
            });
            return done.Task;
        }

        /// <summary>
        /// Waits until the main thread has run all queued work, including work queued while it ran (timers that
        /// are not yet due are not waited for). Returns false if that took longer than the timeout.
        /// </summary>
        public static bool WaitForIdle(TimeSpan timeout)
        {
            EnsureInstalled();
            if (IsMainThread)
            {
                throw new InvalidOperationException("WaitForIdle cannot be called on the main thread.");
            }

            var deadline = DateTime.UtcNow + timeout;
            lock (_queueLock)
            {
                while (_pending > 0)
                {
                    var left = deadline - DateTime.UtcNow;
                    if (left <= TimeSpan.Zero)
                    {
                        return false;
                    }
                    Monitor.Wait(_queueLock, left);
                }
                return true;
            }
        }

        public static void Flush()
        {
            if (!WaitForIdle(TimeSpan.FromSeconds(30)))
            {
                throw new TimeoutException("The main thread did not become idle within 30 seconds.");
            }
        }

        /// <summary>The renderer made for the view when it was shown (null if none is registered for its type).</summary>
        public static IVisualElementRenderer GetRenderer(VisualElement view)
        {
            return view != null && _renderers.TryGetValue(view, out var renderer) ? renderer : null;
        }

        /// <summary>Queues the answer to the next alert (true = accept).</summary>
        public static void QueueAnswer(bool accept)
        {
            lock (_answers) _answers.Enqueue(accept);
        }

        /// <summary>
        /// Queues the answer to the next action sheet (the button's text), prompt (the text typed), date dialog
        /// (yyyy-MM-dd) or time dialog (HH:mm).
        /// </summary>
        public static void QueueAnswer(string text)
        {
            lock (_answers) _answers.Enqueue(text);
        }

        /// <summary>Forgets the alerts shown so far and the answers not yet used.</summary>
        public static void ClearAlerts()
        {
            lock (_alerts) _alerts.Clear();
            lock (_answers) _answers.Clear();
        }

        private static void EnsureInstalled()
        {
            if (_mainThread == null)
            {
                throw new InvalidOperationException("FormsPlatform.Install (Forms.Init) has not run.");
            }
        }

        private static void Enqueue(Action action)
        {
            lock (_queueLock)
            {
                _queue.Enqueue(action);
                _pending++;
                Monitor.PulseAll(_queueLock);
            }
        }

        private static void RunMainLoop()
        {
            SynchronizationContext.SetSynchronizationContext(new MainThreadSynchronizationContext());
            while (true)
            {
                Action action;
                lock (_queueLock)
                {
                    while (_queue.Count == 0)
                    {
                        Monitor.Wait(_queueLock);
                    }
                    action = _queue.Dequeue();
                }

                try
                {
                    action();
                }
                catch (Exception e)
                {
                    RecordError(e);
                }

                lock (_queueLock)
                {
                    _pending--;
                    Monitor.PulseAll(_queueLock);
                }
            }
        }

        private static void RecordError(Exception e)
        {
            lock (_errors) _errors.Add(e);
            Console.Error.WriteLine("Unhandled exception on the main thread: " + e);
        }

        private static void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => Enqueue(() =>
            {
                var again = false;
                try
                {
                    again = callback();
                }
                finally
                {
                    if (again)
                    {
                        timer.Change(interval, Timeout.InfiniteTimeSpan);
                    }
                    else
                    {
                        lock (_timers) _timers.Remove(timer);
                        timer.Dispose();
                    }
                }
            }), null, Timeout.Infinite, Timeout.Infinite);
            lock (_timers) _timers.Add(timer);
            timer.Change(interval, Timeout.InfiniteTimeSpan);
        }

        private static object NextAnswer(ShownAlert alert)
        {
            lock (_alerts) _alerts.Add(alert);
            AlertShown?.Invoke(alert);
            lock (_answers) return _answers.Count > 0 ? _answers.Dequeue() : null;
        }

        private static void OnAlert(Page sender, AlertArguments arguments)
        {
            var alert = new ShownAlert("Alert", sender, arguments.Title, arguments.Message, arguments.Accept,
                arguments.Cancel, null, new string[0]);
            var answer = NextAnswer(alert);
            var accepted = arguments.Accept != null && (answer is bool accept ? accept : answer is string text && text == arguments.Accept);
            alert.Answer = accepted;
            Enqueue(() => arguments.SetResult(accepted));
        }

        private static void OnActionSheet(Page sender, ActionSheetArguments arguments)
        {
            var buttons = (arguments.Buttons ?? Enumerable.Empty<string>()).ToList();
            var alert = new ShownAlert("ActionSheet", sender, arguments.Title, null, null, arguments.Cancel,
                arguments.Destruction, buttons);
            var answer = NextAnswer(alert);
            var chosen = answer is string text ? text : answer is true ? buttons.FirstOrDefault() : arguments.Cancel;
            alert.Answer = chosen;
            Enqueue(() => arguments.SetResult(chosen));
        }

        private static void OnPrompt(Page sender, PromptArguments arguments)
        {
            var alert = new ShownAlert("Prompt", sender, arguments.Title, arguments.Message, arguments.Accept,
                arguments.Cancel, null, new string[0]);
            var answer = NextAnswer(alert);
            var typed = answer is string text ? text : answer is true ? arguments.InitialValue ?? "" : null;
            alert.Answer = typed;
            Enqueue(() => arguments.SetResult(typed));
        }

        /// <summary>
        /// The dialog a DatePicker's or TimePicker's renderer opens when the picker takes focus; the picker stays
        /// focused while it shows. A date (yyyy-MM-dd) or time (HH:mm) at the head of the answers is chosen with OK
        /// and sets the picker; with none, the dialog is cancelled.
        /// </summary>
        internal static void ShowPickerDialog(View picker)
        {
            picker.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, true);
            var datePicker = picker as DatePicker;
            var shown = datePicker != null ? datePicker.Date.ToString("yyyy-MM-dd") : ((TimePicker)picker).Time.ToString(@"hh\:mm");
            var alert = new ShownAlert(datePicker != null ? "DateDialog" : "TimeDialog", CurrentPage, null, shown, "OK", "Cancel", null, new string[0]);
            lock (_alerts) _alerts.Add(alert);
            AlertShown?.Invoke(alert);

            object value = null;
            lock (_answers)
            {
                var text = _answers.Count > 0 ? _answers.Peek() as string : null;
                if (datePicker != null && DateTime.TryParseExact(text, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var date))
                {
                    value = date;
                }
                else if (datePicker == null && TimeSpan.TryParseExact(text, new[] { @"h\:mm", @"hh\:mm" }, CultureInfo.InvariantCulture, out var time))
                {
                    value = time;
                }
                if (value != null)
                {
                    alert.Answer = _answers.Dequeue();
                }
            }
            Enqueue(() =>
            {
                if (value != null)
                {
                    picker.SetValueFromRenderer(datePicker != null ? DatePicker.DateProperty : TimePicker.TimeProperty, value);
                }
                picker.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, false);
            });
        }

        private static void OnApplicationPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (sender == _application && e.PropertyName == nameof(Application.MainPage))
            {
                ShowMainPage(_application.MainPage);
            }
        }

        private static void ShowMainPage(Page page)
        {
            if (page == _mainPage)
            {
                return;
            }

            var old = _mainPage;
            if (old is NavigationPage oldNavigationPage)
            {
                oldNavigationPage.Pushed -= OnNavigated;
                oldNavigationPage.Popped -= OnNavigated;
                oldNavigationPage.PoppedToRoot -= OnNavigated;
                oldNavigationPage.PropertyChanged -= OnNavigationPagePropertyChanged;
            }
            _mainPage = page;
            _navigationTop = null;

            // Disappearing on a NavigationPage reaches its current page too, and so does appearing.
            if (old != null)
            {
                ((IPageController)old).SendDisappearing();
            }
            if (page == null)
            {
                return;
            }

            EnablePlatform(page);
            if (page is NavigationPage navigationPage)
            {
                _navigationTop = navigationPage.CurrentPage;
                if (_navigationTop != null)
                {
                    EnablePlatform(_navigationTop);
                }
                navigationPage.Pushed += OnNavigated;
                navigationPage.Popped += OnNavigated;
                navigationPage.PoppedToRoot += OnNavigated;
                navigationPage.PropertyChanged += OnNavigationPagePropertyChanged;
            }
            ((IPageController)page).SendAppearing();
        }

        private static void OnNavigated(object sender, NavigationEventArgs e)
        {
            ShowNavigationTop((NavigationPage)sender);
        }

        private static void OnNavigationPagePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == NavigationPage.CurrentPageProperty.PropertyName)
            {
                ShowNavigationTop((NavigationPage)sender);
            }
        }

        // The page that was on top disappears, then the new top page appears.
        private static void ShowNavigationTop(NavigationPage navigationPage)
        {
            var top = navigationPage.CurrentPage;
            if (navigationPage != _mainPage || top == _navigationTop)
            {
                return;
            }

            var hidden = _navigationTop;
            _navigationTop = top;
            if (hidden != null)
            {
                ((IPageController)hidden).SendDisappearing();
            }
            if (top != null)
            {
                EnablePlatform(top);
                ((IPageController)top).SendAppearing();
            }
        }

        // What a renderer does when it takes a page: Page.DisplayAlert only sends its message once this is set.
        // It also lays the page out on the stand-in phone's screen, in portrait.
        private static void EnablePlatform(Page page)
        {
            ((IVisualElementController)page).IsPlatformEnabled = true;
            page.Layout(new Rectangle(0, 0, ScreenWidth, ScreenHeight));
            CreateRenderers(page);
        }

        // As Android's platform does for a page it shows: each view gets, once, the renderer registered for its
        // type, made with the activity as its context and handed the view; views added later get theirs when
        // added, and a list's row views when the list makes its rows. A renderer's exception is recorded.
        private static void CreateRenderers(Element element)
        {
            if (element is VisualElement view)
            {
                if (_renderers.TryGetValue(view, out _))
                {
                    return;
                }

                IVisualElementRenderer renderer = null;
                try
                {
                    renderer = Registrar.Registered.GetHandlerForObject<IVisualElementRenderer>(view, _context);
                    renderer?.SetElement(view);
                }
                catch (Exception e)
                {
                    RecordError(e);
                }
                _renderers.Add(view, renderer);
                view.ChildAdded += (sender, e) => CreateRenderers(e.Element);
                if (view is ListView list)
                {
                    list.TemplatedItems.CollectionChanged += (sender, e) => CreateRowRenderers(list);
                    CreateRowRenderers(list);
                }
            }

            foreach (var child in ((IElementController)element).LogicalChildren.ToList())
            {
                CreateRenderers(child);
            }
        }

        private static void CreateRowRenderers(ListView list)
        {
            var rows = list.TemplatedItems;
            for (var i = 0; i < rows.Count; i++)
            {
                if (rows[i] is ViewCell cell && cell.View != null)
                {
                    CreateRenderers(cell.View);
                }
            }
        }

        private class PhoneModeDetector : IModeDetector
        {
            public bool? InUnitTestRunner() => false;
        }

        private class MainThreadSynchronizationContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state)
            {
                Enqueue(() => d(state));
            }

            public override void Send(SendOrPostCallback d, object state)
            {
                RunOnMainThread(() => d(state));
            }

            public override SynchronizationContext CreateCopy()
            {
                return this;
            }
        }

        // Ticks animations on the main thread about 60 times a second while any run.
        private class MainThreadTicker : Ticker
        {
            private Timer _timer;

            protected override void EnableTimer()
            {
                _timer?.Dispose();
                _timer = new Timer(_ => Enqueue(Tick), null, 16, Timeout.Infinite);
            }

            protected override void DisableTimer()
            {
                _timer?.Dispose();
                _timer = null;
            }

            private void Tick()
            {
                var timer = _timer;
                if (timer == null)
                {
                    return;
                }
                SendSignals(-1);
                if (_timer == timer)
                {
                    timer.Change(16, Timeout.Infinite);
                }
            }
        }

        private class SystemResourcesProvider : ISystemResourcesProvider
        {
            public IResourceDictionary GetSystemResources()
            {
                return new ResourceDictionary();
            }
        }

        private class PlatformServices : IPlatformServices
        {
            private static readonly HttpClient _httpClient = new HttpClient();

            public bool IsInvokeRequired => !IsMainThread;

            public string RuntimePlatform => "Android";

            public OSAppTheme RequestedTheme => OSAppTheme.Light;

            public void BeginInvokeOnMainThread(Action action)
            {
                Enqueue(action);
            }

            public Ticker CreateTicker()
            {
                return new MainThreadTicker();
            }

            public Assembly[] GetAssemblies()
            {
                return AppDomain.CurrentDomain.GetAssemblies();
            }

            public string GetHash(string input)
            {
                return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(input))).ToLowerInvariant();
            }

            public string GetMD5Hash(string input)
            {
                return Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input))).ToLowerInvariant();
            }

            public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
            {
                switch (size)
                {
                    case NamedSize.Micro: return 10;
                    case NamedSize.Small: return 14;
                    case NamedSize.Medium: return 17;
                    case NamedSize.Large: return 22;
                    case NamedSize.Body: return 16;
                    case NamedSize.Header: return 96;
                    case NamedSize.Title: return 24;
                    case NamedSize.Subtitle: return 16;
                    case NamedSize.Caption: return 12;
                    default: return 14;
                }
            }

            public Color GetNamedColor(string name)
            {
                return Color.Default;
            }

            public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
            {
                return new SizeRequest(Size.Zero);
            }

            public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
            {
                var response = await _httpClient.GetAsync(uri, cancellationToken);
                response.EnsureSuccessStatusCode();
                return await response.Content.ReadAsStreamAsync();
            }

            public IIsolatedStorageFile GetUserStoreForApplication()
            {
                throw new NotSupportedException("The Forms platform stand-in has no application store.");
            }

            public void OpenUriAction(Uri uri)
            {
                lock (_openedUris) _openedUris.Add(uri);
            }

            public void QuitApplication()
            {
                Interlocked.Increment(ref _quitRequests);
            }

            public void StartTimer(TimeSpan interval, Func<bool> callback)
            {
                FormsPlatform.StartTimer(interval, callback);
            }
        }
    }

    /// <summary>An alert, action sheet or prompt that a page showed, and the answer it got.</summary>
    public class ShownAlert
    {
        internal ShownAlert(string kind, Page page, string title, string message, string accept, string cancel,
            string destruction, IReadOnlyList<string> buttons)
        {
            Kind = kind;
            Page = page;
            Title = title;
            Message = message;
            Accept = accept;
            Cancel = cancel;
            Destruction = destruction;
            Buttons = buttons;
        }

        /// <summary>"Alert", "ActionSheet", "Prompt", "DateDialog" or "TimeDialog".</summary>
        public string Kind { get; }

        public Page Page { get; }

        public string Title { get; }

        public string Message { get; }

        public string Accept { get; }

        public string Cancel { get; }

        public string Destruction { get; }

        public IReadOnlyList<string> Buttons { get; }

        /// <summary>
        /// true/false for an alert, the chosen button for an action sheet, the text for a prompt, the date or time
        /// chosen in a dialog (null = cancelled).
        /// </summary>
        public object Answer { get; internal set; }
    }
}

// Stand-in for the Xamarin.Forms Android platform (Xamarin.Forms.Platform.Android): Forms.Init, the
// ExportRenderer attribute and FormsAppCompatActivity, for a plain process with no device. Forms.Init installs
// the Forms platform (FormsPlatform) and registers the renderers the app exports; LoadApplication puts the
// application on screen through FormsPlatform.Show, and the activity's start and stop raise the application's
// OnStart, OnSleep and OnResume. The activity's app bar is inflated from the app's ToolbarResource layout.
using System;
using Android.OS;
using Xamarin.Forms.Internals;
using AContext = Android.Content.Context;
using AActivity = Android.App.Activity;
using Android.Views;
using AViewGroup = Android.Views.ViewGroup;

namespace Xamarin.Forms
{
    public static class Forms
    {
        public static bool IsInitialized { get; private set; }

        public static void Init(AContext activity, Bundle bundle)
        {
            global::Xamarin.Forms.Platform.Android.FormsPlatform.Install();
            Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute) });
            IsInitialized = true;
        }
    }

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(Type handler, Type target) : base(handler, target)
        {
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : AActivity
    {
        private Application _application;
        private bool _started;
        private bool _stopped;

        /// <summary>The layout resource for tabs.</summary>
        public static int TabLayoutResource { get; set; }

        /// <summary>The layout resource for the app bar; when set, OnCreate puts the app bar in the window.</summary>
        public static int ToolbarResource { get; set; }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            if (ToolbarResource != 0)
            {
                LayoutInflater.From(this).Inflate(ToolbarResource, (AViewGroup)Window.DecorView);
            }
        }

        protected override void OnStart()
        {
            base.OnStart();

            if (_application == null)
            {
                return;
            }
            if (!_started)
            {
                _started = true;
                FormsPlatform.Start();
            }
            else if (_stopped)
            {
                FormsPlatform.Resume();
            }
            _stopped = false;
        }

        protected override void OnStop()
        {
            base.OnStop();

            if (_application != null)
            {
                _stopped = true;
                FormsPlatform.Sleep();
            }
        }

        protected void LoadApplication(Application application)
        {
            if (application == null)
            {
                throw new ArgumentNullException(nameof(application));
            }
            _application = application;
            FormsPlatform.Show(application, this);
        }
    }
}

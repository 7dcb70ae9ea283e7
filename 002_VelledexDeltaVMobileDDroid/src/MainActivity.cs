/*
 * Starts the Android app by initialising Firebase and Xamarin.Forms, registering platform services
 * with the Splat locator, and loading the shared App. It then seeds demo data in the background
 * and handles the launching intent on the main thread: a shared-view link is opened, and otherwise
 * the intent is treated as a possible notification tap. Later intents arrive through OnNewIntent
 * and take the same path. OnResume, OnStop and OnDestroy keep Config.OnResumeCounter in step to
 * decide when demo mode ends and the activity is recreated. Pages send "appearing" and
 * "disappearing" messages that set _allowLandscape, and OnConfigurationChanged reads it to lock
 * portrait or follow the sensor.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Gms.Common;
using Android.OS;
using Android.Support.V7.Widget;
using Android.Util;
using Android.Widget;
using Velledex.DeltaVMobile.Custom;
using Velledex.DeltaVMobile.D.Droid.Custom;
using Velledex.DeltaVMobile.D.Droid.Notifications;
using Velledex.DeltaVMobile.Extensions;
using Velledex.DeltaVMobile.Infrastructure;
using Velledex.DeltaVMobile.Infrastructure.Notifications;
using Velledex.DeltaVMobile.Infrastructure.Startup;
using Velledex.DeltaVMobile.Views;
using Firebase;
using ModernHttpClient;
using Plugin.CurrentActivity;
using Splat;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace Velledex.DeltaVMobile.D.Droid
{
	[IntentFilter(new[] { Intent.ActionView}, AutoVerify = true, Categories = new[] { Intent.CategoryDefault, Intent.CategoryBrowsable }, DataScheme = "http", DataHost = "shared-views.example")]
	[Activity(MainLauncher = true, 
		Label = "DeltaV Mobile",
		Icon = "@drawable/launcher",
		ScreenOrientation =Android.Content.PM.ScreenOrientation.FullSensor,
		LaunchMode =Android.Content.PM.LaunchMode.SingleTask,
		ConfigurationChanges=ConfigChanges.Orientation| ConfigChanges.ScreenSize,
		Theme = "@style/MyTheme.Splash")
	]
	public class MainActivity : FormsAppCompatActivity, ICustomActionBar
	{

		public IAuthService AuthService { get; set; }

		private HttpMessageHandler handlerAndroid;

		public TextView textLabelBar;

		private bool _allowLandscape;

		// Any exception thrown before the first await is caught and shown as a long toast instead
		// of ending the app.
		protected async override void OnCreate(Bundle bundle)
		{
			try
			{
				SetTheme(Resource.Style.MyTheme_Splash);

				FirebaseApp.InitializeApp(this.BaseContext);

				//This is used to configure navigation bar and toolbar;
				FormsAppCompatActivity.TabLayoutResource = Resource.Layout.Tabbar;
				FormsAppCompatActivity.ToolbarResource = Resource.Layout.Toolbar;

				//This is the FCM token that FCM will give us for the device
				var token = Velledex.DeltaVMobile.D.Droid.Notifications.DeltaVFirebaseIIDService.TOKEN;

				base.OnCreate(bundle);

				Xamarin.Forms.Forms.Init(this, bundle);
				CrossCurrentActivity.Current.Init(this, bundle);

				// Exposes this activity as ICustomActionBar so shared code can set the toolbar
				// title through SetTitleActionBar.
				Locator.CurrentMutable.Register(() => this, typeof(ICustomActionBar));

				RegisterAndroidDependencies();

				var bootstrapper = new ApplicationBootstrapper(typeof(Login).Assembly);
	
				// Subscribes before LoadApplication, because MessagingCenter only reaches existing
				// subscribers and the first page's "appearing" message would otherwise be lost.
				ConfigureScreenRotation();

				LoadApplication(new App());

				// Fire-and-forget: the intent is handled only after demo seeding finishes, and it
				// is marshalled back to the UI thread because handling it opens views.
				_ = Task.Run(async () =>
				{

					await bootstrapper.SeedDemoData();

					Device.BeginInvokeOnMainThread(() =>
					{
						this.HandleIntent();
					});

				});
			}
			catch (Exception ex)
			{
				Toast.MakeText(this, "Exception " + ex?.ToString(), ToastLength.Long).Show();
			}
		}

		// Wraps the original exception as the inner exception so the log line names which hook
		// reported it.
		private static void CurrentDomainOnUnhandledException(object sender, UnhandledExceptionEventArgs unhandledExceptionEventArgs)
		{
			var ex = new Exception("CurrentDomainOnUnhandledException", unhandledExceptionEventArgs.ExceptionObject as Exception);
			Log.Error("XAMARIN", ex.ToString());
		}

		private static void TaskSchedulerOnUnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs unobservedTaskExceptionEventArgs)
		{
			var ex = new Exception("TaskSchedulerOnUnobservedTaskException", unobservedTaskExceptionEventArgs.Exception);
			Log.Error("XAMARIN", ex.ToString());
		}


		// Computed on each read from the current Intent. It holds the full URL only when the data
		// host matches the intent filter's host; otherwise it is an empty string.
		private string SharedViewURL
		{
			get
			{
				var result = "";

				var url = this.Intent?.Data;

				if (url != null && url.Host == "shared-views.example")
				{
					result = url.ToString();
				}
				return result;
			}
		}

		// A shared-view link takes priority. The notification helper is consulted only when there
		// is no link.
		private void HandleIntent()
		{
			if (!string.IsNullOrEmpty(SharedViewURL))
			{
				var shareViewHelper = Locator.Current.GetService<ShareViewHelper>();
				shareViewHelper.OpenShareView(SharedViewURL);
				return;
			}

			var notificationOpenerHandler = new AndroidPushNotificationHelper();

			notificationOpenerHandler.NotificationMightHaveBeenClicked(this.Intent);
		}

		// Replaces Intent so that SharedViewURL and the notification helper read the new intent.
		// With SingleTask launch mode, repeat launches reach this activity instead of creating a
		// new one.
		private void HandleIntent(Intent intent)
		{
			this.Intent = intent;
			HandleIntent();
		}

		protected override void OnNewIntent(Intent intent)
		{
			HandleIntent(intent);
		}

		private  void RegisterAndroidDependencies()
		{
			Locator.CurrentMutable.RegisterLazySingleton(() => new AndroidDevice(), typeof(IDevice));
			Locator.CurrentMutable.Register(() => new AndroidStartupCheck(), typeof(AStartupCheck));
			// A lazy singleton, so every resolve shares one NativeMessageHandler. The other
			// registrations here are factories that return a new instance on each resolve.
			Locator.CurrentMutable.RegisterLazySingleton(GetConfiguredHttpMessageHandler, typeof(HttpMessageHandler));
			Locator.CurrentMutable.Register(() => new DemoNotificationCreator(), typeof(ICreateDemoNotification));
			Locator.CurrentMutable.Register(() => new RegisterForRemoteNotifications(), typeof(IRegisterForRemoteNotifications));
			Locator.CurrentMutable.Register(() => new AndroidShareView(), typeof(ICustomShareView));
			Locator.CurrentMutable.Register(() => new AndroidStoreCert(), typeof(ICustomStoreCert));
			Locator.CurrentMutable.Register(() => new AndroidManifest(), typeof(IAppPreference));
		}

		protected override void OnStart()
		{
			base.OnStart();
		}

		protected override void OnResume()
		{
			base.OnResume();

			//This code will restart the app when the user comes back from background to foreground;

			var config = Locator.Current.GetService<Config>();
			if (config != null)
			{
				config.OnResumeCounter += 1;

				//For some reason at the first start the app is triggering onOpenAtEnd event calling onResume when coming back from background
				//the OnResumeCounter is being used, so the app is only restarted when onResume is called after the app is sent to background


				if (config.IsInDemoMode == true && !config.IsNotification && config.OnResumeCounter <= 1 && string.IsNullOrEmpty(SharedViewURL))
				{
					config.TurnOffDemoMode();
					this.Recreate();
					// Recreate builds a fresh activity, so the toolbar lookup below is skipped.
					return;
				}
			}

			Android.Support.V7.Widget.Toolbar toolbarTop = FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar);

			if (toolbarTop != null)
			{
				// Caches the toolbar's title view for other code to reach through the public
				// field.
				textLabelBar = (TextView)toolbarTop.FindViewById(Resource.Id.toolbar_title);
			}
		}

		protected override void OnPause()
		{
			base.OnPause();
		}

		protected override void OnStop()
		{
			base.OnStop();
			Config config = Locator.Current.GetService<Config>();
			// Resets only in demo mode, so the next OnResume can qualify for the restart above.
			if (config.IsInDemoMode == true)
			{
				config.OnResumeCounter = 0;
			}
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
			Config config = Locator.Current.GetService<Config>();
			config.OnResumeCounter = 0;
		}

		private HttpMessageHandler GetConfiguredHttpMessageHandler()
		{
			return new NativeMessageHandler();
		}

		// Returns false whenever Play Services is unavailable. A user-resolvable error only shows
		// its message, while any other error also finishes the activity.
		public bool IsPlayServicesAvailable()
		{
			int resultCode = GoogleApiAvailability.Instance.IsGooglePlayServicesAvailable(this);
			if (resultCode != ConnectionResult.Success)
			{
				if (GoogleApiAvailability.Instance.IsUserResolvableError(resultCode))
				{
					Toast.MakeText(this, GoogleApiAvailability.Instance.GetErrorString(resultCode), ToastLength.Long).Show();
				}
				else
				{
					Toast.MakeText(this, "This device is not supported", ToastLength.Long).Show();
					Finish();
				}
				return false;
			}
			else
			{

				return true;
			}
		}

		void ICustomActionBar.SetTitleActionBar(string title)
		{
			Android.Support.V7.Widget.Toolbar toolbarTop = FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar);

			if (toolbarTop != null) {

				TextView titleView = (TextView)toolbarTop.FindViewById(Resource.Id.toolbar_title);

				// Clears the old title before the padding changes, then sets the new one.
				titleView.Text = string.Empty;

				SetToolbarPadding(title, toolbarTop);

				titleView.Text = title;
			}
		}

		// Examples: "Log In" gives right padding ContentInsetStart and left 0. "Home" gives right
		// ContentInsetStart and left 40 pixels. Any other title, such as "Settings", gives right
		// ContentInsetStartWithNavigation and left 0.
		private static void SetToolbarPadding(string title, Android.Support.V7.Widget.Toolbar toolbarTop)
		{
			var pagesThatDoesntNeedHomeButton = new List<string> { "Log In", "Home", "Register" };
			var listPagesThatNeedHomeButton = new List<string> { "Home" };

			var rightPadding = 0;
			var leftPadding = 0;

			if (pagesThatDoesntNeedHomeButton.Contains(title))
			{
				rightPadding = toolbarTop.ContentInsetStart;
			}
			else
			{
				rightPadding += toolbarTop.ContentInsetStartWithNavigation;
			}

			if (listPagesThatNeedHomeButton.Contains(title))
			{
				leftPadding += 40;
			}

			toolbarTop.SetPadding(leftPadding, 0, rightPadding, 0);
		}

		private void ConfigureScreenRotation()
		{
			// Landscape is allowed while a page appears, unless the page is locked to portrait
			MessagingCenter.Subscribe<OrientationAwarePage>(this, "appearing", sender =>
			{
				// Landscape is allowed unless the appearing page's full type name is in
				// Config.PagesLockedToPortrait.
				_allowLandscape = !Locator.Current.GetService<Config>().PagesLockedToPortrait.Contains(sender.GetType().FullName);
				// Calls the override directly with a new Configuration, so RequestedOrientation is
				// applied at once.
				this.OnConfigurationChanged(new Android.Content.Res.Configuration());
			});

			// Return to mode where landscape is disabled when leaving a page that supports rotation 
			MessagingCenter.Subscribe<OrientationAwarePage>(this, "disappearing", sender =>
			{
				// After a page leaves, landscape stays allowed only if that page declared
				// Orientation.All.
				_allowLandscape = sender.Orientation.Equals(Velledex.DeltaVMobile.Infrastructure.Orientation.All);
				this.OnConfigurationChanged(new Android.Content.Res.Configuration());
			});
		}

		public override void OnConfigurationChanged(Android.Content.Res.Configuration newConfig)
		{
			// Forces portrait and marks the incoming orientation undefined before base handling.
			// Otherwise the sensor decides between portrait and landscape.
			if (!_allowLandscape)
			{
				this.RequestedOrientation = ScreenOrientation.Portrait;
				newConfig.Orientation = Android.Content.Res.Orientation.Undefined;
			}
			else
			{
				this.RequestedOrientation = ScreenOrientation.Sensor;
			}
			base.OnConfigurationChanged(newConfig);
		}


		public override bool OnOptionsItemSelected(Android.Views.IMenuItem item)
		{
			return base.OnOptionsItemSelected(item);
		}
	}
}

/*
 * Notification settings page that binds its view model only when it appears and lets the user fire
 * a demo notification through a service resolved from the Splat locator.
 */
using System;
using Velledex.DeltaVMobile.Infrastructure;
using Velledex.DeltaVMobile.ViewModels;
using ReactiveUI;
using Splat;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace Velledex.DeltaVMobile.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class NotificationSettings : ContentPage, IViewFor<NotificationSettingsViewModel>, IActivatableView
	{		
		public NotificationSettings()
		{
			InitializeComponent();
			On<Xamarin.Forms.PlatformConfiguration.iOS>().SetUseSafeArea(true);
		}
		/// <inheritdoc/>
		protected override void OnAppearing()
		{
			// The binding context is taken from ViewModel on every appearance, so ViewModel must
			// be assigned before the page is shown.
			this.BindingContext = this.ViewModel;
			this.ContentWrapper.IsVisible = true;
			base.OnAppearing();
		}
		/// <inheritdoc/>
		object IViewFor.ViewModel { get => ViewModel; set => ViewModel = (NotificationSettingsViewModel)value; }

		public NotificationSettingsViewModel ViewModel { get; set; }

		private void TriggerDemoNotification_OnClicked(object sender, EventArgs e)
		{
			// The service is looked up at click time, so it must be registered with the locator
			// before the button is pressed.
			Locator.Current.GetService<ICreateDemoNotification>().CreateDemoNotification();
		}

	}
}

using System;
using System.Reactive;
using System.Reactive.Disposables;
using Velledex.DeltaVMobile.Extensions;
using Velledex.DeltaVMobile.Infrastructure;
using Velledex.DeltaVMobile.ViewModels;
using ReactiveUI;
using Splat;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Velledex.DeltaVMobile.Views {
    [DefaultRegistration]
    [XamlFilePath ("Views/AnnAlarmDetailsPage.xaml")]
    public partial class AnnAlarmDetailsPage : OrientationAwarePage, IViewFor<AnnAlarmDetailsViewModel>, IActivatableView {
        /// <summary>
        /// Handler for a ReactiveUI interaction that maps a communication exception to a recovery
        /// choice; it always answers Abort, so the caller stops retrying once the banner is shown.
        /// </summary>
        void HandleConnectionError(IInteractionContext<Exception, ErrorRecoveryOption> interaction) {
            if (interaction != null && interaction.Input != null) {
                // Logging is skipped when the interaction or its exception is missing, but the
                // banner and output below still run.
                interaction.Input.Report<AnnAlarmDetailsPage> (".ctor", $"User is going to see the communication error because of this: {interaction.Input.Message}");
            }
            ViewModel.ToggleConnectionErrorBanner (true);
            // An interaction handler must set an output, otherwise the awaiting caller gets no
            // answer from this handler.
            interaction.SetOutput (ErrorRecoveryOption.Abort);
        }

        private void __InitComponentRuntime() {
            // Controls must be looked up only after the XAML is loaded, or FindByName finds
            // nothing.
            global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml((global::Xamarin.Forms.BindableObject)this, typeof(global::Velledex.DeltaVMobile.Views.AnnAlarmDetailsPage));
            
            MainScrollView = this.FindByName<global::Xamarin.Forms.ScrollView>("MainScrollView");
            ContentWrapper = this.FindByName<global::Xamarin.Forms.StackLayout>("ContentWrapper");
            ConnectionErrorMessage = this.FindByName<global::Velledex.DeltaVMobile.Custom.CustomConnectionError>("ConnectionErrorMessage");
            AbnormalDataBanner = this.FindByName<global::Velledex.DeltaVMobile.Custom.AbnormalDataBanner>("AbnormalDataBanner");
            LandscapeHeaderGrid = this.FindByName<global::Xamarin.Forms.Grid>("LandscapeHeaderGrid");
            CustomChartFilter = this.FindByName<global::Velledex.DeltaVMobile.Custom.ChartFilterWithCustomFilter>("CustomChartFilter");
            Chart = this.FindByName<global::Velledex.DeltaVMobile.Custom.DvSciChart>("Chart");
            Toolbar = this.FindByName<global::Xamarin.Forms.StackLayout>("Toolbar");
            RefreshImage = this.FindByName<global::Xamarin.Forms.Image>("RefreshImage");
            ActivityIndicator = this.FindByName<global::Xamarin.Forms.ActivityIndicator>("ActivityIndicator");
        }
    }
}

using Velledex.DeltaVMobile.Common;
using Velledex.DeltaVMobile.Custom;
using Velledex.DeltaVMobile.Extensions;
using Velledex.DeltaVMobile.Infrastructure;
using Velledex.DeltaVMobile.ViewModels;
using ReactiveUI;
using System;
using Xamarin.Essentials;
using Xamarin.Forms.Xaml;
using Velledex.DeltaVMobile.Models;

namespace Velledex.DeltaVMobile.Views
{
    /// <summary>
    /// This class implements the supervisory alarm details page.
    /// </summary>
    [DefaultRegistration]
    [XamlFilePath("Views/SupAlarmDetailsPage.xaml")]
    public partial class SupAlarmDetailsPage : OrientationAwarePage, IViewFor<SupAlarmDetailsViewModel>
    {
        /// <summary>
        /// Property to store the content of the SupAlarmDetailsViewModel.
        /// </summary>
        public SupAlarmDetailsViewModel ViewModel { get; set; }

        /// <summary>
        /// Handles interaction if there are errors.
        /// </summary>
        /// <param name="interaction">the interaction of type Exception and ErrorRecoveryOption</param>
        private void HandleInteraction(IInteractionContext<Exception, ErrorRecoveryOption> interaction)
        {
            // Logging only happens when there is an exception to report.
            if (interaction != null && interaction.Input != null)
            {
                interaction.Input.Report<SupAlarmDetailsPage>(".ctor", $"User is going to see the communication error because of this: {interaction.Input.Message}");
            }
            // The banner is shown even when no exception came with the interaction, so the user
            // always learns the connection failed.
            ViewModel.ToggleConnectionErrorBanner(true);
            // Answering Abort tells the code awaiting this interaction not to retry. ReactiveUI
            // raises an unhandled-interaction error if no handler sets an output, so this call
            // must run on every path.
            interaction.SetOutput(ErrorRecoveryOption.Abort);
        }
    }
}

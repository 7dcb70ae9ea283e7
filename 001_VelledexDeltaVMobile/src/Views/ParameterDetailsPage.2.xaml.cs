using System;
using Velledex.DeltaVMobile.Extensions;
using Velledex.DeltaVMobile.Infrastructure;
using ReactiveUI;
using Xamarin.Forms;

namespace Velledex.DeltaVMobile.Views
{
    /// <summary>
    /// The view that represents the details of the chosen parameter.
    /// </summary>
    public partial class ParameterDetailsPage
    {
        #region Connection error

        /// <summary>
        /// Reports the communication error and shows the connection error banner.
        /// </summary>
        /// <param name="interaction">The interaction carrying the error.</param>
        private void OnConnectionError(IInteractionContext<Exception, ErrorRecoveryOption> interaction)
        {
            // The error is logged only when an exception is present, but the banner is shown
            // either way.
            if (interaction?.Input != null)
            {
                interaction.Input.Report<ParameterDetailsPage>(".ctor", $"User is going to see the communication error because of this: {interaction.Input.Message}");
            }

            ViewModel.ToggleConnectionErrorBanner(true);
            // Abort is the answer returned to whoever raised the interaction, so the failed
            // operation is not retried.
            interaction.SetOutput(ErrorRecoveryOption.Abort);
        }

        #endregion

        #region Templates

        /// <summary>
        /// Creates the template of an alarm row: icon, alarm name and elapsed time.
        /// </summary>
        /// <returns>The alarm row template.</returns>
        private DataTemplate CreateAlarmItemTemplate()
        {
            // The factory runs for each realized row, so every cell gets its own grid, image and
            // labels, and bindings resolve against that row's item.
            return new DataTemplate(() =>
            {
                // Column 0 is fixed at 10 units for the icon; the remaining width is split evenly
                // between the alarm name and the elapsed time.
                var cvSep = new Grid
                {
                    ColumnSpacing = 6,
                    RowSpacing = 0,
                    RowDefinitions = { new RowDefinition { Height = GridLength.Auto } },
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = new GridLength(10) },
                        new ColumnDefinition { Width = GridLength.Star },
                        new ColumnDefinition { Width = GridLength.Star }
                    }
                };

                var icon = new Image
                {
                    HeightRequest = 5,
                    Aspect = Aspect.AspectFit
                };
                // The image source comes from the row item's Icon property; the 5-unit height
                // request is scaled to fit without distortion.
                icon.SetBinding(Image.SourceProperty, "Icon");
                var cvImageSep = new ContentView { Content = icon };
                cvImageSep.SetValue(Grid.RowProperty, 0);
                cvImageSep.SetValue(Grid.ColumnProperty, 0);
                cvSep.Children.Add(cvImageSep);

                var lblData1 = new Label();
                lblData1.SetBinding(Label.TextProperty, "AlarmNameNew");
                lblData1.Style = FindStyle("AlarmsLines");
                var stackLayout2 = new StackLayout { Orientation = StackOrientation.Vertical, Spacing = 0 };
                stackLayout2.SetValue(Grid.RowProperty, 0);
                stackLayout2.SetValue(Grid.ColumnProperty, 1);
                stackLayout2.Children.Add(lblData1);
                cvSep.Children.Add(stackLayout2);

                var lblData2 = new Label();
                lblData2.SetBinding(Label.TextProperty, "TimeAgo");
                lblData2.Style = FindStyle("AlarmsLines");
                var stackLayout3c = new StackLayout { Orientation = StackOrientation.Vertical, Spacing = 0 };
                stackLayout3c.SetValue(Grid.RowProperty, 0);
                stackLayout3c.SetValue(Grid.ColumnProperty, 2);
                stackLayout3c.Children.Add(lblData2);
                cvSep.Children.Add(stackLayout3c);

                return new ViewCell { View = cvSep };
            });
        }

        /// <summary>
        /// Looks up a style in the page resources first and then in the application resources.
        /// </summary>
        /// <param name="key">The resource key.</param>
        /// <returns>The style, or null when it is not found.</returns>
        private Style FindStyle(string key)
        {
            // Page resources win over application resources. A key found here whose value is not a
            // Style yields null and does not fall back to the application resources.
            if (Resources != null && Resources.TryGetValue(key, out var localResource))
            {
                return localResource as Style;
            }

            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out var innerResource))
            {
                return innerResource as Style;
            }

            // Callers assign the result straight to a Style, so a missing key leaves the label
            // with its default look.
            return null;
        }

        #endregion
    }
}

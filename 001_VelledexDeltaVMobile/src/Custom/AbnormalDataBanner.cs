/*
 * Shows a warning strip: a centred white label on a dark red background, padded 20 units top and
 * bottom, saying the latest data could not be fetched.
 */
using Xamarin.Forms;

namespace Velledex.DeltaVMobile.Custom
{
    public class AbnormalDataBanner : ContentView
    {
        public AbnormalDataBanner()
        {
            var titleLabel = new Label
            {
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                TextColor = Color.White,
                Text = "Unable to pull latest data from Secure Gateway..."
            };
            this.BackgroundColor = Color.FromHex("#A94442");
            this.Padding = new Thickness(0, 20);
            this.Content = titleLabel;
            // Tags the banner with a fixed identifier string.
            ClassId = "VisibilityNotDependentOrientation";
        }
    }
}

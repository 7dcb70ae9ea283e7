/*
 * Red banner view that shows a centred white notice saying the server can't be reached.
 */
using Xamarin.Forms;

namespace Velledex.DeltaVMobile.Custom
{
    public class CustomConnectionError : ContentView
    {
        public CustomConnectionError()
        {
            var bar = new Label
            {
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                TextColor = Color.White,
                Text = "Can't communicate with server..."
            };
            BackgroundColor = Color.FromHex("#A94442");
            // Adds 20 units above and below the label and none at the sides.
            Padding = new Thickness(0, 20);
            Content = bar;
            ClassId = "VisibilityNotDependentOrientation";
        }
    }
}

/*
 * Gives an Entry a fixed 45-unit height, a white background and a grey placeholder in its
 * constructor; XAML attributes and styles apply after construction, so they can override these
 * values.
 */
using Xamarin.Forms;

namespace Velledex.DeltaVMobile.Custom
{
    public class LoginEntry : Entry
    {
        public LoginEntry()
        {
            HeightRequest = 45;
            BackgroundColor = Color.FromHex("#ffffff");
            PlaceholderColor = Color.FromHex("#b7b7b7");
        }
    }
}

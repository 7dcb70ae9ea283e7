/*
 * A picker that starts with both its background and text colours set to white.
 */
using Xamarin.Forms;

namespace Velledex.DeltaVMobile.Custom
{
    public class ServerPicker : Picker
    {
        public ServerPicker() : base()
        {
            BackgroundColor = Color.White;
            TextColor = Color.White;
        }
    }
}

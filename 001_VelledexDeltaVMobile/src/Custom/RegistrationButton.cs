/*
 * A rounded, white-outlined button whose colours flip to blue text on light blue while pressed.
 * The colours revert to white on transparent 50 ms after release. OnPressed and OnReleased are not
 * wired to any events here, so callers must invoke them.
 */
using System;
using Velledex.DeltaVMobile.Utilities;
using Xamarin.Forms;

namespace Velledex.DeltaVMobile.Custom
{
    public class RegistrationButton: Button
    {
        public readonly Color BLUE = Color.FromHex("#004B8D");
        public readonly Color LIGHT_BLUE = Color.FromHex("#C1CDE2");
        public readonly Color WHITE = Color.White;

        public RegistrationButton():base()
        {
            FontSize = 15;
            FontFamily = "Roboto";
            FontAttributes = FontAttributes.Bold;
            TextColor = WHITE;
            BorderColor = WHITE;
            BorderWidth = 2;
            CornerRadius = 24;
            // Small form factors get 14 instead of 15.
            if (FormFactorHelper.SmallFormFactor)
            {
                FontSize = 14;
            }

            if (Device.RuntimePlatform == Device.iOS)
            {
                // This starts an async void call that the constructor does not wait for, so the
                // transparent background is applied about 50 ms later.
                OnReleased();
            }
        }

        public void OnPressed()
        {
            TextColor = BLUE;
            BackgroundColor = LIGHT_BLUE;
        }

        public async void OnReleased()
        {
            await System.Threading.Tasks.Task.Delay(50);
            this.BackgroundColor = Color.Transparent;
            TextColor = WHITE;
        }
    }
}

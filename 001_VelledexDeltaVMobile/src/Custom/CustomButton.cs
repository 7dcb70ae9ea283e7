/*
 * Rounded, bold button with white text whose colours switch between a pressed look and a released
 * look. IsTransparent keeps the background clear in both looks. The released look is applied after
 * a 50 ms delay, both at construction on iOS and whenever IsTransparent changes.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Velledex.DeltaVMobile.Custom
{
    public class CustomButton : Button
    {
        public readonly Color BLUE = Color.FromHex("#004B8D");
        public readonly Color LIGHT_BLUE = Color.FromHex("#C1CDE2");
        public readonly Color WHITE = Color.White;

        /// <summary>
        /// Defaults to false, so unless it is set the released background is BLUE and the pressed
        /// background is LIGHT_BLUE.
        /// </summary>
        public static readonly BindableProperty IsTransparentProperty = BindableProperty.Create("IsTransparent", typeof(bool), typeof(CustomButton), false);

        public bool IsTransparent
        {
            get { return (bool)GetValue(IsTransparentProperty); }
            set { SetValue(IsTransparentProperty, value); }
        }

        public CustomButton()
        {
            FontSize = 15;
            FontFamily = "Roboto";
            FontAttributes = FontAttributes.Bold;
            TextColor = WHITE;
            CornerRadius = 24;

            // On other platforms the background stays the Button default until IsTransparent
            // actually changes value or OnReleased is called.
            if (Device.RuntimePlatform == "iOS")
            {
                OnReleased();
            }
        }
        public void OnPressed()
        {
            TextColor = BLUE;
            BackgroundColor = IsTransparent ? Color.Transparent : LIGHT_BLUE;
        }

        public async void OnReleased()
        {
            await Task.Delay(50);
            TextColor = WHITE;
            BackgroundColor = IsTransparent ? Color.Transparent : BLUE;
        }

        protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            if (propertyName == IsTransparentProperty.PropertyName)
            {
                OnReleased();
            }
        }
    }
}

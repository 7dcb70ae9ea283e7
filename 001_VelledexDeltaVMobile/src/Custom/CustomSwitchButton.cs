/*
 * Switch segment button whose background and text colours follow its State. Active is grey with
 * white text, Inactive is white with grey text, and Pressed is light blue with grey text. Any
 * other State leaves the current colours. All property-change handling, including the base
 * notification, is queued to the main thread, so colour updates and listeners run after the setter
 * returns.
 */
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace Velledex.DeltaVMobile.Custom
{
    public class CustomSwitchButton : Button
    {
        private static readonly Color _blue = Color.FromHex("#C1CDE2");
        private static readonly Color _gray = Color.FromHex("#9B9B9B");
        private static readonly Color _white = Color.White;

        /// <summary>
        /// Defaults to Inactive, so the constructor's SwitchState paints a white background with
        /// grey text until a State is set.
        /// </summary>
        public static readonly BindableProperty StateProperty =
            BindableProperty.Create("State", typeof(CustomSwitchOptions), typeof(CustomSwitchButton), CustomSwitchOptions.Inactive);

        public CustomSwitchOptions PreviousState { get; set; }

        public CustomSwitchOptions State
        {
            get { return (CustomSwitchOptions)GetValue(StateProperty); }
            set { SetValue(StateProperty, value); }
        }

        public CustomSwitchButton()
        {
            Padding = new Thickness(5, 0);
            CornerRadius = 0;
            HeightRequest = 30;

            SwitchState();
        }

        protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // Because the whole handler is queued, colours change only when the main thread runs
            // the action, even when State is set on the main thread.
            Device.BeginInvokeOnMainThread(() =>
            {
                base.OnPropertyChanged(propertyName);
                if (propertyName == StateProperty.PropertyName)
                {
                    SwitchState();
                }
            });
        }

        private void SwitchState()
        {
            switch (State)
            {
                case CustomSwitchOptions.Active:
                    BackgroundColor = _gray;
                    TextColor = _white;
                    break;
                case CustomSwitchOptions.Inactive:
                    BackgroundColor = _white;
                    TextColor = _gray;
                    break;
                case CustomSwitchOptions.Pressed:
                    BackgroundColor = _blue;
                    TextColor = _gray;
                    break;
                default:
                    break;
            }
        }

        public enum CustomSwitchOptions
        {
            Inactive,
            Active,
            Pressed,
            DefaultView,
            Hidden
        }
    }
}

/*
 * Android renderer for CustomSwitchButton that hides the switch's state while a touch is in
 * progress. On touch down from any state other than DefaultView, it saves the state in
 * PreviousState and sets Hidden. On touch up or cancel, it restores PreviousState.
 */
using Android.Content;
using Android.Views;

using Velledex.DeltaVMobile.Custom;

using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace Velledex.DeltaVMobile.D.Droid.Custom
{
    public class CustomSwitchButtonRenderer : ButtonRenderer
    {
        CustomSwitchButton _customSwitchButton;

        public CustomSwitchButtonRenderer(Context context) : base(context) {}

        protected override void OnElementChanged(ElementChangedEventArgs<Button> e)
        {
            base.OnElementChanged(e);

            if (Control != null)
            {
                // The element is cached only once the native control exists; OnInterceptTouchEvent
                // assumes it has been set.
                _customSwitchButton = (CustomSwitchButton)Element;
            }
        }

        public override bool OnInterceptTouchEvent(MotionEvent e)
        {
            var mainState = _customSwitchButton.State;

            // In DefaultView nothing changes, even on touch up, so PreviousState keeps its value
            // from the last non-default press.
            if (mainState != CustomSwitchButton.CustomSwitchOptions.DefaultView)
            {
                if (e.ActionMasked == MotionEventActions.Down)
                {
                    _customSwitchButton.PreviousState = mainState;
                    _customSwitchButton.State = CustomSwitchButton.CustomSwitchOptions.Hidden;
                }
                else if (e.ActionMasked == MotionEventActions.Up || e.ActionMasked == MotionEventActions.Cancel)
                {
                    _customSwitchButton.State = _customSwitchButton.PreviousState;
                }
            }

            // Never consumes the event, so the native button still receives every touch.
            return false;
        }
    }
}

/*
 * Android renderer for RegistrationButton that swaps the default background and shadow for a
 * drawable and shows press feedback. Touches are watched without being consumed. Touch down calls
 * OnPressed and switches the text to BLUE. Touch up, cancel, or a move that leaves the button's
 * bounds calls OnReleased and switches the text back to WHITE.
 */
using Android.Content;
using Android.Graphics;
using Android.Views;
using Velledex.DeltaVMobile.Custom;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Rect = Android.Graphics.Rect;

namespace Velledex.DeltaVMobile.D.Droid.Custom
{
    public class RegistrationButtonRenderer : ButtonRenderer
    {
        RegistrationButton _registerButton;

        public RegistrationButtonRenderer(Context context) : base(context)
        {
            
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Button> e)
        {
            base.OnElementChanged(e);

            if (Control != null)
            {
                _registerButton = (RegistrationButton)Element;

                // Clearing the state list animator and elevation removes the raised press effect,
                // leaving only the drawable and text color to show the press.
                Control.SetBackgroundResource(Resource.Drawable.button_background);
                Control.StateListAnimator = null;
                Control.Elevation = 0;
            }
        }

        public override bool OnInterceptTouchEvent(MotionEvent e)
        {
            if (e.ActionMasked == MotionEventActions.Down)
            {
                _registerButton.OnPressed();
                Control.SetTextColor(_registerButton.BLUE.ToAndroid());
            }
            else if (e.ActionMasked == MotionEventActions.Up || e.ActionMasked == MotionEventActions.Cancel)
            {
                _registerButton.OnReleased();
                Control.SetTextColor(_registerButton.WHITE.ToAndroid());
            }
            else if (e.ActionMasked == MotionEventActions.Move)
            {
                // The rectangle is in the parent's coordinates, while touch points are relative to
                // this view, so they are offset by Left and Top. Example: Left 20 and width 100
                // turn x 105 into 125, which is outside 20 to 120.
                var rect = new Rect(Left, Top, Right, Bottom);
                if (!rect.Contains(Left + (int) e.GetX(), Top + (int) e.GetY()))
                {
                    // OnReleased runs on every move outside the bounds, not just the first one.
                    _registerButton.OnReleased();
                    Control.SetTextColor(_registerButton.WHITE.ToAndroid());
                }
            }

            // Returns false so the touch still reaches the native button and its click handling.
            return false;
        }
    }
}

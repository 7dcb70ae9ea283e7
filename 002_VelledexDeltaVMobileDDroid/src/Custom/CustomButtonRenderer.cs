/*
 * Gives the custom button a pressed look driven by raw touch events. Opaque buttons get a drawable
 * background with elevation and the state animator removed, and their text turns BLUE on press and
 * WHITE on release. Transparent buttons call the element's OnPressed and OnReleased instead. The
 * touch handler only observes events and always returns false, so the button still receives them
 * and clicks work as usual.
 */
using Android.Content;
using Android.Graphics;
using Android.Views;
using Velledex.DeltaVMobile.Custom;
using Xamarin.Forms.Platform.Android;
using Button = Xamarin.Forms.Button;

[assembly: Xamarin.Forms.ExportRenderer(typeof(CustomButton), typeof(Velledex.DeltaVMobile.D.Droid.Custom.CustomButtonRenderer))]

namespace Velledex.DeltaVMobile.D.Droid.Custom
{
    public class CustomButtonRenderer : ButtonRenderer
    {
        /// <summary>
        /// Cached in OnElementChanged and read by every branch of the touch handler.
        /// </summary>
        private CustomButton _customButton;

        public CustomButtonRenderer(Context context) : base(context)
        {

        }

        protected override void OnElementChanged(ElementChangedEventArgs<Button> e)
        {
            base.OnElementChanged(e);

            if (Control != null)
            {
                _customButton = (CustomButton)Element;

                if (!_customButton.IsTransparent)
                {
                    Control.SetBackgroundResource(Resource.Drawable.clicked_rectangle);
                    // Clearing the animator and elevation stops the default raise animation and
                    // shadow from drawing around the flat background.
                    Control.StateListAnimator = null;
                    Control.Elevation = 0;
                }
            }
        }

        public override bool OnInterceptTouchEvent(MotionEvent e)
        {
            if (e.ActionMasked == MotionEventActions.Down)
            {
                if (_customButton.IsTransparent)
                {
                    _customButton.OnPressed();
                }
                else
                {
                    Control.SetTextColor(_customButton.BLUE.ToAndroid());
                }
            }
            else if (e.ActionMasked == MotionEventActions.Up || e.ActionMasked == MotionEventActions.Cancel)
            {
                if (_customButton.IsTransparent)
                {
                    _customButton.OnReleased();
                }
                else
                {
                    Control.SetTextColor(_customButton.WHITE.ToAndroid());
                }
            }
            else if (e.ActionMasked == MotionEventActions.Move)
            {
                // The Rect uses the parent's coordinates, so the touch point is shifted by Left
                // and Top to match. For example, a view at Left 10, Top 40 with height 100 and a
                // touch at (5, 200) is tested at (15, 240), outside 40–140. The press look is then
                // cleared because the finger slid off.
                Rect outRect = new Rect(Left, Top, Right, Bottom);

                if (!outRect.Contains(Left + (int)e.GetX(), Top + (int)e.GetY()))
                {
                    if (_customButton.IsTransparent)
                    {
                        _customButton.OnReleased();
                    }
                    else
                    {
                        Control.SetTextColor(_customButton.WHITE.ToAndroid());
                    }
                }
            }

            return false;
        }
    }
}

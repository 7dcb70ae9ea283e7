/*
 * Restyles the native text field behind each Entry with a white fill and a white border, once its
 * control exists.
 */
using Android.Content;
using Xamarin.Forms.Platform.Android;
using ColorsXF = Xamarin.Forms.Color;
using ColorDroid = Android.Graphics.Color;

namespace Velledex.DeltaVMobile.D.Droid
{
    public class LoginEntryRenderer : EntryRenderer
    {
        public LoginEntryRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.Entry> e)
        {
            base.OnElementChanged(e);

            // Control is null before the native view exists, and NewElement is null when the
            // renderer is detached. Either case leaves nothing to style.
            if (Control == null || e.NewElement == null)
                return;

            var bgColor = ColorDroid.White;

            var strokeColor = ColorDroid.White;
            var strokeBackground = new Android.Graphics.Drawables.ShapeDrawable(new Android.Graphics.Drawables.Shapes.RectShape());
            strokeBackground.Paint.Color = strokeColor;
            strokeBackground.Paint.SetStyle(Android.Graphics.Paint.Style.Stroke);

            Control.Background = strokeBackground;
            Control.SetBackgroundColor(ColorDroid.Transparent);

            var density = Resources.DisplayMetrics.Density;

            var shape = new Android.Graphics.Drawables.GradientDrawable();
            shape.SetColor((int)bgColor);
            // The border is 2 density-independent pixels converted to device pixels and then
            // truncated. For example, density 2.625 gives 5.25, so 5 pixels.
            shape.SetStroke((int)(2 * density), strokeColor);
            Control.SetBackground(shape);
        }
    }
}

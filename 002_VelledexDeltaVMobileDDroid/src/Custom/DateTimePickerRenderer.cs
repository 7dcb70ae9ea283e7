/*
 * Replaces the date-time picker button's background with a BackgroundColor fill under a 10-pixel
 * BorderColor outline, and applies its TextColor. Colours are read once, when the element is
 * attached. No property-change handler is present, so later colour changes are not redrawn by this
 * renderer.
 */
using Xamarin.Forms.Platform.Android;
using Android.Content;
using Xamarin.Forms;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Views;
using Velledex.DeltaVMobile.Custom;
using Velledex.DeltaVMobile.D.Droid.Custom;
using Button = Xamarin.Forms.Button;
using View = Android.Views.View;

namespace Velledex.DeltaVMobile.D.Droid.Custom
{
    public class DateTimePickerRenderer : ButtonRenderer
    {
        public DateTimePickerRenderer(Context ctx) : base(ctx)
        {

        }

        protected override void OnElementChanged(ElementChangedEventArgs<Button> e)
        {
            base.OnElementChanged(e);

            if (Control != null)
            {
                var customElement = (DateTimePicker)Element;
                Control.Background = GetButtonBackground(customElement);
                Control.SetTextColor(customElement.TextColor.ToAndroid());
            }
        }

        private LayerDrawable GetButtonBackground(DateTimePicker dateTimePicker)
        {
            ShapeDrawable customBorder = new ShapeDrawable();
            customBorder.Paint.Color = dateTimePicker.BorderColor.ToAndroid();
            customBorder.Paint.SetStyle(Paint.Style.Stroke);
            customBorder.Paint.StrokeWidth = 10.0f;

            var colorDrawable = new ColorDrawable()
                { Color = dateTimePicker.BackgroundColor.ToAndroid()};
            // Array order is draw order, so the border stroke lands over the fill.
            Drawable[] drawables = { colorDrawable, customBorder};

            return new LayerDrawable(drawables);
        }
    }
}

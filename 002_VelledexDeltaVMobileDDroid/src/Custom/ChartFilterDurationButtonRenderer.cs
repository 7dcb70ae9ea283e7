/*
 * Draws the chart duration filter button in one of two looks: selected, with a grey fill and white
 * text, or unselected, with a white fill and grey text. Both looks have a border in the element's
 * BorderColor. OnElementChanged caches that border colour and applies the first look. After that,
 * only changes to IsSelected are handled, so a later BorderColor change is not drawn until the
 * element is set again.
 */
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Velledex.DeltaVMobile.Custom;
using Velledex.DeltaVMobile.D.Droid.Custom;
using System.ComponentModel;
using System.Drawing;
using Xamarin.Forms.Platform.Android;
using Color = Android.Graphics.Color;
using View = Android.Views.View;
using Xamarin.Forms;
using Button = Xamarin.Forms.Button;

[assembly: ExportRenderer(typeof(ChartFilterDurationButton), typeof(ChartFilterDurationButtonRenderer))]
namespace Velledex.DeltaVMobile.D.Droid.Custom
{
    public class ChartFilterDurationButtonRenderer : ButtonRenderer
    {
        /// <summary>
        /// Cached in OnElementChanged and read by GetButtonBackground, so it must be set before
        /// either appearance method runs.
        /// </summary>
        private Color borderColor;

        public ChartFilterDurationButtonRenderer(Context ctx) : base(ctx)
        {

        }

        protected override void OnElementChanged(ElementChangedEventArgs<Button> e)
        {
            base.OnElementChanged(e);

            if (Control != null)
            {
                var customElement = (ChartFilterDurationButton) Element;

                borderColor = customElement.BorderColor.ToAndroid();

                if (customElement.IsSelected)
                {
                    SetSelectedAppearance();

                }
                else
                {
                    SetUnselectedAppearance();
                }
            }
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            // Other property changes go only to the base renderer; the custom background is
            // rebuilt just for IsSelected.
            if (e.PropertyName == ChartFilterDurationButton.IsSelectedProperty.PropertyName)
            {
                if (((ChartFilterDurationButton) sender).IsSelected)
                {
                    SetSelectedAppearance();
                    
                }
                else
                {
                    SetUnselectedAppearance();
                }
            }
        }

        private void SetSelectedAppearance()
        {
            Color selectedBackgroundColor = Color.Rgb(155, 155, 155);
            Control.Background = GetButtonBackground(selectedBackgroundColor);
            Control.SetTextColor(Color.White);
        }

        private void SetUnselectedAppearance()
        {
            Color unselectedColor = Color.White;
            Control.Background = GetButtonBackground(unselectedColor);
            Control.SetTextColor(Color.Rgb(155, 155, 155));
        }
        
        /// <summary>
        /// Stacks a solid fill under a stroked outline. Array order is draw order, so the border
        /// paints on top of the fill. With no shape given, the ShapeDrawable strokes a rectangle
        /// over the bounds the button assigns to its background.
        /// </summary>
        private LayerDrawable GetButtonBackground(Color bgColor)
        {
            ShapeDrawable customBorder = new ShapeDrawable();

            customBorder.Paint.Color = this.borderColor;
            customBorder.Paint.SetStyle(Paint.Style.Stroke);
            // The stroke is in pixels and is centred on the edge, so about half of it, around 5
            // px, falls inside the visible bounds.
            customBorder.Paint.StrokeWidth = 10.0f; 

            var colorDrawable = new ColorDrawable() { Color = bgColor };
            Drawable[] drawables = { colorDrawable, customBorder };

            return new LayerDrawable(drawables);
        }
    }
}

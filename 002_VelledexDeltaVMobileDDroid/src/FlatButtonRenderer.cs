/*
 * Button renderer whose drawing override only calls the base drawing. Buttons therefore render
 * exactly as ButtonRenderer draws them, and the class holds no state.
 */
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using ColorsXF = Xamarin.Forms.Color;
using ColorDroid = Android.Graphics.Color;
using Android.Graphics.Drawables;
using Android.Widget;
using Android.Content;
using Android.Text;
using Android.Text.Style;

namespace Velledex.DeltaVMobile.D.Droid
{
    public class FlatButtonRenderer : ButtonRenderer
    {
        public FlatButtonRenderer(Context ctx) : base(ctx)
        {
        }

        protected override void OnDraw(Android.Graphics.Canvas canvas)
        {
            base.OnDraw(canvas);
        }
    }
}

/*
 * Android renderer that sets how a MultiLineTruncLabel's native text view wraps when the element
 * changes. Truncated labels wrap to at most three lines and end with an ellipsis when cut. All
 * other labels are forced onto a single line.
 */
using Android.Content;
using Android.Text;
using Velledex.DeltaVMobile.Custom;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace Velledex.DeltaVMobile.D.Droid.Custom
{
    public class MultiLineTruncLabelRenderer : LabelRenderer
    {
        public MultiLineTruncLabelRenderer(Context ctx) : base(ctx)
        { }

        protected override void OnElementChanged(ElementChangedEventArgs<Label> e)
        {
            base.OnElementChanged(e);

            if (Control == null)
            {
                return;
            }

            // Element is null while the renderer is being detached, which the null check below
            // covers.
            var labelView = (MultiLineTruncLabel)Element;

            if (labelView != null)
            {
                // The renderer reads this flag only when the element changes.
                if (labelView.IsMultiLineTruncated)
                {
                    Control.SetSingleLine(false);
                    Control.SetMaxLines(3);
                    Control.Ellipsize = TextUtils.TruncateAt.End;
                }
                else
                {
                    Control.SetSingleLine(true);
                }
            }
        }
    }
}

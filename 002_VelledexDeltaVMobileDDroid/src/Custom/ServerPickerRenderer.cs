/*
 * Android picker renderer that makes the native picker's background transparent when a new element
 * is attached, while the picker itself stays usable.
 */
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.OS;
using Velledex.DeltaVMobile.Custom;
using Xamarin.Forms.Platform.Android;

namespace Velledex.DeltaVMobile.D.Droid.Custom
{
    public class ServerPickerRenderer : PickerRenderer
    {
        public ServerPickerRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.Picker> e)
        {
            base.OnElementChanged(e);
            if (Control == null || e.NewElement == null)
            {
                return;
            }

            // API 21 and later replace the background tint with a fully transparent colour list.
            // Older versions apply a transparent colour filter in SrcIn mode, which turns every
            // drawn background pixel transparent.
            if ((int)Build.VERSION.SdkInt >= 21)
            {
                Control.BackgroundTintList = ColorStateList.ValueOf((new Color(0, 0, 0, 0)));
            }
            else
            { 
                Control.Background.SetColorFilter(new Color(0, 0, 0, 0), PorterDuff.Mode.SrcIn);
            }
        }
    }
}

using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Text;
using Android.Text.Style;
using Android.Views;
using Android.Widget;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Java.Lang;
using Android.OS;

namespace Velledex.DeltaVMobile.D.Droid
{
    class CustomSearchBarRenderer : SearchBarRenderer
    {
        public CustomSearchBarRenderer(Context ctx) : base(ctx)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<SearchBar> e)
        {
            base.OnElementChanged(e);

            if (Control == null)
            {
                return;
            }

            // The search plate and the text view are platform SearchView children, looked up by id
            // name at run time.
            int searchPlateId = Resources.GetIdentifier("android:id/search_plate", null, null);
            Android.Views.View searchPlate = Control.FindViewById(searchPlateId);
            // Clears the platform background of the query area.
            searchPlate.SetBackgroundColor(Android.Graphics.Color.Transparent);

            /**
             * This is needed to show the search box normally on Android API Level 24 (aka N)
             * We don't know why but doing this helps show the search box in shown version.
             *
             * We don't need to care about other Versions.
             */
            if (Build.VERSION.SdkInt == BuildVersionCodes.N)
            {
                Element.HeightRequest = 45;
            }

            SpannableString sHint = new SpannableString(Control.QueryHint);
            // Italic covers the whole hint. The text is taken from QueryHint as it is at this
            // point.
            sHint.SetSpan(new StyleSpan(TypefaceStyle.Italic), 0, sHint.Length(), SpanTypes.InclusiveExclusive);

            int hintId = Resources.GetIdentifier("android:id/search_src_text", null, null);
            AutoCompleteTextView hintTextView = (AutoCompleteTextView)Control.FindViewById(hintId);
            hintTextView.HintFormatted = sHint;
        }
    }
}

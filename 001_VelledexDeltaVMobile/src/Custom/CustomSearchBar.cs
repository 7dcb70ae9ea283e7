/*
 * SearchBar preset to a white background, black text and a light grey placeholder.
 */
using Xamarin.Forms;

namespace Velledex.DeltaVMobile.Custom {
    public class CustomSearchBar : SearchBar {
        public CustomSearchBar()
        {
            BackgroundColor = Color.White;
            TextColor = Color.Black;
            PlaceholderColor = Color.FromHex("#b7b7b7");
        }
    }
}

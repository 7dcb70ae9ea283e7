/*
 * ScrollView subclass with an empty constructor that adds no behaviour of its own.
 */
using Xamarin.Forms;

namespace Velledex.DeltaVMobile.Custom
{
    public class CustomScrollView : ScrollView
    {
        public CustomScrollView()
        {
        }
    }
}

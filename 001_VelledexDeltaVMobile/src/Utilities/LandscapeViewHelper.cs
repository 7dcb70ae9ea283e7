using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Velledex.DeltaVMobile.Infrastructure;
using Xamarin.Forms;

namespace Velledex.DeltaVMobile.Utilities
{
    /// <summary>
    /// Shows or hides a page's navigation bar for its orientation, only when that changes it, and
    /// lays out a page's content wrapper for the orientation.
    /// </summary>
    public static class LandscapeViewHelper
    {
        private const string VisibleInLandscape = "VisibleInLandscape";
        private const string VisibilityNotDependentOrientation = "VisibilityNotDependentOrientation";

        private static readonly ConditionalWeakTable<StackLayout, SavedLayout> SavedLayouts = new ConditionalWeakTable<StackLayout, SavedLayout>();

        public static void SetTitleBarVisibilityIfNecessary(Page page, bool isVisible)
        {
            if (NavigationPage.GetHasNavigationBar(page) != isVisible)
            {
                NavigationPage.SetHasNavigationBar(page, isVisible);
            }
        }

        /// <summary>
        /// In landscape only the wrapper's children marked VisibleInLandscape or
        /// VisibilityNotDependentOrientation (whose own bindings decide) stay; the others are taken
        /// out, keeping their bindings, and put back at their places in portrait. A padding or
        /// margin that is not saved is cleared in landscape and restored in portrait.
        /// </summary>
        public static void ConfigureLayout(LayoutRequest request, bool savePadding, bool saveMargin)
        {
            var wrapper = request.ContentWrapper;
            var saved = SavedLayouts.GetOrCreateValue(wrapper);

            if (request.NewOrientation == Orientation.Landscape)
            {
                // Walked from the end so the indexes kept are those of the portrait layout.
                for (var i = wrapper.Children.Count - 1; i >= 0; i--)
                {
                    var child = wrapper.Children[i];
                    if (child.ClassId != VisibleInLandscape && child.ClassId != VisibilityNotDependentOrientation)
                    {
                        saved.Removed.Insert(0, new KeyValuePair<int, View>(i, child));
                        wrapper.Children.RemoveAt(i);
                    }
                }

                if (!savePadding && saved.Padding == null)
                {
                    saved.Padding = wrapper.Padding;
                    wrapper.Padding = 0;
                }

                if (!saveMargin && saved.Margin == null)
                {
                    saved.Margin = wrapper.Margin;
                    wrapper.Margin = 0;
                }
            }
            else
            {
                foreach (var removed in saved.Removed)
                {
                    wrapper.Children.Insert(removed.Key, removed.Value);
                }
                saved.Removed.Clear();

                if (saved.Padding != null)
                {
                    wrapper.Padding = saved.Padding.Value;
                    saved.Padding = null;
                }

                if (saved.Margin != null)
                {
                    wrapper.Margin = saved.Margin.Value;
                    saved.Margin = null;
                }
            }
        }

        private class SavedLayout
        {
            public List<KeyValuePair<int, View>> Removed { get; } = new List<KeyValuePair<int, View>>();

            public Thickness? Padding { get; set; }

            public Thickness? Margin { get; set; }
        }
    }
}

/*
 * Horizontal row that shows counts from a bound list of StatusCount, one entry per count above
 * zero, sorted by Importance. Setting BindingContext passes the list to StatusCounts, whose setter
 * builds the row once through SetupLayout. Each entry shows the bold number, followed by an image
 * when the label names a picture file and by grey label text otherwise. When no count is above
 * zero, an empty placeholder entry is added instead.
 */
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace Velledex.DeltaVMobile.Custom
{
    public class CustomStatusCounts : StackLayout
    {
        private IList<StatusCount> _statusCounts;
             
        public CustomStatusCounts()
        {
            HorizontalOptions = LayoutOptions.FillAndExpand;
            Orientation = StackOrientation.Horizontal;
        }

        protected override void OnBindingContextChanged()
        {
            // A null context returns before StatusCounts is touched, so a row that is already
            // built stays as it is.
            if (BindingContext == null)
	        {
		        base.OnBindingContextChanged();
		        return;
	        }
            
            // A context that isn't an IList<StatusCount> becomes null here, which leaves a fresh
            // row empty.
            StatusCounts = BindingContext as IList<StatusCount>;

            base.OnBindingContextChanged();
        }

        public void SetupLayout()
        {
            if (StatusCounts == null)
            {
                return;
            }

            // Lower Importance comes first: itemCount (1) before alarmCount (2), and unknown keys
            // (5000) last.
            var orderedStatusCounts = StatusCounts.OrderBy(x => x.Importance);
            var isEverythingZero = true;
            foreach (var statusCount in orderedStatusCounts)
            {
                if (statusCount.Value <= 0)
                {
                    continue;
                }

                isEverythingZero = false;
                SetupStatusCountDisplay(statusCount);

            }

            // This is also true for an empty list, which likewise gets only the placeholder.
            if (isEverythingZero)
	        {
                ForcedRedraw();
	        }
        }


        // Forces a redraw of the control.
        void ForcedRedraw()
        {
            var sl = new StackLayout {Orientation = StackOrientation.Horizontal, Padding = new Thickness(0, 0, 5, 5), Margin = new Thickness(0, 0, 0, 0)};
            sl.Children.Add(new Label());
            Children.Add(sl);
        }
        void SetupStatusCountDisplay(StatusCount statusCount)
        {
            var stackLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(0, 0, 5, 5),
                Margin = new Thickness(0, 0, 0, 0)
            };

            var statusCountNumber = new Label
            {
                Text = statusCount.Value.ToString(),
                LineBreakMode = LineBreakMode.NoWrap,
                TextColor = Color.Black,
                FontAttributes = FontAttributes.Bold,
                AutomationId = statusCount.JsonKey + "_Value"
            };
            stackLayout.Children.Add(statusCountNumber);
        
            // Case-sensitive substring test: "active_alarm.png" becomes an image and "items"
            // becomes text. Label must not be null here.
            if (statusCount.Label.Contains(".png") || statusCount.Label.Contains(".jpg") || statusCount.Label.Contains(".jpeg"))
            {
                var image = new Image {Source = statusCount.Label, Aspect = Aspect.AspectFit, HeightRequest = 20, AutomationId = statusCount.Label};
                stackLayout.Children.Add(image);
            }
            else
            {
                var statusCountLabel = new Label
                {
                    Text = statusCount.Label,
                    LineBreakMode = LineBreakMode.NoWrap,
                    TextColor = Color.FromHex("#B7B7B7"),
                    AutomationId = statusCount.JsonKey
                };
                stackLayout.Children.Add(statusCountLabel);
            }

            Children.Add(stackLayout);
        }

        public IList<StatusCount> StatusCounts
        {
            get { return _statusCounts; }
            set
            {
                // Only the first non-null list is kept and later assignments are ignored. Entries
                // are only ever appended, never cleared.
                if (_statusCounts != null) { return; }
                _statusCounts = value;
                SetupLayout();
            }
        }
    }
}

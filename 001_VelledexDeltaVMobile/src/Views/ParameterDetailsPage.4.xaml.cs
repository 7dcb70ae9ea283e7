using System.Linq;
using Velledex.DeltaVMobile.Behaviors;
using Velledex.DeltaVMobile.Custom;
using Velledex.DeltaVMobile.Extensions;
using Velledex.DeltaVMobile.Infrastructure;
using Velledex.DeltaVMobile.Utilities;
using Velledex.DeltaVMobile.ViewModels;
using ReactiveUI;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Velledex.DeltaVMobile.Views
{
    public partial class ParameterDetailsPage : OrientationAwarePage, IViewFor<ParameterDetailsViewModel>
    {
        private sealed partial class af
        {
            internal object LoadDataTemplate()
            {
                var cell = new ViewCell();

                var grid = new Grid { RowSpacing = 0d };
                grid.SetBinding(Element.AutomationIdProperty, "ListTitle");
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(35) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(30) });
                // Rows are weighted 3:2:2; of a 70-unit row, the title row gets 30 and each of the
                // others 20.
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(3, GridUnitType.Star) });
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(2, GridUnitType.Star) });
                grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(2, GridUnitType.Star) });

                var flagLayout = new AbsoluteLayout();
                Grid.SetRow(flagLayout, 0);
                Grid.SetColumn(flagLayout, 0);

                var flagImage = new Image
                {
                    Source = "cn_flag",
                    AutomationId = "cn_flag",
                    Aspect = Aspect.AspectFit
                };
                AbsoluteLayout.SetLayoutBounds(flagImage, new Rectangle(0d, 0d, 1d, 0.9));
                AbsoluteLayout.SetLayoutFlags(flagImage, AbsoluteLayoutFlags.All);
                flagLayout.Children.Add(flagImage);

                var overlayImage = new Image();
                overlayImage.SetBinding(Image.SourceProperty, "OverlayPath");
                overlayImage.SetBinding(Element.AutomationIdProperty, "OverlayPath");
                overlayImage.HeightRequest = 5d;
                overlayImage.Aspect = Aspect.AspectFit;
                // A height of 1.1 lets the overlay extend past the bottom of the flag image, which
                // itself stops at 0.9 of the cell, so the overlay sits over the flag and spills
                // just below it.
                AbsoluteLayout.SetLayoutBounds(overlayImage, new Rectangle(0d, 0d, 1d, 1.1));
                AbsoluteLayout.SetLayoutFlags(overlayImage, AbsoluteLayoutFlags.All);
                flagLayout.Children.Add(overlayImage);
                grid.Children.Add(flagLayout);

                var titleLabel = new Label();
                titleLabel.SetBinding(Label.TextProperty, "Title");
                titleLabel.AutomationId = "LblNotificationTitle";
                Grid.SetColumn(titleLabel, 1);
                Grid.SetRow(titleLabel, 0);
                titleLabel.Style = FindStyle("NotificationTitle");
                // Only the title, arrow and time labels carry a tap; taps on the flag area do not
                // select the notification.
                titleLabel.GestureRecognizers.Add(CreateSelectionTap());
                grid.Children.Add(titleLabel);

                var arrowLabel = new Label { Text = ">" };
                Grid.SetColumn(arrowLabel, 2);
                Grid.SetRow(arrowLabel, 0);
                arrowLabel.HorizontalOptions = LayoutOptions.Center;
                arrowLabel.GestureRecognizers.Add(CreateSelectionTap());
                grid.Children.Add(arrowLabel);

                var minutesAgoLabel = new Label();
                minutesAgoLabel.SetBinding(Label.TextProperty, "MinutesAgo");
                minutesAgoLabel.AutomationId = "LblNotificationMinutesAgo";
                minutesAgoLabel.HorizontalOptions = LayoutOptions.Start;
                Grid.SetColumn(minutesAgoLabel, 1);
                Grid.SetRow(minutesAgoLabel, 1);
                minutesAgoLabel.Style = FindStyle("TimeAgo");
                minutesAgoLabel.GestureRecognizers.Add(CreateSelectionTap());
                grid.Children.Add(minutesAgoLabel);

                cell.View = grid;
                return cell;
            }

            /// <summary>
            /// Each tappable text gets its own recognizer, because a single gesture recognizer
            /// instance should not be shared across several views.
            /// </summary>
            private TapGestureRecognizer CreateSelectionTap()
            {
                var tap = new TapGestureRecognizer();
                // The command lives on the page's view model, so it is bound through the element
                // named "DetailsPage" instead of the cell's context; if no such element is found,
                // the source is null and taps do nothing.
                tap.SetBinding(TapGestureRecognizer.CommandProperty,
                    new Binding("BindingContext.NotificationSelectedCommand", source: FindByName("DetailsPage")));
                // Passes the row's own notification item as the command parameter, so the handler
                // knows which entry was tapped.
                tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, ".");
                return tap;
            }

            private object FindByName(string name)
            {
                // The first parent whose name scope knows the name wins; parents with no name
                // scope are skipped.
                foreach (var parent in parentValues.OfType<BindableObject>())
                {
                    var found = NameScope.GetNameScope(parent)?.FindByName(name);
                    if (found != null)
                        return found;
                }
                return null;
            }

            private Style FindStyle(string key)
            {
                // Searches the parents before the application resources, so a page-level style
                // overrides an app-wide one with the same key. A missing key yields null, which
                // leaves the label unstyled.
                foreach (var parent in parentValues.OfType<VisualElement>())
                {
                    if (parent.Resources != null && parent.Resources.TryGetValue(key, out var value))
                        return (Style)value;
                }
                if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out var appValue))
                    return (Style)appValue;
                return null;
            }
        }
    }
}

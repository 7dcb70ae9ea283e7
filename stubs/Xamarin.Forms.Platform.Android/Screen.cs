// Part of the Forms platform stand-in (Xamarin.Forms.Platform.Android): what the renderers would draw, as text,
// and the touches they would deliver. Describe walks a page's visible elements and gives a line for each thing
// drawn (labels, buttons, entries, pickers, list rows, charts); a horizontal row of views, or a grid row with
// several columns, becomes one line. ListView rows are made as the list renderer's adapter makes them, from
// the list's templated items (ItemTemplate content bound to each item). Tap, Enter, Pick and Refresh find a
// visible element and deliver what its renderer would on a touch. Call these on the main thread.
#nullable disable
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Xamarin.Forms.Platform.Android
{
    public static class Screen
    {
        /// <summary>
        /// The lines a user would read on the page, top to bottom; list rows start with "  - ". A chart's line
        /// comes from drawChart, which reads what the chart's renderer draws.
        /// </summary>
        public static IReadOnlyList<string> Describe(Page page, Func<VisualElement, string> drawChart)
        {
            var lines = new List<string>();
            if (page.ToolbarItems.Count > 0)
            {
                lines.Add("toolbar: " + string.Join(" ", page.ToolbarItems.Select(i => "[" + (string.IsNullOrEmpty(i.Text) ? FileName(i.IconImageSource) : i.Text) + "]")));
            }
            if (page is ContentPage contentPage && contentPage.Content != null)
            {
                Describe(contentPage.Content, lines, false, drawChart);
            }
            return lines;
        }

        /// <summary>
        /// Taps the first visible element matching the target by AutomationId, x:Name, text, image file name,
        /// or else the first list row whose text contains it. Returns false if nothing matched.
        /// </summary>
        public static bool Tap(Page page, string target)
        {
            var targets = Targets(page);
            var found = Find(targets, target, t => new[] { AutomationId(t.Element), t.Name, Text(t.Element), ImageFile(t.Element) })
                ?? targets.FirstOrDefault(t => t.Cell != null && t.Element == t.Cell && Contains(RowText(t.Cell, chart => ""), target));
            if (found == null)
            {
                return false;
            }

            var element = found.Element;
            switch (element)
            {
                case ToolbarItem toolbarItem:
                    ((IMenuItemController)toolbarItem).Activate();
                    return true;
                case Button button:
                    button.SendClicked();
                    return true;
                case ImageButton imageButton:
                    imageButton.SendClicked();
                    return true;
                case Switch toggle:
                    toggle.SetValueFromRenderer(Switch.IsToggledProperty, !toggle.IsToggled);
                    return true;
                case CheckBox checkBox:
                    checkBox.SetValueFromRenderer(CheckBox.IsCheckedProperty, !checkBox.IsChecked);
                    return true;
            }

            // A tap gesture on the element or the nearest view above it (inside the row, if in one).
            for (var e = element; e != null && e != found.List; e = e.Parent)
            {
                var recognizers = (e as View)?.GestureRecognizers.OfType<TapGestureRecognizer>().ToList();
                if (recognizers != null && recognizers.Count > 0)
                {
                    foreach (var recognizer in recognizers)
                    {
                        recognizer.SendTapped((View)e);
                    }
                    return true;
                }
            }

            if (found.List != null)
            {
                found.List.NotifyRowTapped(found.Row, found.Cell);
            }
            return true;
        }

        /// <summary>Types the text into the Entry, Editor or SearchBar matched by AutomationId, x:Name, placeholder or text.</summary>
        public static bool Enter(Page page, string target, string text)
        {
            var found = Find(Targets(page).Where(t => t.Element is InputView).ToList(), target,
                t => new[] { AutomationId(t.Element), t.Name, ((InputView)t.Element).Placeholder, Text(t.Element) });
            if (found == null)
            {
                return false;
            }
            found.Element.SetValueFromRenderer(InputView.TextProperty, text);
            return true;
        }

        /// <summary>
        /// Chooses the item at index in the Picker matched by AutomationId, x:Name or title: the picker takes focus,
        /// the choice is set and the picker loses focus (Focused, SelectedIndexChanged, Unfocused), as when its
        /// dialog closes.
        /// </summary>
        public static bool Pick(Page page, string target, int index)
        {
            var found = Find(Targets(page).Where(t => t.Element is Picker).ToList(), target,
                t => new[] { AutomationId(t.Element), t.Name, ((Picker)t.Element).Title });
            if (found == null)
            {
                return false;
            }
            var picker = (Picker)found.Element;
            picker.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, true);
            picker.SetValueFromRenderer(Picker.SelectedIndexProperty, index);
            picker.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, false);
            return true;
        }

        /// <summary>Pulls to refresh the ListView matched by AutomationId or x:Name (the first refreshable list if target is empty).</summary>
        public static bool Refresh(Page page, string target)
        {
            var lists = Targets(page).Where(t => t.Element is ListView list && list.IsPullToRefreshEnabled && list.IsEnabled).ToList();
            var found = string.IsNullOrEmpty(target) ? lists.FirstOrDefault() : Find(lists, target, t => new[] { AutomationId(t.Element), t.Name });
            if (found == null)
            {
                return false;
            }
            ((ListView)found.Element).SendRefreshing();
            return true;
        }

        private static void Describe(Element element, List<string> lines, bool inRow, Func<VisualElement, string> drawChart)
        {
            if (element is VisualElement visual && !visual.IsVisible)
            {
                return;
            }

            if (element is ListView list)
            {
                var rows = Rows(list).Select(r => "  - " + RowText(r.Cell, drawChart)).ToList();
                lines.AddRange(rows.Count > 0 ? rows : new List<string> { "  (no rows)" });
                return;
            }

            var text = IsChart(element) ? drawChart((VisualElement)element) : Leaf(element, inRow);
            if (text != null)
            {
                if (text.Length > 0)
                {
                    lines.Add(text);
                }
                return;
            }

            var children = ((IElementController)element).LogicalChildren;
            if (element is StackLayout stack && stack.Orientation == StackOrientation.Horizontal)
            {
                var childLines = new List<string>();
                foreach (var child in children)
                {
                    Describe(child, childLines, inRow, drawChart);
                }
                if (childLines.Count > 0)
                {
                    lines.Add(string.Join(" ", childLines));
                }
            }
            else if (element is Grid grid && grid.ColumnDefinitions.Count > 1)
            {
                // Views side by side in a row make one line; a view spanning every column keeps its own lines.
                foreach (var row in children.OfType<View>().GroupBy(Grid.GetRow).OrderBy(g => g.Key))
                {
                    var rowLines = new List<string>();
                    foreach (var child in row.OrderBy(Grid.GetColumn))
                    {
                        if (Grid.GetColumnSpan(child) >= grid.ColumnDefinitions.Count)
                        {
                            Describe(child, lines, inRow, drawChart);
                        }
                        else
                        {
                            Describe(child, rowLines, inRow, drawChart);
                        }
                    }
                    if (rowLines.Count > 0)
                    {
                        lines.Add(string.Join(" ", rowLines));
                    }
                }
            }
            else
            {
                foreach (var child in children)
                {
                    Describe(child, lines, inRow, drawChart);
                }
            }
        }

        // The text of a view drawn as one piece, or null for a container.
        private static string Leaf(Element element, bool inRow)
        {
            switch (element)
            {
                case Label label:
                    var text = Text(label);
                    return string.IsNullOrWhiteSpace(text) ? "" : string.Join(" / ", text.Split(new[] { "\r\n", "\r", "\n" }, StringSplitOptions.None));
                case Button button:
                    return "[" + (string.IsNullOrEmpty(button.Text) ? FileName(button.ImageSource) ?? "button" : button.Text) + "]";
                case ImageButton imageButton:
                    return "[" + (FileName(imageButton.Source) ?? "button") + "]";
                case Image image:
                    var useful = inRow || image.GestureRecognizers.Count > 0
                        || (image.Parent is StackLayout row && row.Orientation == StackOrientation.Horizontal && row.Children.Any(c => c is Label));
                    var file = FileName(image.Source);
                    return useful && file != null ? "[" + file + "]" : "";
                case Entry entry:
                    return Field(entry.Text, entry.Placeholder, entry.IsPassword);
                case InputView input:
                    return Field(input.Text, input.Placeholder, false);
                case Picker picker:
                    return "<" + (picker.SelectedIndex >= 0 && picker.SelectedIndex < picker.Items.Count ? picker.Items[picker.SelectedIndex] : picker.Title) + ">";
                case DatePicker datePicker:
                    return "<" + datePicker.Date.ToString(datePicker.Format) + ">";
                case TimePicker timePicker:
                    return "<" + DateTime.Today.Add(timePicker.Time).ToString(timePicker.Format) + ">";
                case Switch toggle:
                    return toggle.IsToggled ? "[on]" : "[off]";
                case CheckBox checkBox:
                    return checkBox.IsChecked ? "[x]" : "[ ]";
                case ActivityIndicator indicator:
                    return indicator.IsRunning ? "(busy)" : "";
                case BoxView _:
                    return "";
                default:
                    return null;
            }
        }

        private static string Field(string text, string placeholder, bool isPassword)
        {
            if (string.IsNullOrEmpty(text))
            {
                return string.IsNullOrEmpty(placeholder) ? "{}" : "{(" + placeholder + ")}";
            }
            return "{" + (isPassword ? new string('•', text.Length) : text) + "}";
        }

        // The app's chart control (public LineSeries and LinePoints1..3), drawn by its own renderer.
        private static bool IsChart(Element element)
        {
            var type = element.GetType();
            return type.GetProperty("LineSeries") != null && type.GetProperty("LinePoints1") != null;
        }

        private static string RowText(Cell cell, Func<VisualElement, string> drawChart)
        {
            switch (cell)
            {
                case ViewCell viewCell when viewCell.View != null:
                    var lines = new List<string>();
                    Describe(viewCell.View, lines, true, drawChart);
                    return string.Join(" | ", lines.Where(l => l.Length > 0));
                case TextCell textCell:
                    return string.IsNullOrEmpty(textCell.Detail) ? textCell.Text : textCell.Text + " | " + textCell.Detail;
                default:
                    return "";
            }
        }

        private static IEnumerable<(int Index, Cell Cell)> Rows(ListView list)
        {
            var items = list.TemplatedItems;
            for (var i = 0; i < items.Count; i++)
            {
                yield return (i, items[i]);
            }
        }

        // Every visible element the user could touch, top to bottom: toolbar items first, then the page's
        // views; a list's rows follow the list (each row's cell, then the views in it).
        private static List<Target> Targets(Page page)
        {
            var names = new Dictionary<Element, string>();
            AddNames(page, names);
            var targets = page.ToolbarItems.Select(i => new Target { Element = i }).ToList();
            if (page is ContentPage contentPage && contentPage.Content != null)
            {
                AddTargets(contentPage.Content, null, -1, null, names, targets);
            }
            foreach (var target in targets)
            {
                names.TryGetValue(target.Element, out var name);
                target.Name = target.Element.StyleId ?? name;
            }
            return targets;
        }

        private static void AddTargets(Element element, ListView list, int row, Cell cell, Dictionary<Element, string> names, List<Target> targets)
        {
            if (element is VisualElement visual && (!visual.IsVisible || visual.InputTransparent))
            {
                return;
            }
            AddNames(element, names);
            targets.Add(new Target { Element = element, List = list, Row = row, Cell = cell });
            if (element is ListView listView)
            {
                foreach (var (index, rowCell) in Rows(listView))
                {
                    targets.Add(new Target { Element = rowCell, List = listView, Row = index, Cell = rowCell });
                    if (rowCell is ViewCell viewCell && viewCell.View != null)
                    {
                        AddTargets(viewCell.View, listView, index, rowCell, names, targets);
                    }
                }
                return;
            }
            if (IsChart(element))
            {
                return;
            }
            foreach (var child in ((IElementController)element).LogicalChildren)
            {
                AddTargets(child, list, row, cell, names, targets);
            }
        }

        // x:Name: the fields that a XAML class (a page or the app's own view) keeps for its named elements.
        private static void AddNames(Element owner, Dictionary<Element, string> names)
        {
            for (var type = owner.GetType(); type != null && type.Assembly != typeof(Element).Assembly; type = type.BaseType)
            {
                foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (typeof(Element).IsAssignableFrom(field.FieldType) && field.GetValue(owner) is Element named && !names.ContainsKey(named))
                    {
                        names[named] = field.Name;
                    }
                }
            }
        }

        private static Target Find(List<Target> targets, string target, Func<Target, string[]> keys)
        {
            if (targets.Count == 0)
            {
                return null;
            }
            var count = keys(targets[0]).Length;
            for (var k = 0; k < count; k++)
            {
                var found = targets.FirstOrDefault(t => t.Element != null && Same(keys(t)[k], target));
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        private static string AutomationId(Element element)
        {
            return element?.AutomationId;
        }

        private static string Text(Element element)
        {
            switch (element)
            {
                case Label label:
                    return label.FormattedText != null ? string.Concat(label.FormattedText.Spans.Select(s => s.Text)) : label.Text;
                case Button button:
                    return button.Text;
                case MenuItem menuItem:
                    return menuItem.Text;
                case InputView input:
                    return input.Text;
                default:
                    return null;
            }
        }

        // The image file of an image, image button, button or toolbar item; "HomeList/gear.png" matches "gear.png".
        private static string ImageFile(Element element)
        {
            switch (element)
            {
                case Image image:
                    return FileName(image.Source);
                case ImageButton imageButton:
                    return FileName(imageButton.Source);
                case Button button:
                    return FileName(button.ImageSource);
                case MenuItem menuItem:
                    return FileName(menuItem.IconImageSource);
                default:
                    return null;
            }
        }

        private static string FileName(ImageSource source)
        {
            switch (source)
            {
                case FileImageSource file when !string.IsNullOrEmpty(file.File):
                    return System.IO.Path.GetFileName(file.File);
                case UriImageSource uri when uri.Uri != null:
                    return System.IO.Path.GetFileName(uri.Uri.AbsolutePath);
                default:
                    return null;
            }
        }

        private static bool Same(string value, string target)
        {
            return value != null && string.Equals(value.Trim(), target.Trim(), StringComparison.OrdinalIgnoreCase);
        }

        private static bool Contains(string value, string target)
        {
            return value != null && value.IndexOf(target.Trim(), StringComparison.OrdinalIgnoreCase) >= 0;
        }

        private class Target
        {
            public Element Element;
            public string Name;
            public ListView List;
            public int Row = -1;
            public Cell Cell;
        }
    }
}

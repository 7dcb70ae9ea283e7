// Stand-in for the Xamarin.Forms Android platform's renderers (Xamarin.Forms.Platform.Android), for a plain
// process with no device. A renderer is an Android view group that takes a Forms element through SetElement
// (as the platform does when the element is shown), raises OnElementChanged, passes the element's property
// changes to OnElementPropertyChanged, and holds its native control (created by the stock renderers when an
// element arrives) as its child view. They draw nothing. The platform's own renderers for DatePicker and
// TimePicker are registered: focus on the picker opens its dialog. ColorExtensions turns Forms colours into
// Android ones.
using System;
using System.ComponentModel;
using AButton = Android.Widget.Button;
using AColor = Android.Graphics.Color;
using AContext = Android.Content.Context;
using AEditText = Android.Widget.EditText;
using AListView = Android.Widget.ListView;
using ASearchView = Android.Widget.SearchView;
using ATextView = Android.Widget.TextView;
using AView = Android.Views.View;
using AViewGroup = Android.Views.ViewGroup;

[assembly: Xamarin.Forms.ExportRenderer(typeof(Xamarin.Forms.DatePicker), typeof(Xamarin.Forms.Platform.Android.DatePickerRenderer))]
[assembly: Xamarin.Forms.ExportRenderer(typeof(Xamarin.Forms.TimePicker), typeof(Xamarin.Forms.Platform.Android.TimePickerRenderer))]

namespace Xamarin.Forms.Platform.Android
{
    public interface IVisualElementRenderer : IRegisterable
    {
        VisualElement Element { get; }

        AView View { get; }

        void SetElement(VisualElement element);
    }

    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement)
        {
            OldElement = oldElement;
            NewElement = newElement;
        }

        public TElement OldElement { get; }

        public TElement NewElement { get; }
    }

    public abstract class ViewRenderer<TView, TNativeView> : AViewGroup, IVisualElementRenderer
        where TView : View
        where TNativeView : AView
    {
        protected ViewRenderer(AContext context) : base(context)
        {
        }

        public TView Element { get; private set; }

        public TNativeView Control { get; private set; }

        VisualElement IVisualElementRenderer.Element => Element;

        AView IVisualElementRenderer.View => this;

        public void SetElement(TView element)
        {
            var oldElement = Element;
            if (oldElement != null)
            {
                oldElement.PropertyChanged -= OnElementPropertyChanged;
                oldElement.FocusChangeRequested -= OnFocusChangeRequested;
            }

            Element = element;
            if (element != null)
            {
                element.PropertyChanged += OnElementPropertyChanged;
                element.FocusChangeRequested += OnFocusChangeRequested;
            }

            OnElementChanged(new ElementChangedEventArgs<TView>(oldElement, element));
        }

        void IVisualElementRenderer.SetElement(VisualElement element)
        {
            SetElement((TView)element);
        }

        protected virtual void OnElementChanged(ElementChangedEventArgs<TView> e)
        {
        }

        protected virtual void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }

        /// <summary>VisualElement.Focus and Unfocus; a view that takes no focus leaves the request unmet.</summary>
        protected virtual void OnFocusChangeRequested(object sender, VisualElement.FocusRequestArgs e)
        {
        }

        protected void SetNativeControl(TNativeView control)
        {
            if (Control != null)
            {
                RemoveView(Control);
            }
            Control = control;
            if (control != null)
            {
                AddView(control);
            }
        }
    }

    public class ButtonRenderer : ViewRenderer<Button, AButton>
    {
        public ButtonRenderer(AContext context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Button> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement != null && Control == null)
            {
                SetNativeControl(new AButton(Context));
            }
        }
    }

    public class LabelRenderer : ViewRenderer<Label, ATextView>
    {
        public LabelRenderer(AContext context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Label> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement != null && Control == null)
            {
                SetNativeControl(new ATextView(Context));
            }
        }
    }

    public class PickerRenderer : ViewRenderer<Picker, AEditText>
    {
        public PickerRenderer(AContext context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Picker> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement != null && Control == null)
            {
                SetNativeControl(new AEditText(Context));
            }
        }
    }

    public class EntryRenderer : ViewRenderer<Entry, AEditText>
    {
        public EntryRenderer(AContext context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement != null && Control == null)
            {
                SetNativeControl(new AEditText(Context));
            }
        }
    }

    /// <summary>The search box shows the element's placeholder as its hint.</summary>
    public class SearchBarRenderer : ViewRenderer<SearchBar, ASearchView>
    {
        public SearchBarRenderer(AContext context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<SearchBar> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement != null && Control == null)
            {
                SetNativeControl(new ASearchView(Context));
            }
            // The placeholder is copied only when an element is set, and later changes are not
            // passed on, unlike the platform's renderer, which updates the hint when Placeholder
            // changes.
            if (e.NewElement != null)
            {
                Control.QueryHint = e.NewElement.Placeholder;
            }
        }
    }

    /// <summary>The renderer of a DatePicker or TimePicker: focus on the picker opens its dialog.</summary>
    public abstract class PickerDialogRenderer<TPicker> : ViewRenderer<TPicker, AEditText> where TPicker : View
    {
        protected PickerDialogRenderer(AContext context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<TPicker> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement != null && Control == null)
            {
                SetNativeControl(new AEditText(Context));
            }
        }

        protected override void OnFocusChangeRequested(object sender, VisualElement.FocusRequestArgs e)
        {
            if (e.Focus)
            {
                e.Result = true;
                FormsPlatform.ShowPickerDialog(Element);
            }
        }
    }

    public class DatePickerRenderer : PickerDialogRenderer<DatePicker>
    {
        public DatePickerRenderer(AContext context) : base(context)
        {
        }
    }

    public class TimePickerRenderer : PickerDialogRenderer<TimePicker>
    {
        public TimePickerRenderer(AContext context) : base(context)
        {
        }
    }

    public class ListViewRenderer : ViewRenderer<ListView, AListView>
    {
        public ListViewRenderer(AContext context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<ListView> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement != null && Control == null)
            {
                SetNativeControl(new AListView(Context));
            }
        }
    }

    public static class ColorExtensions
    {
        /// <summary>Each channel scaled to 0-255 and rounded; Color.Default (all channels -1) gives transparent.</summary>
        public static AColor ToAndroid(this Color self)
        {
            // This stub clamps and rounds each channel, while Xamarin.Forms casts each scaled
            // channel straight to a byte. A channel of 0.5 therefore gives 128 here and 127 there.
            return new AColor(ToByte(self.R), ToByte(self.G), ToByte(self.B), ToByte(self.A));
        }

        private static int ToByte(double channel)
        {
            return (int)Math.Round(Math.Max(0, Math.Min(1, channel)) * 255);
        }
    }
}

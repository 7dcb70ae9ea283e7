// Stand-in for Android's Android.Views, Android.Widget and Android.Animation (Xamarin.Android binding), for a
// plain process with no device. Views keep what is set on them (ids, bounds, padding, backgrounds, text and its
// colour) and form a tree that can be searched by id; they draw nothing. A touch dispatched to a view goes to its
// touch listener, then to OnTouchEvent; a view group first offers it to OnInterceptTouchEvent. Toasts are
// recorded, not shown.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;

namespace Android.Views
{
    public class View : Java.Lang.Object
    {
        public const int NoId = -1;

        private IOnTouchListener _touchListener;

        public View(Context context)
        {
            Context = context;
        }

        public interface IOnTouchListener
        {
            bool OnTouch(View v, MotionEvent e);
        }

        public Context Context { get; }

        public Resources Resources => Context.Resources;

        public int Id { get; set; } = NoId;

        public IViewParent Parent { get; internal set; }

        /// <summary>The top of the tree this view is in.</summary>
        public View RootView
        {
            get
            {
                var view = this;
                while (view.Parent is View parent)
                {
                    view = parent;
                }
                return view;
            }
        }

        // Bounds in the parent's coordinates, in pixels; all 0 until Layout is called.
        public int Left { get; private set; }

        public int Top { get; private set; }

        public int Right { get; private set; }

        public int Bottom { get; private set; }

        public int Width => Right - Left;

        public int Height => Bottom - Top;

        public int PaddingLeft { get; private set; }

        public int PaddingTop { get; private set; }

        public int PaddingRight { get; private set; }

        public int PaddingBottom { get; private set; }

        public Drawable Background { get; set; }

        /// <summary>The drawable resource set last with SetBackgroundResource, or 0.</summary>
        public int BackgroundResource { get; private set; }

        public ColorStateList BackgroundTintList { get; set; }

        public Android.Animation.StateListAnimator StateListAnimator { get; set; }

        public float Elevation { get; set; }

        public void Layout(int left, int top, int right, int bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        public void SetPadding(int left, int top, int right, int bottom)
        {
            PaddingLeft = left;
            PaddingTop = top;
            PaddingRight = right;
            PaddingBottom = bottom;
        }

        public void SetBackground(Drawable background)
        {
            Background = background;
        }

        public virtual void SetBackgroundColor(Color color)
        {
            Background = new ColorDrawable { Color = color };
        }

        public void SetBackgroundResource(int resid)
        {
            BackgroundResource = resid;
        }

        /// <summary>The view's top-left corner on the screen: its position added up through its parents.</summary>
        public void GetLocationOnScreen(int[] location)
        {
            var x = 0;
            var y = 0;
            for (var view = this; view != null; view = view.Parent as View)
            {
                x += view.Left;
                y += view.Top;
            }
            location[0] = x;
            location[1] = y;
        }

        public void Draw(Canvas canvas)
        {
            OnDraw(canvas);
        }

        protected virtual void OnDraw(Canvas canvas)
        {
        }

        public void SetOnTouchListener(IOnTouchListener listener)
        {
            _touchListener = listener;
        }

        public virtual bool DispatchTouchEvent(MotionEvent e)
        {
            if (_touchListener != null && _touchListener.OnTouch(this, e))
            {
                return true;
            }
            return OnTouchEvent(e);
        }

        public virtual bool OnTouchEvent(MotionEvent e)
        {
            return false;
        }

        /// <summary>This view or the first view under it with the id, or null.</summary>
        public View FindViewById(int id)
        {
            if (id == NoId)
            {
                return null;
            }
            return FindViewTraversal(id);
        }

        internal virtual View FindViewTraversal(int id)
        {
            return Id == id ? this : null;
        }
    }

    public interface IViewParent
    {
        void RequestDisallowInterceptTouchEvent(bool disallowIntercept);
    }

    public class ViewGroup : View, IViewParent
    {
        private readonly List<View> _children = new List<View>();

        public ViewGroup(Context context) : base(context)
        {
        }

        public int ChildCount => _children.Count;

        /// <summary>True while a child asked that this group not intercept touches (reset on each Down).</summary>
        public bool DisallowIntercept { get; private set; }

        public View GetChildAt(int index)
        {
            return index >= 0 && index < _children.Count ? _children[index] : null;
        }

        public void AddView(View child)
        {
            if (child.Parent is ViewGroup oldParent)
            {
                oldParent.RemoveView(child);
            }
            _children.Add(child);
            child.Parent = this;
        }

        public void RemoveView(View child)
        {
            if (_children.Remove(child))
            {
                child.Parent = null;
            }
        }

        public void RequestDisallowInterceptTouchEvent(bool disallowIntercept)
        {
            DisallowIntercept = disallowIntercept;
            Parent?.RequestDisallowInterceptTouchEvent(disallowIntercept);
        }

        public virtual bool OnInterceptTouchEvent(MotionEvent ev)
        {
            return false;
        }

        public override bool DispatchTouchEvent(MotionEvent e)
        {
            if (e.ActionMasked == MotionEventActions.Down)
            {
                DisallowIntercept = false;
            }
            if (!DisallowIntercept)
            {
                OnInterceptTouchEvent(e);
            }
            return base.DispatchTouchEvent(e);
        }

        internal override View FindViewTraversal(int id)
        {
            if (Id == id)
            {
                return this;
            }
            foreach (var child in _children)
            {
                var found = child.FindViewTraversal(id);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }
    }

    public enum MotionEventActions
    {
        Down = 0,
        Up = 1,
        Move = 2,
        Cancel = 3
    }

    [Flags]
    public enum MetaKeyStates
    {
        None = 0
    }

    /// <summary>One touch event of a single pointer.</summary>
    public sealed class MotionEvent : Java.Lang.Object
    {
        private readonly float _x;
        private readonly float _y;

        private MotionEvent(long downTime, long eventTime, MotionEventActions action, float x, float y, MetaKeyStates metaState)
        {
            DownTime = downTime;
            EventTime = eventTime;
            Action = action;
            _x = x;
            _y = y;
            MetaState = metaState;
        }

        public MotionEventActions Action { get; }

        public MotionEventActions ActionMasked => Action;

        public long DownTime { get; }

        public long EventTime { get; }

        public MetaKeyStates MetaState { get; }

        /// <summary>On the screen; the stand-in takes it as equal to the view position.</summary>
        public float RawX => _x;

        public float RawY => _y;

        public float GetX()
        {
            return _x;
        }

        public float GetY()
        {
            return _y;
        }

        public static MotionEvent Obtain(long downTime, long eventTime, MotionEventActions action, float x, float y, MetaKeyStates metaState)
        {
            return new MotionEvent(downTime, eventTime, action, x, y, metaState);
        }

        /// <summary>Hands the event back to Android's pool; the stand-in keeps no pool.</summary>
        public void Recycle()
        {
        }
    }

    public interface IMenuItem
    {
    }

    /// <summary>The activity's window: its decor view is the root of the activity's view tree.</summary>
    public class Window : Java.Lang.Object
    {
        internal Window(Context context)
        {
            var decorView = new ViewGroup(context);
            decorView.Layout(0, 0, 1080, 1920);
            DecorView = decorView;
        }

        public View DecorView { get; }
    }
}

// The app's Android head imports this namespace without using anything from it; the holder only makes it exist.
namespace Android.Views.Animations
{
    internal static class NamespaceHolder
    {
    }
}

namespace Android.Animation
{
    public class StateListAnimator : Java.Lang.Object
    {
    }
}

namespace Android.Widget
{
    using Android.Text;
    using Android.Views;

    public class TextView : View
    {
        public TextView(Context context) : base(context)
        {
        }

        public string Text { get; set; }

        public bool SingleLine { get; private set; }

        /// <summary>The number of lines set with SetLines, or 0.</summary>
        public int Lines { get; private set; }

        /// <summary>The most lines set with SetMaxLines, or 0.</summary>
        public int MaxLines { get; private set; }

        public TextUtils.TruncateAt? Ellipsize { get; set; }

        /// <summary>The text colour as ARGB.</summary>
        public int CurrentTextColor { get; private set; } = unchecked((int)0xFF000000);

        public void SetSingleLine(bool singleLine)
        {
            SingleLine = singleLine;
        }

        public void SetLines(int lines)
        {
            Lines = lines;
        }

        public void SetMaxLines(int maxLines)
        {
            MaxLines = maxLines;
        }

        public void SetTextColor(Color color)
        {
            CurrentTextColor = color;
        }
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context)
        {
        }
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context)
        {
        }
    }

    public class AutoCompleteTextView : EditText
    {
        public AutoCompleteTextView(Context context) : base(context)
        {
        }

        public Java.Lang.ICharSequence HintFormatted { get; set; }
    }

    /// <summary>
    /// A search box. As on Android, its query area ("android:id/search_plate") holds the text field
    /// ("android:id/search_src_text"), found by the ids Resources.GetIdentifier gives for those names.
    /// </summary>
    public class SearchView : ViewGroup
    {
        public SearchView(Context context) : base(context)
        {
            var plate = new ViewGroup(context) { Id = Android.Content.Res.Resources.Identifier("android:id/search_plate") };
            plate.AddView(new AutoCompleteTextView(context) { Id = Android.Content.Res.Resources.Identifier("android:id/search_src_text") });
            AddView(plate);
        }

        public string QueryHint { get; set; }
    }

    public class ListView : ViewGroup
    {
        public ListView(Context context) : base(context)
        {
        }
    }

    public enum ToastLength
    {
        Long = 1
    }

    /// <summary>Shown toasts are recorded in Toast.Shown.</summary>
    public class Toast : Java.Lang.Object
    {
        private static readonly List<string> _shown = new List<string>();

        private Toast(string text, ToastLength duration)
        {
            Text = text;
            Duration = duration;
        }

        /// <summary>The text of every toast shown, in order.</summary>
        public static IReadOnlyList<string> Shown
        {
            get { lock (_shown) return _shown.ToArray(); }
        }

        public static void ClearShown()
        {
            lock (_shown) _shown.Clear();
        }

        public string Text { get; }

        public ToastLength Duration { get; }

        public static Toast MakeText(Context context, string text, ToastLength duration)
        {
            return new Toast(text, duration);
        }

        public void Show()
        {
            lock (_shown) _shown.Add(Text);
        }
    }
}

namespace Android.Views
{
    /// <summary>
    /// Builds a layout of the app's Resources/layout folder (copied beside the program). Layout and
    /// view ids are the app's own Resource constants, found by name in the context's assembly.
    /// </summary>
    public class LayoutInflater
    {
        private readonly Context _context;

        private LayoutInflater(Context context)
        {
            _context = context;
        }

        public static LayoutInflater From(Context context)
        {
            return new LayoutInflater(context);
        }

        public View Inflate(int resource, ViewGroup root)
        {
            var name = ResourceName("Layout", resource);
            var layout = System.Xml.Linq.XDocument.Load(System.IO.Path.Combine(AppContext.BaseDirectory, "Resources", "layout", name + ".xml"));
            var view = Create(layout.Root);
            root?.AddView(view);
            return view;
        }

        private View Create(System.Xml.Linq.XElement element)
        {
            View view;
            switch (element.Name.LocalName)
            {
                case "TextView":
                    view = new Android.Widget.TextView(_context);
                    break;
                case "android.support.v7.widget.Toolbar":
                    view = new Android.Support.V7.Widget.Toolbar(_context);
                    break;
                default:
                    view = new ViewGroup(_context);
                    break;
            }

            var id = (string)element.Attribute(System.Xml.Linq.XName.Get("id", "http://schemas.android.com/apk/res/android"));
            if (id != null)
            {
                view.Id = ResourceValue("Id", id.Substring(id.IndexOf('/') + 1));
            }
            foreach (var child in element.Elements())
            {
                ((ViewGroup)view).AddView(Create(child));
            }
            return view;
        }

        private System.Reflection.FieldInfo[] ResourceFields(string kind)
        {
            foreach (var type in _context.GetType().Assembly.GetTypes())
            {
                if (type.Name == kind && type.DeclaringType?.Name == "Resource")
                {
                    return type.GetFields();
                }
            }
            return new System.Reflection.FieldInfo[0];
        }

        private string ResourceName(string kind, int value)
        {
            return Array.Find(ResourceFields(kind), field => (int)field.GetValue(null) == value).Name;
        }

        private int ResourceValue(string kind, string name)
        {
            return (int)Array.Find(ResourceFields(kind), field => field.Name == name).GetValue(null);
        }
    }
}

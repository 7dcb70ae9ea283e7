// Stand-in for Android's Android.Graphics, Android.Graphics.Drawables, Android.Text and Android.Text.Style
// (Xamarin.Android binding), for a plain process with no device. Colours, paints, drawables and spans keep
// the values set on them; canvases draw nothing, and a compressed bitmap is a 1x1 white PNG placeholder.
using System;
using System.Collections.Generic;
using System.IO;

namespace Android.Graphics
{
    public struct Color
    {
        public Color(int r, int g, int b, int a)
        {
            R = (byte)r;
            G = (byte)g;
            B = (byte)b;
            A = (byte)a;
        }

        public byte A { get; }

        public byte R { get; }

        public byte G { get; }

        public byte B { get; }

        public static Color White => new Color(255, 255, 255, 255);

        public static Color Transparent => new Color(0, 0, 0, 0);

        public static Color Rgb(int red, int green, int blue)
        {
            return new Color(red, green, blue, 255);
        }

        public int ToArgb()
        {
            return (A << 24) | (R << 16) | (G << 8) | B;
        }

        public static implicit operator int(Color color)
        {
            return color.ToArgb();
        }

        public override string ToString()
        {
            return $"Color [A={A}, R={R}, G={G}, B={B}]";
        }
    }

    public sealed class Bitmap : Java.Lang.Object
    {
        // A 1x1 white PNG.
        private const string PlaceholderPng = "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAAC0lEQVR4nGP4DwQACfsD/fteaysAAAAASUVORK5CYII=";

        private Bitmap(int width, int height)
        {
            Width = width;
            Height = height;
        }

        public enum Config
        {
            Argb8888 = 5
        }

        public enum CompressFormat
        {
            Png = 1
        }

        public int Width { get; }

        public int Height { get; }

        /// <summary>
        /// Config is ignored. A bad size throws System.ArgumentException here, while Android throws
        /// Java.Lang.IllegalArgumentException.
        /// </summary>
        public static Bitmap CreateBitmap(int width, int height, Config config)
        {
            if (width <= 0 || height <= 0)
            {
                throw new ArgumentException("width and height must be > 0");
            }
            return new Bitmap(width, height);
        }

        /// <summary>
        /// Config and isMutable are ignored: this returns a new bitmap of the same size with no
        /// pixels, while Android copies the pixels into the requested config.
        /// </summary>
        public Bitmap Copy(Config config, bool isMutable)
        {
            return new Bitmap(Width, Height);
        }

        /// <summary>Writes the placeholder PNG: the stand-in keeps no pixels.</summary>
        public bool Compress(CompressFormat format, int quality, Stream stream)
        {
            var bytes = Convert.FromBase64String(PlaceholderPng);
            stream.Write(bytes, 0, bytes.Length);
            return true;
        }
    }

    /// <summary>Draws nothing.</summary>
    public class Canvas : Java.Lang.Object
    {
        public Canvas(Bitmap bitmap)
        {
        }

        public void DrawRect(Rect rect, Paint paint)
        {
        }

        public void DrawBitmap(Bitmap bitmap, Rect src, Rect dst, Paint paint)
        {
        }
    }

    public class Rect : Java.Lang.Object
    {
        public Rect(int left, int top, int right, int bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        public int Left { get; set; }

        public int Top { get; set; }

        public int Right { get; set; }

        public int Bottom { get; set; }

        /// <summary>True when the point is inside: left and top count as inside, right and bottom do not.</summary>
        public bool Contains(int x, int y)
        {
            return Left < Right && Top < Bottom && x >= Left && x < Right && y >= Top && y < Bottom;
        }
    }

    public class Paint : Java.Lang.Object
    {
        private Style _style = Style.Fill;

        public enum Style
        {
            Fill = 0,
            Stroke = 1
        }

        public bool AntiAlias { get; set; }

        /// <summary>
        /// New paints start with all-zero ARGB here, fully transparent, while an Android Paint
        /// starts opaque black.
        /// </summary>
        public Color Color { get; set; }

        public float StrokeWidth { get; set; }

        public Style GetStyle()
        {
            return _style;
        }

        public void SetStyle(Style style)
        {
            _style = style;
        }
    }

    public static class PorterDuff
    {
        public enum Mode
        {
            SrcIn = 5,
            SrcAtop = 9
        }
    }

    public class PointF : Java.Lang.Object
    {
        public PointF(float x, float y)
        {
            X = x;
            Y = y;
        }

        public float X { get; set; }

        public float Y { get; set; }
    }

    public enum TypefaceStyle
    {
        Italic = 2
    }
}

namespace Android.Graphics.Drawables
{
    public abstract class Drawable : Java.Lang.Object
    {
        public Color? ColorFilter { get; private set; }

        public PorterDuff.Mode? ColorFilterMode { get; private set; }

        public void SetColorFilter(Color color, PorterDuff.Mode mode)
        {
            ColorFilter = color;
            ColorFilterMode = mode;
        }
    }

    public class ColorDrawable : Drawable
    {
        public Color Color { get; set; }
    }

    public class ShapeDrawable : Drawable
    {
        public ShapeDrawable()
        {
        }

        public ShapeDrawable(Shapes.Shape shape)
        {
            Shape = shape;
        }

        public Shapes.Shape Shape { get; }

        public Paint Paint { get; } = new Paint();
    }

    public class GradientDrawable : Drawable
    {
        /// <summary>The fill colour as ARGB.</summary>
        public int Color { get; private set; }

        public int StrokeWidth { get; private set; }

        public Color StrokeColor { get; private set; }

        public void SetColor(int argb)
        {
            Color = argb;
        }

        public void SetStroke(int width, Color color)
        {
            StrokeWidth = width;
            StrokeColor = color;
        }
    }

    public class LayerDrawable : Drawable
    {
        private readonly Drawable[] _layers;

        public LayerDrawable(Drawable[] layers)
        {
            _layers = (Drawable[])layers.Clone();
        }

        public int NumberOfLayers => _layers.Length;

        public Drawable GetDrawable(int index)
        {
            return _layers[index];
        }
    }
}

namespace Android.Graphics.Drawables.Shapes
{
    public abstract class Shape : Java.Lang.Object
    {
    }

    public class RectShape : Shape
    {
    }
}

namespace Android.Text
{
    public enum SpanTypes
    {
        InclusiveExclusive = 17
    }

    public static class TextUtils
    {
        public enum TruncateAt
        {
            End = 2
        }
    }

    /// <summary>Text with the spans set on it (what, start, end, flags).</summary>
    public class SpannableString : Java.Lang.Object, Java.Lang.ICharSequence
    {
        private readonly string _text;
        private readonly List<(Java.Lang.Object What, int Start, int End, SpanTypes Flags)> _spans =
            new List<(Java.Lang.Object What, int Start, int End, SpanTypes Flags)>();

        public SpannableString(string text)
        {
            _text = text ?? "";
        }

        public IReadOnlyList<(Java.Lang.Object What, int Start, int End, SpanTypes Flags)> Spans => _spans;

        public int Length()
        {
            return _text.Length;
        }

        public void SetSpan(Java.Lang.Object what, int start, int end, SpanTypes flags)
        {
            // Every bad range throws System.IndexOutOfRangeException with the "ends beyond length"
            // message here. Android throws Java.Lang.IndexOutOfBoundsException, with its own
            // message for a negative start or an end before the start.
            if (start < 0 || end > _text.Length || start > end)
            {
                throw new IndexOutOfRangeException($"setSpan ({start} ... {end}) ends beyond length {_text.Length}");
            }
            // Setting the same object again adds a second entry here, while Android moves a span
            // that is already attached.
            _spans.Add((what, start, end, flags));
        }

        public override string ToString()
        {
            return _text;
        }
    }
}

namespace Android.Text.Style
{
    public class StyleSpan : Java.Lang.Object
    {
        public StyleSpan(Android.Graphics.TypefaceStyle style)
        {
            Style = style;
        }

        public Android.Graphics.TypefaceStyle Style { get; }
    }
}

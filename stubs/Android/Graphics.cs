// Stand-in for Android.Graphics (colours, plain bitmaps, a Canvas that records what is drawn), Android.Graphics.Drawables and Android.Text.
using Android.Content.Res;
using Android.Graphics;

namespace Android.Graphics
{
    public struct Color
    {
        private readonly int argb;

        public Color(int argb) => this.argb = argb;

        public Color(int r, int g, int b, int a) => argb = (a & 0xFF) << 24 | (r & 0xFF) << 16 | (g & 0xFF) << 8 | (b & 0xFF);

        public static Color White => new(unchecked((int)0xFFFFFFFF));
        public static Color Red => new(unchecked((int)0xFFFF0000));
        public static Color LightGray => new(unchecked((int)0xFFD3D3D3));

        public static Color Argb(int alpha, int red, int green, int blue) => new(red, green, blue, alpha);

        public static implicit operator int(Color color) => color.argb;

        public override string ToString() => $"#{argb:X8}";
    }

    public class Paint : Java.Lang.Object
    {
        private Style style = Style.Fill;

        /// <summary>
        /// Starts as 0, a fully transparent colour, in this stub, while Android's Paint starts as
        /// opaque black.
        /// </summary>
        public Color Color { get; set; }
        public float StrokeWidth { get; set; }
        /// <summary>
        /// Starts at 0 here, while Android's Paint starts at a text size of 12; DrawText below then
        /// falls back to 10.
        /// </summary>
        public float TextSize { get; set; }
        public bool AntiAlias { get; set; }

        public void SetStyle(Style style) => this.style = style;

        public sealed class Style : Java.Lang.Object
        {
            public static readonly Style Fill = new("FILL");
            public static readonly Style Stroke = new("STROKE");

            private readonly string name;

            private Style(string name) => this.name = name;

            public override string ToString() => name;
        }
    }

    /// <summary>
    /// A sized image without pixels.
    /// </summary>
    public sealed class Bitmap : Java.Lang.Object
    {
        private Bitmap(int width, int height, Config config)
        {
            Width = width;
            Height = height;
        }

        public int Width { get; }
        public int Height { get; }
        public bool IsRecycled { get; private set; }

        /// <summary>
        /// Sizes are not checked here, unlike Android, which throws IllegalArgumentException when
        /// the width or height is zero or less. The config is also dropped, not kept on the bitmap.
        /// </summary>
        public static Bitmap CreateBitmap(int width, int height, Config config) => new(width, height, config);

        public void Recycle() => IsRecycled = true;

        public sealed class Config : Java.Lang.Object
        {
            public static readonly Config Argb8888 = new();
        }
    }

    /// <summary>
    /// Records every drawing call, in drawing coordinates with Translate applied.
    /// </summary>
    public class Canvas : Java.Lang.Object
    {
        private readonly List<Operation> operations = new();
        private readonly Stack<(float, float)> saved = new();
        private float dx, dy;

        public Canvas() { }

        public Canvas(Bitmap bitmap) => Bitmap = bitmap;

        public Bitmap Bitmap { get; }
        public int Width => Bitmap?.Width ?? 0;

        public IReadOnlyList<Operation> Operations
        {
            get { lock (operations) return operations.ToArray(); }
        }

        public void Clear()
        {
            lock (operations)
                operations.Clear();
            saved.Clear();
            dx = dy = 0;
        }

        public int Save()
        {
            saved.Push((dx, dy));
            return saved.Count;
        }

        public void Restore()
        {
            // More restores than saves are silently ignored here, while Android throws
            // IllegalStateException on such an underflow. Only the translation is saved and
            // restored.
            if (saved.Count > 0)
                (dx, dy) = saved.Pop();
        }

        public void Translate(float dx, float dy)
        {
            this.dx += dx;
            this.dy += dy;
        }

        public void DrawRect(RectF rect, Paint paint) => Record("rect", rect.Left, rect.Top, rect.Right, rect.Bottom, null, paint);

        public void DrawCircle(float cx, float cy, float radius, Paint paint) => Record("circle", cx - radius, cy - radius, cx + radius, cy + radius, null, paint);

        public void DrawBitmap(Bitmap bitmap, float left, float top, Paint paint)
            => Record("bitmap", left, top, left + (bitmap?.Width ?? 0), top + (bitmap?.Height ?? 0), null, paint);

        public void DrawText(string text, float x, float y, Paint paint)
        {
            var size = paint?.TextSize > 0 ? paint.TextSize : 10;
            Record("text", x, y - size, x + (text?.Length ?? 0) * size / 2, y, text, paint);
        }

        /// <summary>
        /// The last rectangle drawn under the given text, or the text's own bounds; null when it was not drawn.
        /// </summary>
        public RectF FindRegionOf(string text)
        {
            var all = Operations;
            var index = Array.FindLastIndex(all.ToArray(), o => o.Kind == "text" && o.Text == text);
            if (index < 0)
                return null;
            var label = all[index];
            var under = all.Take(index).LastOrDefault(o => o.Kind == "rect" && o.Bounds.Contains(label.Bounds.CenterX(), label.Bounds.CenterY()));
            return under?.Bounds ?? label.Bounds;
        }

        private void Record(string kind, float l, float t, float r, float b, string text, Paint paint)
        {
            lock (operations)
                operations.Add(new Operation(kind, new RectF(l + dx, t + dy, r + dx, b + dy), text, paint?.Color ?? 0));
        }

        public sealed record Operation(string Kind, RectF Bounds, string Text, int Color);
    }

    public class Rect : Java.Lang.Object
    {
        public int Left, Top, Right, Bottom;

        public Rect() { }

        public void Set(int left, int top, int right, int bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        public int Height() => Bottom - Top;
    }

    public class RectF : Java.Lang.Object
    {
        public float Left, Top, Right, Bottom;

        public RectF(float left, float top, float right, float bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        public float Width() => Right - Left;

        public float Height() => Bottom - Top;

        public float CenterX() => (Left + Right) / 2;

        public float CenterY() => (Top + Bottom) / 2;

        public bool Contains(float x, float y) => Left < Right && Top < Bottom && x >= Left && x < Right && y >= Top && y < Bottom;

        public override string ToString() => $"RectF({Left}, {Top}, {Right}, {Bottom})";
    }

    public class Point : Java.Lang.Object
    {
        public int X, Y;

        public Point(int x, int y)
        {
            X = x;
            Y = y;
        }
    }
}

namespace Android.Graphics.Drawables
{
    public class Drawable : Java.Lang.Object
    {
        /// <summary>
        /// The resource the drawable was loaded from, 0 when made in code.
        /// </summary>
        public int ResourceId { get; set; }
    }

    public class ColorDrawable : Drawable
    {
        public ColorDrawable(Color color) => Color = color;

        public Color Color { get; }
    }

    public class BitmapDrawable : Drawable
    {
        public BitmapDrawable(Resources res, Bitmap bitmap) => Bitmap = bitmap;

        public Bitmap Bitmap { get; }
    }
}

namespace Android.Text
{
    public class TextPaint : Paint { }

    public abstract class Layout : Java.Lang.Object
    {
        public abstract int Height { get; }

        public abstract void Draw(Canvas canvas);

        public sealed class Alignment : Java.Lang.Object
        {
            public static readonly Alignment AlignCenter = new();
        }
    }

    /// <summary>
    /// One line of text; drawing records it on the canvas at the top-left.
    /// </summary>
    public class StaticLayout : Layout
    {
        private readonly string source;
        private readonly TextPaint paint;
        private readonly float spacingMult;
        private readonly float spacingAdd;

        /// <summary>
        /// Width, alignment and includepad are ignored and the text is never wrapped, unlike
        /// Android, which breaks the text into as many lines as the width needs.
        /// </summary>
        public StaticLayout(string source, TextPaint paint, int width, Alignment align, float spacingmult, float spacingadd, bool includepad)
        {
            this.source = source ?? "";
            this.paint = paint;
            spacingMult = spacingmult;
            spacingAdd = spacingadd;
        }

        public override int Height => (int)(paint.TextSize * spacingMult + spacingAdd);

        public override void Draw(Canvas canvas) => canvas.DrawText(source, 0, paint.TextSize, paint);
    }

    public interface ISpanned : Java.Lang.ICharSequence { }

    public interface IEditable : ISpanned { }

    [Flags]
    public enum SpanTypes
    {
        ExclusiveExclusive = 33
    }

    public class SpannableStringBuilder : Java.Lang.Object, ISpanned
    {
        private readonly System.Text.StringBuilder text = new();

        public SpannableStringBuilder Append(string value)
        {
            text.Append(value);
            return this;
        }

        /// <summary>
        /// Spans are dropped in this stub, while Android keeps them on the text, so a colour span
        /// set here changes nothing.
        /// </summary>
        public void SetSpan(Java.Lang.Object what, int start, int end, SpanTypes flags) { }

        public int Length() => text.Length;

        public override string ToString() => text.ToString();
    }

    public class AfterTextChangedEventArgs : EventArgs
    {
        public AfterTextChangedEventArgs(IEditable editable) => Editable = editable;

        public IEditable Editable { get; }
    }
}

namespace Android.Text.Style
{
    public class ForegroundColorSpan : Java.Lang.Object
    {
        public ForegroundColorSpan(Color color) => ForegroundColor = color;

        public int ForegroundColor { get; }
    }
}

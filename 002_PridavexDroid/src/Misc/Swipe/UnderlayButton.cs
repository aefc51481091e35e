/*
 * Draws one colored, labeled button beneath a swiped row and remembers the rectangle and row
 * position of its last draw. SwipeHelper calls OnDraw each frame with the button's area, and
 * OnClick later tests a tap point against that area, reporting the row position to ClickListener
 * on a hit. Its dimensions come from the same resources SwipeHelper uses.
 */
using Android.Content;
using Android.Graphics;
using Android.Text;

namespace Pridavex.Droid.Misc.Swipe
{
  public class UnderlayButton
  {
    public interface IUnderlayButtonClickListener
    {
      void OnClick(UnderlayButton sender, int pos);
    }

    private readonly int _buttonWidth;
    private readonly int _buttonPadding;
    private readonly int _textSize;
    private readonly Color _color;
    private int _pos;
    private RectF _clickRegion;

    public string Text { get; set; }
    public int Tag { get; set; }
    public IUnderlayButtonClickListener ClickListener { get; set; }

    /// <summary>
    /// The color resource is resolved against the context's theme.
    /// </summary>
    public UnderlayButton(Context context, int colorRes) : this(context, new Color(AndroidX.Core.Content.Resources.ResourcesCompat.GetColor(context.Resources, colorRes, context.Theme)))
    {
    }

    public UnderlayButton(Context context, Color color)
    {
      // With no Resources, width, padding and text size stay 0.
      if (context.Resources != null)
      {
        _buttonWidth  = context.Resources.GetDimensionPixelSize(Resource.Dimension.swipe_width);
        _buttonPadding = context.Resources.GetDimensionPixelSize(Resource.Dimension.swipe_padding);
        _textSize    = context.Resources.GetDimensionPixelSize(Resource.Dimension.swipe_text);
      }

      _color = color;
    }

    public bool OnClick(float x, float y)
    {
      // Before the first OnDraw the region is null, so no tap matches.
      if (_clickRegion != null && _clickRegion.Contains(x, y))
      {
        ClickListener?.OnClick(this, _pos);
        // True tells the caller to stop testing the remaining buttons.
        return true;
      }

      return false;
    }

    public void OnDraw(Canvas c, RectF rect, int pos)
    {
      var p = new Paint {Color = _color};
      c.DrawRect(rect, p);
      var textPaint = new TextPaint();
      textPaint.TextSize = _textSize;
      textPaint.Color = Color.White;
      // The label wraps to the button width minus padding and is centered in that width.
      var textLayout = new StaticLayout(Text, textPaint, _buttonWidth - _buttonPadding, Android.Text.Layout.Alignment.AlignCenter, 1.0f, 1.0f, false);
      c.Save();

      // The label is drawn only once the revealed width exceeds the text width, so it stays hidden
      // while the button is still narrow.
      if (rect.Width() > _buttonWidth - _buttonPadding)
      {
        var r = new Rect();
        // r is an empty rectangle, so its terms are zero and the offset is half the rect height
        // minus half the text block height, centering it vertically.
        var offset = rect.Height() / 2 + r.Height() / 2f - r.Bottom - textLayout.Height / 2f;

        // Shifts right by half the spare width so the text block sits centered in the revealed
        // area.
        c.Translate(rect.Left + (rect.Width() - _buttonWidth + _buttonPadding) / 2, (rect.Top + offset));
        textLayout.Draw(c);
        c.Restore();
      }

      // Updated on every draw, so hit-testing follows the latest drawn position and row.
      _clickRegion = rect;
      _pos         = pos;
    }
  }
}

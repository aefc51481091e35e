using Android.Util;
using Android.Views;
using Android.Widget;
using Pridavex.Core.Resources.Styles;
using Pridavex.Droid.Infrastructure.Extensions;

namespace Pridavex.Droid.CustomUI
{
    /// <summary>
    /// Applies the parts of an XStyle a view can show; null colours and zero sizes leave the view as
    /// it is.
    /// </summary>
    public static class XStyleExtensions
    {
        public static void ApplyBackground(this View view, XStyle style)
        {
            if (style?.Background != null)
                view.SetBackgroundColor(style.Background.ToAndroidColor());
        }

        public static void ApplyText(this TextView view, XStyle style)
        {
            view.ApplyBackground(style);
            if (style?.Text != null)
                view.SetTextColor(style.Text.ToAndroidColor());
            if (style?.TextHint != null)
                view.SetHintTextColor(style.TextHint.ToAndroidColor());
            if (style?.Size > 0)
                view.SetTextSize(ComplexUnitType.Dip, style.Size);
        }
    }
}

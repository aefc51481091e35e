/*
 * An app-compat image view that is its own layout frame and can be built in code or inflated from
 * layout XML with attributes and a default style. Image stores the bound bitmap and shows it.
 * Style applies only the background colour of an XStyle.
 */
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Util;
using Android.Views;
using AndroidX.AppCompat.Widget;
using Pridavex.Core.Resources.Styles;

namespace Pridavex.Droid.CustomUI
{
    /// <summary>
    /// An image view whose bitmap can be bound through Image.
    /// </summary>
    public class ImageViewX : AppCompatImageView, IFrame, IStyled
    {
        private XStyle style;
        private Bitmap image;

        protected ImageViewX(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public ImageViewX(Context context) : base(context) { }

        public ImageViewX(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public ImageViewX(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }

        public View Frame => this;

        public Bitmap Image
        {
            get => image;
            set
            {
                image = value;
                // The getter returns this field, so it stays in step with the view only while the
                // bitmap is changed through this property.
                SetImageBitmap(value);
            }
        }

        public XStyle Style
        {
            get => style;
            set
            {
                style = value;
                // ApplyBackground checks both the style and its Background, so a null in either
                // keeps the current background.
                this.ApplyBackground(value);
            }
        }
    }
}

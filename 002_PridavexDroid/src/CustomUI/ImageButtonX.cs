/*
 * An app-compat image button that is its own layout frame. ButtonImage and Style each keep their
 * value in a field and push it to the view as soon as they are set.
 */
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Views;
using AndroidX.AppCompat.Widget;
using Pridavex.Core.Resources.Styles;

namespace Pridavex.Droid.CustomUI
{
    /// <summary>
    /// An image button whose bitmap can be bound through ButtonImage.
    /// </summary>
    public class ImageButtonX : AppCompatImageButton, IFrame, IStyled
    {
        private XStyle style;
        private Bitmap buttonImage;

        protected ImageButtonX(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public ImageButtonX(Context context) : base(context) { }

        public View Frame => this;

        public Bitmap ButtonImage
        {
            get => buttonImage;
            set
            {
                buttonImage = value;
                // The getter returns this field rather than what the view draws, so it matches the
                // view only while the image is changed through this property.
                SetImageBitmap(value);
            }
        }

        public XStyle Style
        {
            get => style;
            set
            {
                style = value;
                // Only the style's background colour is used, and a null style or null background
                // leaves the button unchanged.
                this.ApplyBackground(value);
            }
        }
    }
}

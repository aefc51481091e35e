/*
 * A progress bar that is its own layout frame and takes an XStyle. Only the style's background
 * colour is applied. It is built either with attributes and a default style attribute or from a
 * Java handle.
 */
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Pridavex.Core.Resources.Styles;

namespace Pridavex.Droid.CustomUI
{
    public class ProgressBarX : ProgressBar, IFrame, IStyled
    {
        private XStyle style;

        protected ProgressBarX(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public ProgressBarX(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }

        public View Frame => this;

        public XStyle Style
        {
            get => style;
            set
            {
                style = value;
                this.ApplyBackground(value);
            }
        }
    }
}

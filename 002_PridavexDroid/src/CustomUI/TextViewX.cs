/*
 * An app-compat text view that is its own layout frame and can be built in code or from layout
 * XML. Setting Style stores the XStyle and applies its background, text colour, hint colour and
 * dip text size, skipping any part left unset.
 */
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using AndroidX.AppCompat.Widget;
using Pridavex.Core.Resources.Styles;

namespace Pridavex.Droid.CustomUI
{
    public class TextViewX : AppCompatTextView, IFrame, IStyled
    {
        private XStyle style;

        protected TextViewX(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public TextViewX(Context context) : base(context) { }

        public TextViewX(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public View Frame => this;

        public XStyle Style
        {
            get => style;
            set
            {
                style = value;
                this.ApplyText(value);
            }
        }
    }
}

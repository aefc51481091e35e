/*
 * An app-compat button that serves as its own layout frame. Setting Style stores the XStyle and
 * applies its background, text colour, hint colour and text size in dips, skipping any part left
 * unset.
 */
using Android.Content;
using Android.Runtime;
using Android.Views;
using AndroidX.AppCompat.Widget;
using Pridavex.Core.Resources.Styles;

namespace Pridavex.Droid.CustomUI
{
    public class ButtonX : AppCompatButton, IFrame, IStyled
    {
        private XStyle style;

        protected ButtonX(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public ButtonX(Context context) : base(context) { }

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

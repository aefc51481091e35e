/*
 * A material text input field that serves as its own layout frame. Setting Style stores the XStyle
 * and at once applies its background, text colour, hint colour and dip text size; unset parts
 * leave the field as it is.
 */
using Android.Content;
using Android.Runtime;
using Android.Views;
using Google.Android.Material.TextField;
using Pridavex.Core.Resources.Styles;

namespace Pridavex.Droid.CustomUI.EditText
{
    public class TextInputEditTextX : TextInputEditText, IFrame, IStyled
    {
        private XStyle style;

        protected TextInputEditTextX(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public TextInputEditTextX(Context context) : base(context) { }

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

/*
 * A material floating action button that serves as its own Frame, so layout constraints can place
 * it like the other custom views. It takes no XStyle.
 */
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Google.Android.Material.FloatingActionButton;

namespace Pridavex.Droid.CustomUI
{
    public class FloatingActionButtonX : FloatingActionButton, IFrame
    {
        protected FloatingActionButtonX(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public FloatingActionButtonX(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public View Frame => this;
    }
}

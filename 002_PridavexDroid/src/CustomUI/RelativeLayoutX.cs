/*
 * A relative layout that owns an MvvmCross binding context, so views added to it can be bound to a
 * view model given through DataContext. Every constructor except the Java-handle one leaves
 * BindingContext non-null. The code-only constructors use the supplied context or a fresh empty
 * one, and the XML constructors always create a fresh one. Style applies only the background
 * colour of an XStyle.
 */
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using Pridavex.Core.Resources.Styles;

namespace Pridavex.Droid.CustomUI
{
    /// <summary>
    /// A relative layout with its own binding context, so a child view model can be bound to it
    /// through DataContext.
    /// </summary>
    public class RelativeLayoutX : RelativeLayout, IFrame, IStyled, IMvxBindingContextOwner
    {
        private XStyle style;

        /// <summary>
        /// When the layout is re-created from a Java handle, BindingContext stays null until
        /// something assigns it.
        /// </summary>
        protected RelativeLayoutX(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        /// <summary>
        /// The cast selects the binding-context overload; a bare null would be ambiguous with the
        /// attribute-set constructor.
        /// </summary>
        public RelativeLayoutX(Context context) : this(context, (MvxAndroidBindingContext)null) { }

        public RelativeLayoutX(Context context, MvxAndroidBindingContext bindingContext) : base(context)
        {
            // A null argument gets an empty context with no data context yet, so DataContext can
            // be read and written right away.
            BindingContext = bindingContext ?? new MvxAndroidBindingContext(context, null);
        }

        public RelativeLayoutX(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            BindingContext = new MvxAndroidBindingContext(context, null);
        }

        public RelativeLayoutX(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
            BindingContext = new MvxAndroidBindingContext(context, null);
        }

        public RelativeLayoutX(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
        {
            BindingContext = new MvxAndroidBindingContext(context, null);
        }

        public View Frame => this;

        public IMvxBindingContext BindingContext { get; set; }

        public object DataContext
        {
            // Both reads and writes go through BindingContext, so they throw if it is null.
            get => BindingContext.DataContext;
            set => BindingContext.DataContext = value;
        }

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

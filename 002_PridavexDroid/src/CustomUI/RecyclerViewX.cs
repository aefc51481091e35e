using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using AndroidX.RecyclerView.Widget;
using MvvmCross.Base;
using MvvmCross.DroidX.RecyclerView;

namespace Pridavex.Droid.CustomUI
{
    /// <summary>
    /// A bindable recycler view that reports when the scroll direction changes.
    /// </summary>
    public class RecyclerViewX : MvxRecyclerView, IFrame
    {
        protected RecyclerViewX(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public RecyclerViewX(Context context) : this(context, null) { }

        public RecyclerViewX(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            AddOnScrollListener(ScrollListener);
        }

        public View Frame => this;

        public DirectionScrollListener ScrollListener { get; } = new DirectionScrollListener();

        public class DirectionScrollListener : RecyclerView.OnScrollListener
        {
            private ScrollDirection direction;

            public event EventHandler<MvxValueEventArgs<ScrollDirection>> OnScrollDirectionChanged;

            /// <summary>
            /// Content moving up (dy &gt; 0) scrolls down, and the other way round; no vertical
            /// move keeps the last direction.
            /// </summary>
            public override void OnScrolled(RecyclerView recyclerView, int dx, int dy)
            {
                var newDirection = dy > 0 ? ScrollDirection.Down : dy < 0 ? ScrollDirection.Up : direction;
                if (newDirection == direction)
                    return;

                direction = newDirection;
                OnScrollDirectionChanged?.Invoke(this, new MvxValueEventArgs<ScrollDirection>(direction));
            }
        }
    }
}

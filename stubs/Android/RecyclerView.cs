// Stand-in for AndroidX RecyclerView (rows created and bound per item; ItemTouchHelper driven by the device) and SwipeRefreshLayout.
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.StandIn;
using Android.Util;
using Android.Views;

namespace AndroidX.RecyclerView.Widget
{
    public class RecyclerView : ViewGroup
    {
        private readonly List<ViewHolder> holders = new();
        private readonly List<ItemDecoration> decorations = new();
        private readonly List<OnScrollListener> scrollListeners = new();
        private readonly RowObserver observer;
        private Adapter adapter;
        private LayoutManager layoutManager;

        public RecyclerView(Context context, IAttributeSet attrs) : this(context, attrs, 0) { }

        public RecyclerView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) => observer = new RowObserver(this);

        protected RecyclerView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) => observer = new RowObserver(this);

        internal List<ItemTouchHelper> TouchHelpers { get; } = new();

        public bool HasFixedSize { get; set; }

        public Adapter GetAdapter() => adapter;

        /// <summary>
        /// Rows are created and bound for every item at once.
        /// </summary>
        public void SetAdapter(Adapter newAdapter)
        {
            adapter?.UnregisterAdapterDataObserver(observer);
            while (holders.Count > 0)
                RemoveRow(holders.Count - 1);
            adapter = newAdapter;
            adapter?.RegisterAdapterDataObserver(observer);
            Rebuild();
        }

        /// <summary>
        /// The layout manager is only stored; LayoutChildren never consults it.
        /// </summary>
        public void SetLayoutManager(LayoutManager layout) => layoutManager = layout;

        /// <summary>
        /// Decorations are only kept: none is drawn and none adds offsets around rows, unlike
        /// AndroidX.
        /// </summary>
        public void AddItemDecoration(ItemDecoration decor) => decorations.Add(decor);

        /// <summary>
        /// Listeners are kept but OnScrolled is never raised, since this list does not scroll.
        /// </summary>
        public void AddOnScrollListener(OnScrollListener listener) => scrollListeners.Add(listener);

        /// <summary>
        /// Every item has a row here, so any position from 0 to the item count less one gives its
        /// holder, where AndroidX gives null for a row that is not laid out.
        /// </summary>
        public ViewHolder FindViewHolderForAdapterPosition(int position) => position >= 0 && position < holders.Count ? holders[position] : null;

        public ViewHolder GetChildViewHolder(View child) => holders.FirstOrDefault(h => h.ItemView == child);

        internal int PositionOf(ViewHolder holder) => holders.IndexOf(holder);

        public override bool OnTouchEvent(MotionEvent e) => true;

        /// <summary>
        /// Rows are not measured: each takes the list's width and its own layout height, or 56 dp
        /// when that is not positive, and they stack top down with no scrolling, where AndroidX
        /// measures rows and places them through the layout manager.
        /// </summary>
        internal override void LayoutChildren()
        {
            var width = Width > 0 ? Width : Phone.ScreenWidth;
            var y = 0;
            foreach (var holder in holders)
            {
                var lp = holder.ItemView.LayoutParameters;
                var height = lp?.Height > 0 ? lp.Height : (int)(56 * Phone.Density);
                holder.ItemView.Layout(0, y, width, y + height);
                y += height;
            }
        }

        private void Rebuild()
        {
            var count = adapter?.ItemCount ?? 0;
            while (holders.Count > count)
                RemoveRow(holders.Count - 1);
            for (int i = 0; i < count; i++)
            {
                var type = adapter.GetItemViewType(i);
                if (i < holders.Count && holders[i].ItemViewType != type)
                    RemoveRow(i);
                if (i >= holders.Count || holders[i].ItemViewType != type)
                    CreateRow(i, type);
            }
            for (int i = 0; i < count; i++)
                Bind(i);
            LayoutChildren();
        }

        private void CreateRow(int position, int type)
        {
            var holder = adapter.OnCreateViewHolder(this, type);
            holder.ItemViewType = type;
            holder.Owner = this;
            holders.Insert(position, holder);
            AddView(holder.ItemView, position);
            adapter.OnViewAttachedToWindow(holder);
        }

        private void RemoveRow(int position)
        {
            var holder = holders[position];
            holders.RemoveAt(position);
            adapter?.OnViewDetachedFromWindow(holder);
            adapter?.OnViewRecycled(holder);
            RemoveView(holder.ItemView);
            holder.Owner = null;
        }

        private void Bind(int position)
        {
            var holder = holders[position];
            holder.SwipeCanvas.Clear();
            if (holder.SwipedBy != null)
            {
                var callback = holder.SwipedBy;
                holder.SwipedBy = null;
                callback.ClearView(this, holder);
            }
            adapter.OnBindViewHolder(holder, position);
        }

        /// <summary>
        /// A change is applied at once on the main thread, or posted there from another thread,
        /// with no item animations, where AndroidX applies adapter changes on its next layout pass.
        /// </summary>
        private void Apply(Action change) => Phone.RunOrPost(() =>
        {
            change();
            LayoutChildren();
        });

        private sealed class RowObserver : AdapterDataObserver
        {
            private readonly RecyclerView owner;

            public RowObserver(RecyclerView owner) => this.owner = owner;

            public override void OnChanged() => owner.Apply(owner.Rebuild);

            public override void OnItemRangeChanged(int positionStart, int itemCount) => owner.Apply(() =>
            {
                for (int i = positionStart; i < positionStart + itemCount && i < owner.holders.Count; i++)
                    owner.Bind(i);
            });

            public override void OnItemRangeInserted(int positionStart, int itemCount) => owner.Apply(() =>
            {
                for (int i = positionStart; i < positionStart + itemCount; i++)
                    owner.CreateRow(i, owner.adapter.GetItemViewType(i));
                for (int i = positionStart; i < positionStart + itemCount; i++)
                    owner.Bind(i);
            });

            public override void OnItemRangeRemoved(int positionStart, int itemCount) => owner.Apply(() =>
            {
                for (int i = 0; i < itemCount && positionStart < owner.holders.Count; i++)
                    owner.RemoveRow(positionStart);
            });

            public override void OnItemRangeMoved(int fromPosition, int toPosition, int itemCount) => owner.Apply(() =>
            {
                var holder = owner.holders[fromPosition];
                owner.holders.RemoveAt(fromPosition);
                owner.holders.Insert(toPosition, holder);
                owner.RemoveView(holder.ItemView);
                owner.AddView(holder.ItemView, toPosition);
            });
        }

        public abstract class ViewHolder : Java.Lang.Object
        {
            protected ViewHolder(View itemView) => ItemView = itemView;

            protected ViewHolder(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

            public View ItemView { get; }

            internal RecyclerView Owner { get; set; }

            internal ItemTouchHelper.Callback SwipedBy { get; set; }

            /// <summary>
            /// What the swipe drew under this row (its underlay buttons), in the list's coordinates.
            /// Cleared when the row is bound again.
            /// </summary>
            public Canvas SwipeCanvas { get; } = new();

            public int AdapterPosition => Owner?.PositionOf(this) ?? -1;

            public int ItemViewType { get; internal set; }
        }

        public abstract class Adapter : Java.Lang.Object
        {
            private readonly List<AdapterDataObserver> observers = new();

            protected Adapter() { }

            public abstract int ItemCount { get; }

            public abstract ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType);

            public abstract void OnBindViewHolder(ViewHolder holder, int position);

            public virtual int GetItemViewType(int position) => 0;

            public virtual void OnViewAttachedToWindow(Java.Lang.Object holder) { }

            public virtual void OnViewDetachedFromWindow(Java.Lang.Object holder) { }

            public virtual void OnViewRecycled(Java.Lang.Object holder) { }

            public void RegisterAdapterDataObserver(AdapterDataObserver observer)
            {
                lock (observers)
                    observers.Add(observer);
            }

            public void UnregisterAdapterDataObserver(AdapterDataObserver observer)
            {
                lock (observers)
                    observers.Remove(observer);
            }

            public void NotifyDataSetChanged() => Notify(o => o.OnChanged());
            public void NotifyItemChanged(int position) => Notify(o => o.OnItemRangeChanged(position, 1));
            public void NotifyItemRangeChanged(int positionStart, int itemCount) => Notify(o => o.OnItemRangeChanged(positionStart, itemCount));
            public void NotifyItemRangeInserted(int positionStart, int itemCount) => Notify(o => o.OnItemRangeInserted(positionStart, itemCount));
            public void NotifyItemRangeRemoved(int positionStart, int itemCount) => Notify(o => o.OnItemRangeRemoved(positionStart, itemCount));
            public void NotifyItemMoved(int fromPosition, int toPosition) => Notify(o => o.OnItemRangeMoved(fromPosition, toPosition, 1));

            private void Notify(Action<AdapterDataObserver> call)
            {
                AdapterDataObserver[] all;
                lock (observers)
                    all = observers.ToArray();
                foreach (var observer in all)
                    call(observer);
            }
        }

        public abstract class AdapterDataObserver : Java.Lang.Object
        {
            public virtual void OnChanged() { }
            public virtual void OnItemRangeChanged(int positionStart, int itemCount) { }
            public virtual void OnItemRangeInserted(int positionStart, int itemCount) { }
            public virtual void OnItemRangeRemoved(int positionStart, int itemCount) { }
            public virtual void OnItemRangeMoved(int fromPosition, int toPosition, int itemCount) { }
        }

        public abstract class LayoutManager : Java.Lang.Object { }

        public abstract class ItemDecoration : Java.Lang.Object { }

        public abstract class OnScrollListener : Java.Lang.Object
        {
            public virtual void OnScrolled(RecyclerView recyclerView, int dx, int dy) { }
        }
    }

    public class LinearLayoutManager : RecyclerView.LayoutManager
    {
        public const int Vertical = 1;

        public LinearLayoutManager(Context context) : this(context, Vertical, false) { }

        /// <summary>
        /// Only the orientation is kept; reverseLayout is ignored, so rows are never laid out in
        /// reverse as AndroidX would lay them out.
        /// </summary>
        public LinearLayoutManager(Context context, int orientation, bool reverseLayout) => Orientation = orientation;

        public int Orientation { get; set; }
    }

    public class DividerItemDecoration : RecyclerView.ItemDecoration
    {
        /// <summary>
        /// This decoration draws no divider.
        /// </summary>
        public DividerItemDecoration(Context context, int orientation) => Orientation = orientation;

        public int Orientation { get; }
    }

    public interface IItemTouchUIUtil
    {
        void ClearView(View view);
        void OnDraw(Canvas c, RecyclerView recyclerView, View view, float dX, float dY, int actionState, bool isCurrentlyActive);
        void OnDrawOver(Canvas c, RecyclerView recyclerView, View view, float dX, float dY, int actionState, bool isCurrentlyActive);
        void OnSelected(View view);
    }

    /// <summary>
    /// Runs its callback when the device swipes a row (Swipe) or drags one (StartDrag, then DragTo).
    /// </summary>
    public class ItemTouchHelper : RecyclerView.ItemDecoration
    {
        public const int Up = 1;
        public const int Down = 2;
        public const int Left = 4;
        public const int Start = 16;
        public const int ActionStateIdle = 0;
        public const int ActionStateSwipe = 1;
        public const int ActionStateDrag = 2;

        private readonly Callback callback;
        private RecyclerView recyclerView;
        private RecyclerView.ViewHolder dragging;

        public ItemTouchHelper(Callback callback) => this.callback = callback;

        public bool IsDragging => dragging != null;

        /// <summary>
        /// Attaching only records the helper on the list; no touch listener or decoration is added,
        /// so swipes and drags come only from Swipe, LongPressDrag and DragTo.
        /// </summary>
        public void AttachToRecyclerView(RecyclerView recyclerView)
        {
            this.recyclerView?.TouchHelpers.Remove(this);
            this.recyclerView = recyclerView;
            recyclerView?.TouchHelpers.Add(this);
        }

        public void StartDrag(RecyclerView.ViewHolder viewHolder)
        {
            if (DragDirections(viewHolder) == 0 || viewHolder.AdapterPosition < 0)
                return;
            dragging = viewHolder;
            callback.OnSelectedChanged(viewHolder, ActionStateDrag);
        }

        /// <summary>
        /// Swipes the row at the position fully in the direction: its underlay is drawn into the row's
        /// SwipeCanvas, then the callback's OnSwiped runs. False when this helper does not swipe that way.
        /// </summary>
        public bool Swipe(int position, int direction = Left)
        {
            var holder = recyclerView?.FindViewHolderForAdapterPosition(position);
            if (holder == null || !callback.IsItemViewSwipeEnabled || (SwipeDirections(holder) & direction) == 0)
                return false;
            var width = holder.ItemView.Width;
            // The swipe always goes the full row width in one step, with no animation, so
            // GetSwipeThreshold and the velocity values are never read.
            var dX = (direction & (Left | Start)) != 0 ? -width : width;
            callback.OnSelectedChanged(holder, ActionStateSwipe);
            holder.SwipeCanvas.Clear();
            callback.OnChildDraw(holder.SwipeCanvas, recyclerView, holder, dX, 0, ActionStateSwipe, true);
            callback.OnChildDrawOver(holder.SwipeCanvas, recyclerView, holder, dX, 0, ActionStateSwipe, true);
            holder.SwipedBy = callback;
            callback.OnSwiped(holder, direction);
            callback.OnSelectedChanged(null, ActionStateIdle);
            return true;
        }

        /// <summary>
        /// Starts a long-press drag when the callback allows one; false otherwise.
        /// </summary>
        public bool LongPressDrag(int position)
        {
            var holder = recyclerView?.FindViewHolderForAdapterPosition(position);
            if (holder == null || !callback.IsLongPressDragEnabled)
                return false;
            StartDrag(holder);
            return IsDragging;
        }

        /// <summary>
        /// Moves the dragged row one place at a time towards the position while the callback accepts the
        /// move, then drops it. Returns the position it ended at, -1 when nothing was dragged.
        /// </summary>
        public int DragTo(int toPosition)
        {
            var holder = dragging;
            if (holder == null)
                return -1;
            while (holder.AdapterPosition >= 0 && holder.AdapterPosition != toPosition)
            {
                var from = holder.AdapterPosition;
                var target = recyclerView.FindViewHolderForAdapterPosition(from < toPosition ? from + 1 : from - 1);
                if (target == null || !callback.OnMove(recyclerView, holder, target) || holder.AdapterPosition == from)
                    break;
            }
            dragging = null;
            callback.OnSelectedChanged(null, ActionStateIdle);
            callback.ClearView(recyclerView, holder);
            return holder.AdapterPosition;
        }

        /// <summary>
        /// The flags are read as given, without AndroidX's turning of Start into Left for a
        /// left-to-right layout, so a callback that allows only Start does not swipe when Left is
        /// asked.
        /// </summary>
        private int SwipeDirections(RecyclerView.ViewHolder holder) => (callback.GetMovementFlags(recyclerView, holder) >> 8) & 0xFF;

        private int DragDirections(RecyclerView.ViewHolder holder) => (callback.GetMovementFlags(recyclerView, holder) >> 16) & 0xFF;

        public abstract class Callback : Java.Lang.Object
        {
            public static IItemTouchUIUtil DefaultUIUtil { get; } = new TranslationUIUtil();

            public virtual bool IsItemViewSwipeEnabled => true;

            public virtual bool IsLongPressDragEnabled => true;

            public static int MakeMovementFlags(int dragFlags, int swipeFlags) => (swipeFlags | dragFlags) | swipeFlags << 8 | dragFlags << 16;

            public abstract int GetMovementFlags(RecyclerView recyclerView, RecyclerView.ViewHolder viewHolder);

            public abstract bool OnMove(RecyclerView recyclerView, RecyclerView.ViewHolder viewHolder, RecyclerView.ViewHolder target);

            public abstract void OnSwiped(RecyclerView.ViewHolder viewHolder, int direction);

            public virtual float GetSwipeThreshold(RecyclerView.ViewHolder viewHolder) => 0.5f;

            public virtual float GetSwipeEscapeVelocity(float defaultValue) => defaultValue;

            public virtual float GetSwipeVelocityThreshold(float defaultValue) => defaultValue;

            public virtual void OnSelectedChanged(RecyclerView.ViewHolder viewHolder, int actionState)
            {
                if (viewHolder != null)
                    DefaultUIUtil.OnSelected(viewHolder.ItemView);
            }

            public virtual void OnChildDraw(Canvas c, RecyclerView recyclerView, RecyclerView.ViewHolder viewHolder, float dX, float dY, int actionState, bool isCurrentlyActive)
                => DefaultUIUtil.OnDraw(c, recyclerView, viewHolder.ItemView, dX, dY, actionState, isCurrentlyActive);

            public virtual void OnChildDrawOver(Canvas c, RecyclerView recyclerView, RecyclerView.ViewHolder viewHolder, float dX, float dY, int actionState, bool isCurrentlyActive)
                => DefaultUIUtil.OnDrawOver(c, recyclerView, viewHolder.ItemView, dX, dY, actionState, isCurrentlyActive);

            public virtual void ClearView(RecyclerView recyclerView, RecyclerView.ViewHolder viewHolder) => DefaultUIUtil.ClearView(viewHolder.ItemView);

            private sealed class TranslationUIUtil : IItemTouchUIUtil
            {
                public void ClearView(View view)
                {
                    view.TranslationX = 0;
                    view.TranslationY = 0;
                }

                public void OnDraw(Canvas c, RecyclerView recyclerView, View view, float dX, float dY, int actionState, bool isCurrentlyActive)
                {
                    view.TranslationX = dX;
                    view.TranslationY = dY;
                }

                public void OnDrawOver(Canvas c, RecyclerView recyclerView, View view, float dX, float dY, int actionState, bool isCurrentlyActive) { }

                public void OnSelected(View view) { }
            }
        }

        public abstract class SimpleCallback : Callback
        {
            private int dragDirs;
            private int swipeDirs;

            protected SimpleCallback(int dragDirs, int swipeDirs)
            {
                this.dragDirs = dragDirs;
                this.swipeDirs = swipeDirs;
            }

            public override int GetMovementFlags(RecyclerView recyclerView, RecyclerView.ViewHolder viewHolder)
                => MakeMovementFlags(dragDirs, swipeDirs);
        }
    }
}

namespace AndroidX.SwipeRefreshLayout.Widget
{
    public class SwipeRefreshLayout : ViewGroup
    {
        public SwipeRefreshLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public bool Refreshing { get; set; }

        public event EventHandler Refresh;

        /// <summary>
        /// What a pull-down does: the spinner shows and the Refresh handlers run.
        /// </summary>
        internal void Pull()
        {
            Refreshing = true;
            Refresh?.Invoke(this, EventArgs.Empty);
        }
    }
}

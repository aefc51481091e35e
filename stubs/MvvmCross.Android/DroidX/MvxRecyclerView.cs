// Stand-in for MvvmCross's DroidX RecyclerView: a bindable recycler view, its adapter over an items source, and bindable view holders.
using System.Collections;
using System.Collections.Specialized;
using System.Windows.Input;
using Android.Content;
using Android.Runtime;
using Android.StandIn;
using Android.Util;
using Android.Views;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Android.Binding.BindingContext;

namespace MvvmCross.DroidX.RecyclerView
{
    public interface IMvxRecyclerAdapter
    {
    }

    public class MvxRecyclerView : AndroidX.RecyclerView.Widget.RecyclerView
    {
        /// <summary>
        /// This stub's constructor ignores attrs and installs nothing, so Adapter stays null and
        /// ItemTemplateId stays 0 until code sets them. MvvmCross's view reads the item template
        /// from the layout attributes and installs an MvxRecyclerAdapter and a linear layout
        /// manager.
        /// </summary>
        public MvxRecyclerView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        protected MvxRecyclerView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        /// <summary>
        /// The row layout the adapter's default view holders are inflated from.
        /// </summary>
        public int ItemTemplateId { get; set; }

        public new IMvxRecyclerAdapter Adapter
        {
            get => GetAdapter() as IMvxRecyclerAdapter;
            set => SetAdapter((AndroidX.RecyclerView.Widget.RecyclerView.Adapter)value);
        }
    }

    /// <summary>
    /// Rows are the items of ItemsSource. Collection changes become the matching item
    /// notifications on the main thread (a change reported on another thread rebuilds all rows).
    /// A click on a row bound by OnBindViewHolder runs ItemClick with the row's item.
    /// </summary>
    public class MvxRecyclerAdapter : AndroidX.RecyclerView.Widget.RecyclerView.Adapter, IMvxRecyclerAdapter
    {
        private IEnumerable itemsSource;

        public MvxRecyclerAdapter(IMvxAndroidBindingContext bindingContext)
        {
            BindingContext = bindingContext;
        }

        protected IMvxAndroidBindingContext BindingContext { get; }

        public ICommand ItemClick { get; set; }

        public IEnumerable ItemsSource
        {
            get => itemsSource;
            set
            {
                if (ReferenceEquals(itemsSource, value))
                    return;
                if (itemsSource is INotifyCollectionChanged oldSource)
                    oldSource.CollectionChanged -= OnItemsSourceCollectionChanged;
                itemsSource = value;
                if (itemsSource is INotifyCollectionChanged newSource)
                    newSource.CollectionChanged += OnItemsSourceCollectionChanged;
                NotifyDataSetChanged();
            }
        }

        public override int ItemCount => itemsSource switch
        {
            null => 0,
            ICollection collection => collection.Count,
            _ => itemsSource.Cast<object>().Count()
        };

        public virtual object GetItem(int position) => itemsSource switch
        {
            null => null,
            IList list => position >= 0 && position < list.Count ? list[position] : null,
            _ => itemsSource.Cast<object>().ElementAtOrDefault(position)
        };

        public override AndroidX.RecyclerView.Widget.RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var itemBindingContext = new MvxAndroidBindingContext(parent.Context, BindingContext.LayoutInflaterHolder);
            return new MvxRecyclerViewHolder(InflateViewForHolder(parent, viewType, itemBindingContext), itemBindingContext);
        }

        protected virtual View InflateViewForHolder(ViewGroup parent, int viewType, IMvxAndroidBindingContext bindingContext)
            => bindingContext.BindingInflate(((MvxRecyclerView)parent).ItemTemplateId, parent, false);

        public override void OnBindViewHolder(AndroidX.RecyclerView.Widget.RecyclerView.ViewHolder holder, int position)
        {
            if (holder is not MvxRecyclerViewHolder bindable)
                return;

            bindable.DataContext = GetItem(position);
            if (bindable.ClickAdapter == null)
            {
                bindable.ClickAdapter = this;
                bindable.ItemView.Click += (sender, args) => ExecuteItemClick(bindable.DataContext);
            }
        }

        private void ExecuteItemClick(object item)
        {
            if (ItemClick?.CanExecute(item) == true)
                ItemClick.Execute(item);
        }

        private void OnItemsSourceCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Off the main thread, this stub drops the details of the change and rebuilds every
            // row. MvvmCross's adapter instead posts the matching item-range notification to the
            // main thread.
            if (!Phone.IsMainThread)
            {
                Phone.Post(NotifyDataSetChanged);
                return;
            }

            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add when e.NewStartingIndex >= 0:
                    NotifyItemRangeInserted(e.NewStartingIndex, e.NewItems.Count);
                    break;
                case NotifyCollectionChangedAction.Remove when e.OldStartingIndex >= 0:
                    NotifyItemRangeRemoved(e.OldStartingIndex, e.OldItems.Count);
                    break;
                case NotifyCollectionChangedAction.Replace when e.NewStartingIndex >= 0:
                    NotifyItemRangeChanged(e.NewStartingIndex, e.NewItems.Count);
                    break;
                case NotifyCollectionChangedAction.Move when e.OldStartingIndex >= 0 && e.NewStartingIndex >= 0 && e.NewItems.Count == 1:
                    NotifyItemMoved(e.OldStartingIndex, e.NewStartingIndex);
                    break;
                default:
                    NotifyDataSetChanged();
                    break;
            }
        }
    }

    /// <summary>
    /// A row whose DataContext is its binding context's data context.
    /// </summary>
    public class MvxRecyclerViewHolder : AndroidX.RecyclerView.Widget.RecyclerView.ViewHolder, IMvxBindingContextOwner
    {
        public MvxRecyclerViewHolder(View itemView, IMvxAndroidBindingContext context) : base(itemView)
        {
            BindingContext = context;
        }

        protected MvxRecyclerViewHolder(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
            BindingContext = new MvxAndroidBindingContext(null, null);
        }

        public IMvxBindingContext BindingContext { get; set; }

        public object DataContext
        {
            get => BindingContext.DataContext;
            set => BindingContext.DataContext = value;
        }

        internal MvxRecyclerAdapter ClickAdapter { get; set; }
    }
}

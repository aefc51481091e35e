using Android.Views;

using Pridavex.Core.ViewModels;
using Pridavex.Droid.CustomUI;

using AndroidX.RecyclerView.Widget;

using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Android.Binding.BindingContext;

using RecyclerView = AndroidX.RecyclerView.Widget.RecyclerView;

namespace Pridavex.Droid.Views.SelectAccountType
{
    /// <summary>
    /// An adapter that always creates AccountTypeView holders from the select_account_listitem
    /// template.
    /// </summary>
    public class SelectAccountTypeAdapter : MvxRecyclerAdapterX
    {
        public SelectAccountTypeAdapter(IMvxAndroidBindingContext androidBindingContext, RecyclerViewX recyclerView) : base(
            androidBindingContext)
        {
            // The item template is set on the recycler view, and InflateViewForHolder uses it.
            recyclerView.ItemTemplateId = Resource.Layout.select_account_listitem;
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var bindingContext = new MvxAndroidBindingContext(parent.Context, BindingContext.LayoutInflaterHolder);
            var viewHolder = new AccountTypeView(InflateViewForHolder(parent, viewType, bindingContext), bindingContext);
            return viewHolder;
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            // Frees the old row's icon bitmap before the holder is bound to a new item, so
            // recycled rows do not keep decoded images in memory.
            this.ClearHolder(holder);
            base.OnBindViewHolder(holder, position);
        }

        /// <summary>
        /// Only a recycled row is bound again before it is shown; a row that was just detached may
        /// come back from the view cache as it is, still drawing its bitmap.
        /// </summary>
        public override void OnViewRecycled(Java.Lang.Object holder)
        {
            this.ClearHolder(holder);
            base.OnViewRecycled(holder);
        }

        /// <summary>
        /// Does nothing for holders of other types or rows that have no image yet.
        /// </summary>
        private void ClearHolder(Java.Lang.Object holder)
        {
            (holder as AccountTypeView)?.ImageView?.Image?.Recycle();
        }
    }
}

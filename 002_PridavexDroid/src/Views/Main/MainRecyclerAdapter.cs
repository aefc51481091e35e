/*
 * Recycler adapter for the main account list. Each holder it creates is an AccountView with its
 * own binding context and the adapter's current selection, edit and delete commands. Binding gives
 * the holder its item and wires its reorder button to start a drag through the supplied listener.
 * The constructor registers the adapter on the given recycler itself.
 */
using Android.Views;
using AndroidX.RecyclerView.Widget;
using Pridavex.Core.Misc;
using Pridavex.Core.ViewModels.Main;
using Pridavex.Droid.CustomUI;
using Pridavex.Droid.Misc;
using MvvmCross.Platforms.Android.Binding.BindingContext;

namespace Pridavex.Droid.Views.Main;

public class MainRecyclerAdapter : MvxRecyclerAdapterX
{
    private readonly IOnStartDragListener onStartDragListener;

    public MainRecyclerAdapter(IMvxAndroidBindingContext androidBindingContext, IOnStartDragListener onStartDragListener, RecyclerViewX recycler)
        : base(androidBindingContext)
    {
        this.onStartDragListener = onStartDragListener;

        // Don't set the Adapter in Xml code or anywhere else.
        recycler.Adapter = this;
    }

    public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
    {
        if (holder is AccountView accountView)
        {
            // Holders that are not AccountView are left unbound.
            accountView.DataContext = this.GetItem(position);
            // A new touch listener is attached on every bind, replacing the previous one. It
            // captures the holder, not the position, so a drag starts on whichever row the holder
            // shows at that moment.
            accountView.ReorderButton.SetOnTouchListener(new TouchListenerHelper(holder, this.onStartDragListener));
        }
    }

    public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
    {
        var context = parent.Context;
        // Each row gets its own binding context that shares the adapter's inflater holder.
        var bindableItem = new MvxAndroidBindingContext(context, this.BindingContext.LayoutInflaterHolder);

        // The commands are read when the holder is created. A later change to the adapter's
        // command properties is not pushed into holders that already exist.
        return new AccountView(
            LayoutInflater.From(context).Inflate(Resource.Layout.view_main_account_item, parent, false),
            bindableItem)
        {
            SelectionCommand = SelectionChangedCommand,
            EditCommand = EditCommand,
            DeleteCommand = DeleteCommand
        };
    }
}

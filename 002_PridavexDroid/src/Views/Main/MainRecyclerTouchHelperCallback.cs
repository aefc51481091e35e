/*
 * Configures ItemTouchHelper for the main list so that items can only be dragged up or down, and
 * hands each move to a listener as a pair of adapter positions. Long-press drag stays off until
 * SetIsLongPressDragEnabled turns it on. Until then, a drag starts only when code calls StartDrag.
 * Selection, drawing and clearing are handed to DefaultUIUtil for the holder's item view, and only
 * for MvxRecyclerViewHolder instances.
 */
using AndroidX.RecyclerView.Widget;
using Pridavex.Core.ViewModels;

namespace Pridavex.Droid.Views.Main;

public class MainRecyclerTouchHelperCallback
    : ItemTouchHelper.SimpleCallback

{
    private readonly IItemTouchActionsListener listener;
    /// <summary>
    /// Starts false, so a long press does nothing until the owner enables it.
    /// </summary>
    private bool isLongPressEnabled = false;

    public override bool IsLongPressDragEnabled => this.isLongPressEnabled;
    public override bool IsItemViewSwipeEnabled => true;

    /// <summary>
    /// Drag directions are Up and Down. Swipe directions are 0, so this callback reports no swipe
    /// movement to ItemTouchHelper.
    /// </summary>
    public MainRecyclerTouchHelperCallback(IItemTouchActionsListener listener)
        : base(ItemTouchHelper.Up | ItemTouchHelper.Down, 0)
    {
        this.listener = listener;
    }

    public void SetIsLongPressDragEnabled(bool enabled)
    {
        this.isLongPressEnabled = enabled;
    }

    public override bool OnMove(RecyclerView recyclerView, RecyclerView.ViewHolder viewHolder, RecyclerView.ViewHolder target)
    {
        // Rows of different view types never swap. Returning false tells ItemTouchHelper the move
        // did not happen.
        if (viewHolder.ItemViewType != target.ItemViewType)
            return false;
        
        // The listener's result decides whether the move counts. AdapterPosition is -1 when a
        // holder has no current adapter position, and the listener receives that value unchanged.
        return this.listener.OnItemMove(viewHolder.AdapterPosition, target.AdapterPosition);
    }

    public override void OnSelectedChanged(RecyclerView.ViewHolder viewHolder, int actionState)
    {
        // Holders of other types get no lift effect on selection.
        if (viewHolder is MvvmCross.DroidX.RecyclerView.MvxRecyclerViewHolder uIComponent)
            ItemTouchHelper.Callback.DefaultUIUtil.OnSelected(uIComponent.ItemView);
    }

    public override void OnChildDrawOver(Android.Graphics.Canvas c, RecyclerView recyclerView, RecyclerView.ViewHolder viewHolder, float dX, float dY, int actionState, bool isCurrentlyActive)
    {
        if (viewHolder is MvvmCross.DroidX.RecyclerView.MvxRecyclerViewHolder uIComponent)
            ItemTouchHelper.Callback.DefaultUIUtil.OnDrawOver(c, recyclerView, uIComponent.ItemView, dX, dY, actionState, isCurrentlyActive);
    }

    public override void ClearView(RecyclerView recyclerView, RecyclerView.ViewHolder viewHolder)
    {
        if (viewHolder is MvvmCross.DroidX.RecyclerView.MvxRecyclerViewHolder uIComponent)
            ItemTouchHelper.Callback.DefaultUIUtil.ClearView(uIComponent.ItemView);
    }

    public override void OnChildDraw(Android.Graphics.Canvas c, RecyclerView recyclerView, RecyclerView.ViewHolder viewHolder, float dX, float dY, int actionState, bool isCurrentlyActive)
    {
        if (viewHolder is MvvmCross.DroidX.RecyclerView.MvxRecyclerViewHolder uIComponent)
            ItemTouchHelper.Callback.DefaultUIUtil.OnDraw(c, recyclerView, uIComponent.ItemView, dX, dY, actionState, isCurrentlyActive);
    }

    /// <summary>
    /// Left empty; with no swipe directions set, this is not expected to be reached.
    /// </summary>
    public override void OnSwiped(RecyclerView.ViewHolder viewHolder, int direction)
    {
    }
}

/*
 * Starts a drag of its row through the drag listener as soon as a finger touches down on the view
 * it is attached to. It returns false so the touch is not consumed and the view's other touch
 * handling still runs.
 */
using Android.Views;
using AndroidX.RecyclerView.Widget;

namespace Pridavex.Droid.Views.Main;

public class TouchListenerHelper
    : Java.Lang.Object
    , View.IOnTouchListener
{
    private readonly RecyclerView.ViewHolder itemHolder;
    private readonly IOnStartDragListener dragStartListener;

    public TouchListenerHelper(RecyclerView.ViewHolder holder, IOnStartDragListener dragStartListener)
    {
        this.itemHolder = holder;
        this.dragStartListener = dragStartListener;
    }

    public bool OnTouch(View v, MotionEvent e)
    {
        if (e.Action == MotionEventActions.Down)
            this.dragStartListener.OnStartDrag(this.itemHolder);
        return false;
    }
}

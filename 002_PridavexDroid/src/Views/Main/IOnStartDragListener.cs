/*
 * Callback that receives the RecyclerView view holder when a drag starts.
 */
using AndroidX.RecyclerView.Widget;

namespace Pridavex.Droid.Views.Main {
    public interface IOnStartDragListener {
        void OnStartDrag(RecyclerView.ViewHolder viewHolder);
    }
}

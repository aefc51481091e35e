/*
 * Receives list item move and remove notifications, identified by position indexes.
 */
namespace Pridavex.Core.ViewModels
{
    public interface IItemTouchActionsListener
    {
        bool OnItemMove(int fromPosition, int toPosition);

        void OnItemRemove(int position);
    }
}

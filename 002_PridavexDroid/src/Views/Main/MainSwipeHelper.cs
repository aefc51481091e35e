/*
 * Adds Delete and Edit underlay buttons to every row and handles their clicks itself. A click maps
 * the button's tag back to a SwipeButtonSet, then asks the owner for the matching command through
 * GetCommandFunc and for the row's item through GetItemFunc. It runs the command only if it allows
 * that item, and refreshes the row before and after.
 */
using Android.Content;
using AndroidX.RecyclerView.Widget;
using Pridavex.Core.ViewModels.Main;
using Pridavex.Core.Resources.Styles;
using Pridavex.Droid.Infrastructure.Extensions;
using Pridavex.Droid.Misc.Swipe;
using Lang = Pridavex.Core.Resources.Lang;
using MvvmCross.Commands;

namespace Pridavex.Droid.Views.Main;

internal class MainSwipeHelper
    : SwipeHelper, UnderlayButton.IUnderlayButtonClickListener
{
    public MainSwipeHelper(Context context, RecyclerView recyclerView) : base(context, recyclerView)
    {
    }

    /// <summary>
    /// Flag values double as button tags. None means no command.
    /// </summary>
    [Flags]
    public enum SwipeButtonSet { None = 0, Edit = 1, Delete = 2 }

    /// <summary>
    /// Each button's Tag stores its enum value as an int so OnClick can recover which action was
    /// pressed.
    /// </summary>
    protected override void InstantiateUnderlayButton(RecyclerView.ViewHolder viewHolder, List<UnderlayButton> underlayButtons)
    {
        underlayButtons.Add(new UnderlayButton(
            this.Context,
            ColorGuide.Delete.ToAndroidColor())
        {
            Tag = (int)SwipeButtonSet.Delete,
            Text = Lang.Delete,
            ClickListener = this
        });

        underlayButtons.Add(new UnderlayButton(
            this.Context,
            ColorGuide.Warning.ToAndroidColor())
        {
            Tag = (int)SwipeButtonSet.Edit,
            Text = Lang.Edit,
            ClickListener = this
        });
    }

    /// <summary>
    /// Must be set by the owner. If it is unset or returns null, a click only refreshes the row.
    /// </summary>
    public Func<SwipeButtonSet, IMvxAsyncCommand<MainListItem>> GetCommandFunc { get; set; }
    public Func<int, MainListItem> GetItemFunc { get; set; }
    /// <summary>
    /// The row is redrawn before the command runs. The second refresh happens after ExecuteAsync
    /// finishes, or immediately when nothing runs.
    /// </summary>
    public async void OnClick(UnderlayButton btn, int pos)
    {
        this.ParentRecyclerView.GetAdapter().NotifyItemChanged(pos);
        SwipeButtonSet btnType = (SwipeButtonSet)btn.Tag;

        IMvxAsyncCommand<MainListItem> command = this.GetCommandFunc?.Invoke(btnType);
        MainListItem item = this.GetItemFunc?.Invoke(pos);
        // Skips quietly when the command or item is missing, or when CanExecute rejects the item.
        if (command != null && item != null && command.CanExecute(item))
            await command.ExecuteAsync(item);
        
        this.ParentRecyclerView.GetAdapter().NotifyItemChanged(pos);
    }
}

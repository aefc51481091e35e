/*
 * Fragment for the main account list. OnCreateView builds the recycler, its adapter and an
 * ItemTouchHelper whose moves go to the view model, and binds the refresh state to vm.IsLoading.
 * OnViewCreated adds the swipe helper, which looks up items and commands in the view model when a
 * button is clicked. OnBindViewModel wires the adapter's commands and items and the edit and
 * reorder flags; their setters refresh the menu and toggle long-press drag. Scroll and property
 * handlers are live only between OnStart and OnStop. Edit mode turns swiping off.
 */
using System.ComponentModel;
using Android.OS;
using Android.Runtime;
using Android.Views;
using AndroidX.RecyclerView.Widget;
using AndroidX.SwipeRefreshLayout.Widget;
using Pridavex.Core.Diagnostics;
using Pridavex.Core.Enums;
using Pridavex.Core.Helpers;
using Pridavex.Core.Misc;
using Pridavex.Core.ViewModels;
using Pridavex.Core.ViewModels.Main;
using Pridavex.Droid.CustomUI;
using Pridavex.Droid.Infrastructure.Extensions;
using Pridavex.Droid.Misc;
using Pridavex.Views;
using Microsoft.Extensions.Logging;
using MvvmCross.Base;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Commands;
using Lang = Pridavex.Core.Resources.Lang;

namespace Pridavex.Droid.Views.Main;

[MvxFragmentPresentationAttributeX(typeof(RootNavigationViewModel), Resource.Id.content_frame)]
public class MainView
    : BaseFragment<MainViewModel>
    , IOnStartDragListener
{
    private static readonly ILogger Log = CoreLoggerFactory.Default.CreateLogger<MainView>();
    
    private RecyclerViewX tableView;
    private MainRecyclerAdapter tableViewSource;
    private ItemTouchHelper itemTouchHelper;
    /// <summary>
    /// Set through bindings to the view model, not by the view itself.
    /// </summary>
    private bool isEditModeEnabled;
    private bool isReorderEnabled;
    private RelativeLayoutX root;
    private MainRecyclerTouchHelperCallback touchHelperCallback;
    private bool isRefreshing;
    private MainSwipeHelper mainSwipeHelper;

    public MainView() : base()
    {
        this.MenuId = Resource.Menu.actionbar;
        this.FragmentLayoutId = Resource.Layout.view_main;
        this.ShowHomeButton = false;
    }

    private MvvmCross.DroidX.MvxSwipeRefreshLayout mvxSwipeRefreshLayout;
    public FloatingActionButtonX AddAccountButton { get; private set; }

    public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
    {
        Log.LogDebug("OnCreateView");
        // The base class supplies the view. The lookups below expect it to contain rvMainList,
        // button_add_account and swiperefresh.
        var view = base.OnCreateView(inflater, container, savedInstanceState);
        Log.LogDebug("OnCreateView - base");

        var layoutManager = new LinearLayoutManager(this.Context);
        // The divider follows the layout manager's orientation, which is vertical by default for
        // LinearLayoutManager.
        var dividerItemDecoration = new DividerItemDecoration(this.Context, layoutManager.Orientation);
        this.tableView = view.FindViewById<RecyclerViewX>(Resource.Id.rvMainList);
        this.tableView.SetBackgroundColor(Core.Resources.Styles.ColorGuide.GrayLight.ToAndroidColor());
        this.tableView.SetLayoutManager(layoutManager);
        this.tableView.AddItemDecoration(dividerItemDecoration);

        // This call automatically sets the adapter on this RecylcerView.  
        // Don't set the Adapter in Xml or anywhere else.
        // If you need access to the Adapter, use tableView.Adapter to cast and access Adapter specific members.
        this.tableViewSource = new MainRecyclerAdapter((MvvmCross.Platforms.Android.Binding.BindingContext.IMvxAndroidBindingContext)this.BindingContext, this, tableView);

        // Tells RecyclerView that item changes do not alter its own size, so it can skip relayout
        // of itself.
        this.tableView.HasFixedSize = true;
        // The view model is the move listener, so a drag ends up in its OnItemMove. ViewModel must
        // therefore already be set here.
        this.touchHelperCallback = new MainRecyclerTouchHelperCallback(this.ViewModel);
        this.itemTouchHelper = new ItemTouchHelper(this.touchHelperCallback);
        this.itemTouchHelper.AttachToRecyclerView(tableView);
        this.AddAccountButton = view.FindViewById<FloatingActionButtonX>(Resource.Id.button_add_account);

        this.mvxSwipeRefreshLayout = view.FindViewById<MvvmCross.DroidX.MvxSwipeRefreshLayout>(Resource.Id.swiperefresh);
        Log.LogDebug("OnCreateView - bind");
        // Binds the view's IsRefreshing to vm.IsLoading. This comes after the refresh layout
        // lookup because the setter uses that field.
        this.CreateBinding(this)
            .For(x => x.IsRefreshing).To((MainViewModel vm) => vm.IsLoading).Apply();
        Log.LogDebug("OnCreateView - binded");

        return view;
    }

    public override void OnViewCreated(View view, Bundle savedInstanceState)
    {
        Log.LogDebug("OnViewCreated");
        base.OnViewCreated(view, savedInstanceState);
        Log.LogDebug("OnViewCreated - base");

        // Both lambdas read ViewModel only when a button is clicked. A null Source yields a null
        // item, so nothing runs. A position past the end makes ElementAt throw.
        this.mainSwipeHelper = new MainSwipeHelper(this.Context, tableView)
        {    
            GetItemFunc = pos => this.ViewModel.Source?.ElementAt(pos),
            GetCommandFunc = (btnType) =>
            {
                // The view model's edit and delete commands must be MvxAsyncCommand<MainListItem>,
                // or these casts throw.
                switch (btnType)
                {
                    case MainSwipeHelper.SwipeButtonSet.Edit:
                        return (MvxAsyncCommand<MainListItem>)this.ViewModel.ItemEditCommand;
                    case MainSwipeHelper.SwipeButtonSet.Delete:
                        return (MvxAsyncCommand<MainListItem>)this.ViewModel.ItemDeleteCommand;
                    default:
                        // None, or any other value, returns null, so the click runs no command.
                        return default;
                }   
            }
        };
    }

    public bool IsRefreshing
    {
        get => this.isRefreshing;
        set
        {
            // Every value is acted on, including false, which always calls HideLoading.
            this.isRefreshing = value;
            if (isRefreshing)
            {
                // While loading, the pull-to-refresh spinner is stopped and a loading prompt is
                // shown instead, so only one indicator is visible.
                this.mvxSwipeRefreshLayout.Refreshing = false;
                this.ViewModel.PromptService.ShowLoading(Lang.RefreshFromServer);
            }
            else
            {
                this.ViewModel.PromptService.HideLoading();
            }
        }
    }

    public override void OnStart()
    {
        // Subscriptions here must stay paired with the removals in OnStop, or handlers pile up on
        // every restart.
        this.tableView.ScrollListener.OnScrollDirectionChanged += this.ScrollListenerOnOnScrollDirectionChanged;
        ViewModel.PropertyChanged += OnViewModelPropertyChanged;
        base.OnStart();
    }

    public override void OnStop()
    {
        this.tableView.ScrollListener.OnScrollDirectionChanged -= this.ScrollListenerOnOnScrollDirectionChanged;
        ViewModel.PropertyChanged -= OnViewModelPropertyChanged;
        base.OnStop();
    }

    private void ScrollListenerOnOnScrollDirectionChanged(object sender, MvxValueEventArgs<ScrollDirection> args)
    {
        // Other directions leave the button as it is.
        switch (args.Value)
        {
            case ScrollDirection.Up:
                this.AddAccountButton.Show();
                break;
            case ScrollDirection.Down:
                this.AddAccountButton.Hide();
                break;
        }
    }

    void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        // Only edit-mode changes matter here. Swiping is turned off while editing, and the whole
        // list is rebound so every row redraws for the new mode.
        if (e.PropertyName == nameof(ViewModel.IsEditModeEnabled)) {
            var val = this.ViewModel.IsEditModeEnabled;
            // mainSwipeHelper is created in OnViewCreated, which runs before OnStart, so it is set
            // by the time this handler is subscribed.
            this.mainSwipeHelper.SetSwipeEnabled(!val);
            this.tableViewSource.NotifyDataSetChanged();
        }
    }

    public override bool OnOptionsItemSelected(IMenuItem item)
    {
        if (item.ItemId == Resource.Id.miEditMode)
        {
            // The menu item counts as handled even when the command cannot run.
            if (this.ViewModel.ToggleEditModeCommand?.CanExecute(null) == true)
                this.ViewModel.ToggleEditModeCommand.Execute(null);
            return true;
        }

        return base.OnOptionsItemSelected(item);
    }

    public override void OnPrepareOptionsMenu(IMenu menu)
    {
        // Two flags choose the icon: IosFlavor picks the rearne set or the reorder set, and edit
        // mode picks end or start. For example, with IosFlavor false and edit mode on, the icon is
        // action_reorder_end and the title is Done.
        var iconResourceId = Core.Misc.RuntimeInfo.IosFlavor ?
           (this.IsEditModeEnabled ? Resource.Drawable.action_rearne_end : Resource.Drawable.action_rearne_start) :
           (this.IsEditModeEnabled ? Resource.Drawable.action_reorder_end : Resource.Drawable.action_reorder_start);
        var title = this.IsEditModeEnabled ? Lang.Done : Lang.Reorder;

        var item = menu.FindItem(Resource.Id.miEditMode);
        item.SetIcon(AndroidX.Core.Content.Resources.ResourcesCompat.GetDrawable(this.Resources, iconResourceId, Activity.Theme));
        item.SetTitle(title);
        // The item is hidden entirely unless reordering is enabled.
        item.SetVisible(this.isReorderEnabled);

        base.OnPrepareOptionsMenu(menu);
    }

    public bool IsEditModeEnabled
    {
        get => this.isEditModeEnabled;
        set
        {
            this.isEditModeEnabled = value;
            // Invalidating the menu makes OnPrepareOptionsMenu run again with the new icon and
            // title.
            this.Activity.InvalidateOptionsMenu();
            // Long-press drag is available only while edit mode is on.
            this.touchHelperCallback.SetIsLongPressDragEnabled(this.isEditModeEnabled);
        }
    }

    public bool IsReorderEnabled
    {
        get => this.isReorderEnabled;
        set
        {
            this.isReorderEnabled = value;
            this.Activity.InvalidateOptionsMenu();
        }
    }

    public void OnStartDrag(RecyclerView.ViewHolder viewHolder)
    {
        // Reached from TouchListenerHelper when a row's reorder button is pressed.
        this.itemTouchHelper.StartDrag(viewHolder);
    }

    public override void FragmentVisible()
    {
        base.FragmentVisible();
        // TrySetResult lets this run on every appearance without throwing once the source has
        // already completed.
        this.ViewModel?.ViewAppearedCompletionSource?.TrySetResult(true);
    }

    protected override void OnBindViewModel(MvxFluentBindingDescriptionSet<BaseFragment<MainViewModel>, MainViewModel> bindingSet)
    {
        // Icons for every account type except Unspecified are cached ahead of time for both views,
        // without waiting.
        var imagesToCache = Enum.GetValues<AccountType>()
            .Where(r => r != AccountType.Unspecified)
            .Select(r => r.GetDefaultAccountInfo().ImageName)
            .ToList();
        TaskHelper.RunNotAwaited(AccountView.ImageConverter.CacheIcons(imagesToCache));
        // The list rows and the account type screen use separate converters, so each one is filled
        // on its own.
        TaskHelper.RunNotAwaited(Views.SelectAccountType.AccountTypeView.ImageConverter.CacheIcons(imagesToCache));
        // The adapter's command properties follow the view model's commands. New holders pick them
        // up in OnCreateViewHolder.
        bindingSet.Bind(tableViewSource).For(p => p.SelectionChangedCommand).To(m => m.ItemClickCommand);
        bindingSet.Bind(tableViewSource).For(p => p.DeleteCommand).To(m => m.ItemDeleteCommand);
        bindingSet.Bind(tableViewSource).For(p => p.EditCommand).To(m => m.ItemEditCommand);
        bindingSet.Bind(this.AddAccountButton).For("Click").To(m => m.AddToListCommand);

        bindingSet.Bind(this).For(v => v.IsEditModeEnabled).To(m => m.IsEditModeEnabled);
        bindingSet.Bind(this).For(v => v.IsReorderEnabled).To(m => m.IsReorderEnabled);

        bindingSet.Bind(tableViewSource).For(p => p.ItemsSource).To(m => m.Source);
    }
}

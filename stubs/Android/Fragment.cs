// Stand-in for AndroidX.Fragment.App: fragments, dialog fragments, a fragment manager with transactions into container views and a back stack.
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.OS;
using Android.Runtime;
using Android.StandIn;
using Android.Views;

namespace AndroidX.Fragment.App
{
    internal enum FragmentState
    {
        Initializing,
        Created,
        ViewCreated,
        Started,
        Resumed
    }

    public class Fragment : Java.Lang.Object
    {
        private bool hasOptionsMenu;

        public Fragment() { }

        protected Fragment(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        internal FragmentState State { get; set; }
        internal int ContainerId { get; set; }
        internal bool Removing { get; set; }

        public FragmentManager FragmentManager { get; internal set; }
        /// <summary>
        /// Gives null when the fragment has no manager, whereas AndroidX throws
        /// IllegalStateException in that case.
        /// </summary>
        public FragmentManager ParentFragmentManager => FragmentManager;
        public FragmentActivity Activity => FragmentManager?.Host;
        public Context Context => Activity;
        /// <summary>
        /// An unattached fragment falls back to the application's resources here; AndroidX throws
        /// IllegalStateException because it requires an attached context.
        /// </summary>
        public Resources Resources => (Context ?? Android.App.Application.Context).Resources;
        public View View { get; private set; }
        public string Tag { get; internal set; }
        public bool IsHidden { get; internal set; }
        public bool IsAdded => FragmentManager != null && !Removing && State > FragmentState.Initializing;
        public bool IsResumed => State == FragmentState.Resumed;
        public bool IsVisible => IsAdded && !IsHidden && View != null && View.IsShown;

        public bool HasOptionsMenu
        {
            get => hasOptionsMenu;
            set
            {
                hasOptionsMenu = value;
                // Invalidates even when the value is unchanged or the fragment is hidden, whereas
                // AndroidX invalidates only on a change for an added, shown fragment.
                if (IsAdded)
                    Activity?.InvalidateOptionsMenu();
            }
        }

        public virtual void OnCreate(Bundle savedInstanceState) { }
        public virtual View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) => null;
        public virtual void OnViewCreated(View view, Bundle savedInstanceState) { }
        public virtual void OnStart() { }
        public virtual void OnResume() { }
        public virtual void OnPause() { }
        public virtual void OnStop() { }
        public virtual void OnDestroyView() { }
        public virtual void OnDestroy() { }
        public virtual void OnHiddenChanged(bool hidden) { }
        public virtual void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater) { }
        public virtual void OnPrepareOptionsMenu(IMenu menu) { }
        public virtual bool OnOptionsItemSelected(IMenuItem item) => false;

        internal virtual void BeforeCreateView() { }
        internal virtual void AfterViewCreated(View view) { }
        internal virtual void AfterStart() { }
        internal virtual void BeforeDestroyView() { }

        /// <summary>
        /// Steps the lifecycle up or down to the target state.
        /// </summary>
        internal void MoveTo(FragmentState target)
        {
            if (State < FragmentState.Created && target >= FragmentState.Created)
            {
                State = FragmentState.Created;
                // Saved state is always null here, because this stub keeps no state across
                // recreation, whereas AndroidX passes in the bundle it saved earlier.
                OnCreate(null);
            }
            if (State < FragmentState.ViewCreated && target >= FragmentState.ViewCreated)
            {
                ViewGroup container = null;
                if (ContainerId != 0)
                    container = Activity.FindViewById<ViewGroup>(ContainerId)
                        ?? throw new ArgumentException($"No view found for id 0x{ContainerId:x} ({ResourceTable.Name(ContainerId)}) for fragment {GetType().Name}");
                BeforeCreateView();
                View = OnCreateView(LayoutInflater.From(Activity), container, null);
                State = FragmentState.ViewCreated;
                if (View != null)
                {
                    if (IsHidden)
                        View.Visibility = ViewStates.Gone;
                    container?.AddView(View);
                    OnViewCreated(View, null);
                }
                AfterViewCreated(View);
            }
            if (State < FragmentState.Started && target >= FragmentState.Started)
            {
                OnStart();
                State = FragmentState.Started;
                AfterStart();
            }
            if (State < FragmentState.Resumed && target >= FragmentState.Resumed)
            {
                OnResume();
                State = FragmentState.Resumed;
            }
            if (State == FragmentState.Resumed && target < FragmentState.Resumed)
            {
                State = FragmentState.Started;
                OnPause();
            }
            if (State == FragmentState.Started && target < FragmentState.Started)
            {
                State = FragmentState.ViewCreated;
                OnStop();
            }
            if (State == FragmentState.ViewCreated && target < FragmentState.ViewCreated)
            {
                BeforeDestroyView();
                State = FragmentState.Created;
                OnDestroyView();
                View?.Parent?.RemoveView(View);
                View = null;
            }
            if (State == FragmentState.Created && target < FragmentState.Created)
            {
                State = FragmentState.Initializing;
                OnDestroy();
            }
        }
    }

    /// <summary>
    /// Shows the dialog from OnCreateDialog (with the fragment's view as its content) while started; a
    /// dismissed dialog removes the fragment.
    /// </summary>
    public class DialogFragment : Fragment
    {
        private bool dismissed;
        private bool viewDestroyed;
        private bool cancelable = true;

        public DialogFragment() { }

        public Dialog Dialog { get; private set; }

        public bool ShowsDialog { get; set; } = true;

        public virtual void Show(FragmentManager manager, string tag)
        {
            // A dismissed dialog fragment can never be shown again in this stub; AndroidX clears
            // the dismissed mark in show and adds it once more.
            if (dismissed)
                return;
            manager.BeginTransaction().Add(this, tag).Commit();
        }

        public virtual void Dismiss() => DismissInternal();

        public virtual void DismissAllowingStateLoss() => DismissInternal();

        public virtual Dialog OnCreateDialog(Bundle savedInstanceState) => new Dialog(Context);

        public virtual void OnCancel(IDialogInterface dialog) { }

        public virtual void OnDismiss(IDialogInterface dialog)
        {
            if (!viewDestroyed)
                DismissInternal();
        }

        private void DismissInternal() => Phone.RunOrPost(() =>
        {
            if (dismissed)
                return;
            dismissed = true;
            Dialog?.Dismiss();
            FragmentManager?.BeginTransaction().Remove(this).CommitAllowingStateLoss();
        });

        internal override void BeforeCreateView()
        {
            viewDestroyed = false;
            if (!ShowsDialog)
                return;
            var dialog = OnCreateDialog(null);
            dialog.SetCancelable(cancelable);
            dialog.CancelEvent += (s, e) => OnCancel(dialog);
            dialog.DismissEvent += (s, e) => OnDismiss(dialog);
            Dialog = dialog;
        }

        internal override void AfterViewCreated(View view)
        {
            if (view != null)
                Dialog?.SetContentView(view);
        }

        internal override void AfterStart() => Dialog?.Show();

        internal override void BeforeDestroyView()
        {
            viewDestroyed = true;
            Dialog?.Dismiss();
            Dialog = null;
        }
    }

    /// <summary>
    /// An activity hosting fragments; back pops the fragment back stack before finishing.
    /// </summary>
    public class FragmentActivity : Activity
    {
        private FragmentManager fragmentManager;

        public FragmentActivity() { }

        public FragmentManager SupportFragmentManager => fragmentManager ??= new FragmentManager(this);

        public override void OnBackPressed()
        {
            if (SupportFragmentManager.PopBackStackImmediate())
                return;
            base.OnBackPressed();
        }

        internal override void OnStateChanged() => SupportFragmentManager.MoveAll();

        private IEnumerable<Fragment> MenuFragments => SupportFragmentManager.Fragments.Where(f => f.HasOptionsMenu && !f.IsHidden && f.State >= FragmentState.Created);

        internal override void CreateChildMenus(IMenu menu, MenuInflater inflater)
        {
            foreach (var fragment in MenuFragments)
                fragment.OnCreateOptionsMenu(menu, inflater);
        }

        internal override void PrepareChildMenus(IMenu menu)
        {
            foreach (var fragment in MenuFragments)
                fragment.OnPrepareOptionsMenu(menu);
        }

        internal override bool ChildItemSelected(IMenuItem item) => MenuFragments.Any(f => f.OnOptionsItemSelected(item));
    }

    public class FragmentManager : Java.Lang.Object
    {
        public const int PopBackStackInclusive = 1;

        private readonly List<Fragment> added = new();
        private readonly List<FragmentTransaction> backStack = new();
        private readonly Queue<Action> pending = new();

        internal FragmentManager(FragmentActivity host) => Host = host;

        internal FragmentActivity Host { get; }

        public IList<Fragment> Fragments => added.ToList();

        public int BackStackEntryCount => backStack.Count;

        /// <summary>
        /// Raised after a transaction added to the back stack has run and after each pop.
        /// </summary>
        public event EventHandler BackStackChanged;

        public FragmentTransaction BeginTransaction() => new(this);

        /// <summary>
        /// Added fragments first, then those kept on the back stack.
        /// </summary>
        public Fragment FindFragmentByTag(string tag)
            => added.LastOrDefault(f => f.Tag == tag) ?? backStack.SelectMany(t => t.Fragments).LastOrDefault(f => f.Tag == tag && f.FragmentManager == this);

        public void PopBackStack(string name, int flags) => Enqueue(() => Pop(name, flags));

        public IBackStackEntry GetBackStackEntryAt(int index) => backStack[index];

        public bool PopBackStackImmediate()
        {
            ExecutePendingTransactions();
            return Phone.RunOnMainThread(Pop);
        }

        public bool ExecutePendingTransactions()
        {
            return Phone.RunOnMainThread(() =>
            {
                var any = false;
                while (true)
                {
                    Action next;
                    lock (pending)
                    {
                        if (pending.Count == 0)
                            return any;
                        next = pending.Dequeue();
                    }
                    any = true;
                    next();
                }
            });
        }

        internal void Enqueue(Action action)
        {
            lock (pending)
                pending.Enqueue(action);
            Phone.Post(() => ExecutePendingTransactions());
        }

        private bool Pop()
        {
            if (backStack.Count == 0)
                return false;
            var transaction = backStack[^1];
            backStack.RemoveAt(backStack.Count - 1);
            transaction.Reverse();
            Host.InvalidateOptionsMenu();
            BackStackChanged?.Invoke(this, EventArgs.Empty);
            return true;
        }

        private bool Pop(string name, int flags)
        {
            var inclusive = (flags & PopBackStackInclusive) != 0;
            var index = name == null ? (inclusive ? 0 : backStack.Count - 1) : backStack.FindLastIndex(t => t.Name == name);
            if (index < 0 || (name != null && !inclusive && ++index >= backStack.Count) || index >= backStack.Count)
                return false;
            while (backStack.Count > index)
                Pop();
            return true;
        }

        public interface IBackStackEntry
        {
            string Name { get; }
        }

        internal void Committed(FragmentTransaction transaction, bool addToBackStack)
        {
            if (addToBackStack)
                backStack.Add(transaction);
            Host.InvalidateOptionsMenu();
            if (addToBackStack)
                BackStackChanged?.Invoke(this, EventArgs.Empty);
        }

        internal FragmentState HostState => Host.State switch
        {
            ActivityState.Created or ActivityState.Stopped => FragmentState.ViewCreated,
            ActivityState.Started or ActivityState.Paused => FragmentState.Started,
            ActivityState.Resumed => FragmentState.Resumed,
            _ => FragmentState.Initializing
        };

        internal void MoveAll()
        {
            foreach (var fragment in added.ToList())
                fragment.MoveTo(HostState);
        }

        internal void AddFragment(Fragment fragment, int containerId, string tag)
        {
            fragment.FragmentManager = this;
            fragment.ContainerId = containerId;
            fragment.Tag = tag ?? fragment.Tag;
            fragment.Removing = false;
            if (!added.Contains(fragment))
                added.Add(fragment);
            fragment.MoveTo(HostState);
        }

        /// <summary>
        /// A fragment kept for the back stack only loses its view.
        /// </summary>
        internal void RemoveFragment(Fragment fragment, bool keep)
        {
            added.Remove(fragment);
            fragment.Removing = true;
            fragment.MoveTo(keep ? FragmentState.Created : FragmentState.Initializing);
        }

        internal IEnumerable<Fragment> InContainer(int containerId) => added.Where(f => f.ContainerId == containerId).ToList();
    }

    /// <summary>
    /// Operations run in order on the main thread when committed; popping the back stack reverses them.
    /// </summary>
    public class FragmentTransaction : Java.Lang.Object, FragmentManager.IBackStackEntry
    {
        private enum Kind { Add, Replace, Remove }

        private sealed record Op(Kind Kind, Fragment Fragment, int ContainerId, string Tag)
        {
            public List<Fragment> Replaced { get; } = new();
        }

        private readonly FragmentManager manager;
        private readonly List<Op> ops = new();
        private bool addToBackStack;

        internal FragmentTransaction(FragmentManager manager) => this.manager = manager;

        internal IEnumerable<Fragment> Fragments => ops.Select(o => o.Fragment).Concat(ops.SelectMany(o => o.Replaced));

        public FragmentTransaction Add(Fragment fragment, string tag) => Push(Kind.Add, fragment, 0, tag);

        public FragmentTransaction Replace(int containerViewId, Fragment fragment, string tag) => Push(Kind.Replace, fragment, containerViewId, tag);

        public FragmentTransaction Remove(Fragment fragment) => Push(Kind.Remove, fragment, 0, null);

        public string Name { get; private set; }

        public FragmentTransaction AddToBackStack(string name)
        {
            Name = name;
            addToBackStack = true;
            return this;
        }

        public int Commit()
        {
            // Committing the same transaction twice queues it twice here, whereas AndroidX throws
            // IllegalStateException on the second commit.
            manager.Enqueue(Run);
            return addToBackStack ? manager.BackStackEntryCount : -1;
        }

        /// <summary>
        /// Does the same as Commit because this stub never checks whether the activity saved its
        /// state; in AndroidX, Commit throws after that point and this method does not.
        /// </summary>
        public int CommitAllowingStateLoss() => Commit();

        private FragmentTransaction Push(Kind kind, Fragment fragment, int containerId, string tag)
        {
            if (kind is Kind.Add or Kind.Replace)
                fragment.FragmentManager = manager;
            ops.Add(new Op(kind, fragment, containerId, tag));
            return this;
        }

        private void Run()
        {
            foreach (var op in ops)
            {
                switch (op.Kind)
                {
                    case Kind.Add:
                        manager.AddFragment(op.Fragment, op.ContainerId, op.Tag);
                        break;
                    case Kind.Replace:
                        foreach (var old in manager.InContainer(op.ContainerId).Where(f => f != op.Fragment))
                        {
                            op.Replaced.Add(old);
                            manager.RemoveFragment(old, addToBackStack);
                        }
                        manager.AddFragment(op.Fragment, op.ContainerId, op.Tag);
                        break;
                    case Kind.Remove:
                        manager.RemoveFragment(op.Fragment, addToBackStack);
                        break;
                }
            }
            manager.Committed(this, addToBackStack);
        }

        internal void Reverse()
        {
            for (int i = ops.Count - 1; i >= 0; i--)
            {
                var op = ops[i];
                switch (op.Kind)
                {
                    case Kind.Add:
                        manager.RemoveFragment(op.Fragment, false);
                        break;
                    case Kind.Replace:
                        manager.RemoveFragment(op.Fragment, false);
                        foreach (var old in op.Replaced)
                            manager.AddFragment(old, old.ContainerId, old.Tag);
                        break;
                    case Kind.Remove:
                        manager.AddFragment(op.Fragment, op.Fragment.ContainerId, op.Fragment.Tag);
                        break;
                }
            }
        }
    }
}

/*
 * Subclasses must set MenuId before OnCreate and FragmentLayoutId before OnCreateView, since each
 * is read only once there. OnCreate subscribes to the parent manager's back stack and OnDestroy
 * unsubscribes; OnResume records the stack depth that OnBackStackChanged compares against.
 * OnResume and an unhide both run FragmentVisible, which sets the action bar's home button. Back
 * presses are answered by the view model's task.
 */
using Android.OS;
using Android.Runtime;
using Android.Views;
using AndroidX.AppCompat.App;
using MvvmCross;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Android.Binding.Views;
using MvvmCross.Platforms.Android.Views.Fragments;
using Pridavex.Core.Services.PromptService;
using Pridavex.Core.ViewModels;

namespace Pridavex.Droid.Views
{
    /// <summary>
    /// Base for the fragments: the view comes from FragmentLayoutId or GetFragmentView, bindings are
    /// made once the view exists, and MenuId, when set, gives the fragment an options menu.
    /// </summary>
    public abstract class BaseFragment<TViewModel> : MvxFragment<TViewModel>, IBaseFragment
        where TViewModel : class, IBaseViewModel
    {
        /// <summary>
        /// Holds only the last value set; the setter does not compare it with the old one, so
        /// setting true twice calls ShowLoading twice.
        /// </summary>
        private bool showBlockingLoader;
        /// <summary>
        /// Back stack entry count last seen, either at OnResume or at the last change event.
        /// </summary>
        private int backStackDepth;

        protected BaseFragment() : base()
        {
        }

        protected BaseFragment(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        /// <summary>
        /// Zero means no options menu; a value set after OnCreate does not turn the menu on.
        /// </summary>
        protected int MenuId { get; set; }

        /// <summary>
        /// Zero makes OnCreateView fall back to GetFragmentView.
        /// </summary>
        protected int FragmentLayoutId { get; set; }

        protected bool ShowHomeButton { get; set; } = true;

        public bool ShowBlockingLoader
        {
            get => showBlockingLoader;
            set
            {
                showBlockingLoader = value;
                // Resolved on each set instead of being kept in a field.
                var promptService = Mvx.IoCProvider.Resolve<IPromptService>();
                if (value)
                    promptService.ShowLoading(ViewModel.LoadingMessage);
                else
                    promptService.HideLoading();
            }
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // OnCreateOptionsMenu is only called when this is true, so Inflate never gets a zero
            // MenuId.
            HasOptionsMenu = MenuId != 0;
            // Paired with the removal in OnDestroy, so the manager does not keep calling a
            // destroyed fragment.
            ParentFragmentManager.BackStackChanged += OnBackStackChanged;
        }

        public override void OnDestroy()
        {
            ParentFragmentManager.BackStackChanged -= OnBackStackChanged;
            base.OnDestroy();
        }

        public virtual View GetFragmentView() => null;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // The base result is discarded; the view comes from the next line.
            base.OnCreateView(inflater, container, savedInstanceState);
            return FragmentLayoutId != 0 ? this.BindingInflate(FragmentLayoutId, container, false) : GetFragmentView();
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            // Built after the view exists so bindings can reach its widgets; subclasses add to the
            // set and all are applied together.
            var set = this.CreateBindingSet<BaseFragment<TViewModel>, TViewModel>();
            OnBindViewModel(set);
            set.Apply();
        }

        protected virtual void OnBindViewModel(MvxFluentBindingDescriptionSet<BaseFragment<TViewModel>, TViewModel> set)
        {
        }

        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            inflater.Inflate(MenuId, menu);
            base.OnCreateOptionsMenu(menu, inflater);
        }

        public override void OnResume()
        {
            base.OnResume();
            // Example: depth 2 here; an overlay is pushed (3, no call since 3 is not below 2,
            // stored 3); popping it gives 2 < 3, so ViewAppeared runs.
            backStackDepth = ParentFragmentManager.BackStackEntryCount;
            FragmentVisible();
        }

        /// <summary>
        /// A screen laid over this one in an outer container stays resumed beside it; when that
        /// screen is popped, the view model is told its view appeared again.
        /// </summary>
        private void OnBackStackChanged(object sender, EventArgs e)
        {
            var depth = ParentFragmentManager.BackStackEntryCount;
            // Only a shrinking stack counts, and only while this fragment is resumed.
            if (IsResumed && depth < backStackDepth)
                ViewModel?.ViewAppeared();
            backStackDepth = depth;
        }

        public override void OnHiddenChanged(bool hidden)
        {
            base.OnHiddenChanged(hidden);
            // Also covers a fragment shown again through a hide/show transaction, where OnResume
            // does not run.
            if (!hidden)
                FragmentVisible();
        }

        /// <summary>
        /// Runs each time the fragment comes into view, also when a cached fragment is shown again.
        /// </summary>
        public virtual void FragmentVisible()
        {
            (Activity as AppCompatActivity)?.SupportActionBar?.SetDisplayHomeAsUpEnabled(ShowHomeButton);
        }

        /// <summary>
        /// A true result means the view model consumed the back press.
        /// </summary>
        public Task<bool> OnBackPressed() => ViewModel.OnBackPressed();
    }
}

// Stand-in for MvvmCross's activities: a bindable AppCompat activity whose lifecycle drives its view model.
using System.Collections.Concurrent;
using Android.OS;
using AndroidX.AppCompat.App;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Binding.Views;
using MvvmCross.Platforms.Android.Core;
using MvvmCross.ViewModels;

namespace MvvmCross.Platforms.Android.Views
{
    /// <summary>
    /// The view model is the binding context's data context. In OnCreate it comes from the request
    /// that started the activity, or, for an activity started without one (the launcher), is built
    /// through the IoC and prepared and initialized.
    /// </summary>
    public class MvxActivity : AppCompatActivity, IMvxBindingContextOwner
    {
        protected MvxActivity()
        {
            BindingContext = new MvxAndroidBindingContext(this, new MvxLayoutInflaterHolder(() => LayoutInflater));
        }

        public IMvxBindingContext BindingContext { get; set; }

        public object DataContext
        {
            get => BindingContext.DataContext;
            set => BindingContext.DataContext = value;
        }

        public IMvxViewModel ViewModel
        {
            get => DataContext as IMvxViewModel;
            set => DataContext = value;
        }

        internal virtual Type ViewModelType => null;

        /// <summary>
        /// Inflates with bindings, then hands the view to Activity.SetContentView(View) directly.
        /// </summary>
        public override void SetContentView(int layoutResID)
        {
            var view = this.BindingInflate(layoutResID, null, false);
            base.SetContentView(view);
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            ViewModel ??= MvxPendingViewModels.Take(Intent) ?? CreateViewModel();
        }

        protected override void OnResume()
        {
            base.OnResume();
            ViewModel?.ViewAppeared();
        }

        protected override void OnStop()
        {
            ViewModel?.ViewDisappeared();
            base.OnStop();
        }

        protected override void OnDestroy()
        {
            ViewModel?.ViewDestroy(IsFinishing);
            BindingContext.ClearAllBindings();
            base.OnDestroy();
        }

        private IMvxViewModel CreateViewModel()
        {
            if (ViewModelType == null)
                return null;

            MvxAndroidSetupSingleton.EnsureSingletonAvailable(Application).EnsureInitialized();
            var viewModel = (IMvxViewModel)Mvx.IoCProvider.IoCConstruct(ViewModelType);
            viewModel.Prepare();
            _ = viewModel.Initialize();
            return viewModel;
        }
    }

    public class MvxActivity<TViewModel> : MvxActivity where TViewModel : class, IMvxViewModel
    {
        protected MvxActivity()
        {
        }

        public new TViewModel ViewModel
        {
            get => base.ViewModel as TViewModel;
            set => base.ViewModel = value;
        }

        internal override Type ViewModelType => typeof(TViewModel);
    }

    /// <summary>
    /// View models handed from the presenter to the activity it starts, keyed by a request id put
    /// in the intent's extras.
    /// </summary>
    internal static class MvxPendingViewModels
    {
        public const string RequestKey = "mvx_view_model_request";

        private static readonly ConcurrentDictionary<string, IMvxViewModel> Pending = new();

        public static string Add(IMvxViewModel viewModel)
        {
            var id = Guid.NewGuid().ToString("N");
            Pending[id] = viewModel;
            return id;
        }

        public static IMvxViewModel Take(global::Android.Content.Intent intent)
        {
            var id = intent?.GetStringExtra(RequestKey);
            return id != null && Pending.TryRemove(id, out var viewModel) ? viewModel : null;
        }
    }
}

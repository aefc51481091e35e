// Stand-in for MvvmCross's fragments: a bindable AndroidX fragment whose lifecycle drives its view model.
using Android.Views;
using AndroidX.Fragment.App;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Binding.Views;
using MvvmCross.ViewModels;

namespace MvvmCross.Platforms.Android.Views.Fragments
{
    /// <summary>
    /// The view model is the binding context's data context; the presenter sets it before the
    /// fragment is added. Bindings made on the fragment's view are cleared when the view goes.
    /// </summary>
    public class MvxFragment : Fragment, IMvxBindingContextOwner
    {
        public MvxFragment()
        {
            BindingContext = CreateBindingContext();
        }

        protected MvxFragment(IntPtr javaReference, global::Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
        {
            BindingContext = CreateBindingContext();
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

        /// <summary>
        /// This stub raises only ViewAppeared, ViewDisappeared and ViewDestroy; the MvvmCross
        /// fragment also calls ViewCreated in OnCreate, ViewAppearing in OnStart and
        /// ViewDisappearing in OnPause.
        /// </summary>
        public override void OnResume()
        {
            base.OnResume();
            ViewModel?.ViewAppeared();
        }

        public override void OnStop()
        {
            ViewModel?.ViewDisappeared();
            base.OnStop();
        }

        public override void OnDestroyView()
        {
            BindingContext.ClearAllBindings();
            base.OnDestroyView();
        }

        public override void OnDestroy()
        {
            ViewModel?.ViewDestroy();
            base.OnDestroy();
        }

        private MvxAndroidBindingContext CreateBindingContext()
            => new(null, new MvxLayoutInflaterHolder(() => LayoutInflater.From(Context ?? global::Android.App.Application.Context)));
    }

    public class MvxFragment<TViewModel> : MvxFragment where TViewModel : class, IMvxViewModel
    {
        public MvxFragment()
        {
        }

        protected MvxFragment(IntPtr javaReference, global::Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public new TViewModel ViewModel
        {
            get => base.ViewModel as TViewModel;
            set => base.ViewModel = value;
        }
    }
}

// Stand-in for MvvmCross's Android view presenter: shows view models as activities or fragments by their presentation attribute, and closes them.
using System.Reflection;
using Android.App;
using Android.Content;
using Android.StandIn;
using AndroidX.Fragment.App;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using MvvmCross.Platforms.Android.Views;
using MvvmCross.Platforms.Android.Views.Fragments;
using MvvmCross.Presenters;
using MvvmCross.ViewModels;

namespace MvvmCross.Platforms.Android.Presenters
{
    public interface IMvxAndroidViewPresenter : IMvxViewPresenter
    {
        void RegisterAttributeTypes();
    }

    /// <summary>
    /// The view of a view model is the class in the view assemblies deriving MvxActivity&lt;TViewModel&gt;
    /// or MvxFragment&lt;TViewModel&gt;; its presentation attribute's exact type picks the action in
    /// AttributeTypesToActionsDictionary (an activity without one is presented as an activity).
    /// Show and Close are called on the main thread (see MvxAndroidViewDispatcher).
    /// </summary>
    public class MvxAndroidViewPresenter : IMvxAndroidViewPresenter
    {
        private readonly List<Assembly> viewAssemblies;
        private Dictionary<Type, Type> viewTypes;
        private int fragmentCount;

        public MvxAndroidViewPresenter(IEnumerable<Assembly> androidViewAssemblies)
        {
            viewAssemblies = androidViewAssemblies.Distinct().ToList();
        }

        public IDictionary<Type, MvxPresentationAttributeAction> AttributeTypesToActionsDictionary { get; } = new Dictionary<Type, MvxPresentationAttributeAction>();

        /// <summary>
        /// The resumed activity; null while the app is in the background.
        /// </summary>
        protected Activity CurrentActivity
            => Mvx.IoCProvider.TryResolve<IMvxAndroidCurrentTopActivity>(out var top) ? top.Activity : null;

        /// <summary>
        /// Only the activity and fragment attributes get actions in this stub. MvvmCross's
        /// presenter also registers dialog fragment and view pager attributes, and in this stub
        /// those would reach the KeyNotFoundException in ActionFor.
        /// </summary>
        public virtual void RegisterAttributeTypes()
        {
            AttributeTypesToActionsDictionary[typeof(MvxActivityPresentationAttribute)] = new MvxPresentationAttributeAction
            {
                ShowAction = (viewType, attribute, request) => Task.FromResult(ShowActivity(viewType, request)),
                CloseAction = (viewModel, attribute) => Task.FromResult(CloseActivity(viewModel))
            };
            AttributeTypesToActionsDictionary[typeof(MvxFragmentPresentationAttribute)] = new MvxPresentationAttributeAction
            {
                ShowAction = (viewType, attribute, request) => Task.FromResult(ShowFragment(viewType, (MvxFragmentPresentationAttribute)attribute, request)),
                CloseAction = (viewModel, attribute) => Task.FromResult(CloseFragment(viewModel))
            };
        }

        public virtual Task<bool> Show(MvxViewModelRequest request)
        {
            var viewType = ViewTypeFor(request.ViewModelType);
            var attribute = PresentationAttribute(viewType);
            return ActionFor(attribute).ShowAction(viewType, attribute, request);
        }

        public virtual Task<bool> Close(IMvxViewModel viewModel)
        {
            var attribute = PresentationAttribute(ViewTypeFor(viewModel.GetType()));
            return ActionFor(attribute).CloseAction(viewModel, attribute);
        }

        private bool ShowActivity(Type viewType, MvxViewModelRequest request)
        {
            var intent = new Intent(Application.Context, viewType)
                .PutExtra(MvxPendingViewModels.RequestKey, MvxPendingViewModels.Add(ViewModelFor(request)));
            StartActivity(intent);
            return true;
        }

        /// <summary>
        /// The fragment replaces what is in the content view of the activity showing the host view
        /// model: that activity is brought to the front, or started when there is none. The fragment's
        /// tag (and back stack name) is unique per show.
        /// </summary>
        private bool ShowFragment(Type viewType, MvxFragmentPresentationAttribute attribute, MvxViewModelRequest request)
        {
            var fragment = (MvxFragment)Activator.CreateInstance(viewType);
            fragment.ViewModel = ViewModelFor(request);
            var tag = $"{viewType.FullName}#{Interlocked.Increment(ref fragmentCount)}";

            void Commit(FragmentActivity host)
            {
                // This stub drops the attribute's animation and transition-style arguments, so no
                // custom animations are set on the transaction, as MvvmCross does when they are
                // given.
                var transaction = host.SupportFragmentManager.BeginTransaction().Replace(attribute.FragmentContentId, fragment, tag);
                if (attribute.AddToBackStack)
                    transaction.AddToBackStack(tag);
                transaction.Commit();
            }

            var host = FindHost(attribute.ActivityHostViewModelType);
            if (host != null)
            {
                if (host != Phone.TopActivity)
                    StartActivity(new Intent(Application.Context, host.GetType()).AddFlags(ActivityFlags.ReorderToFront));
                Commit(host);
                return true;
            }

            if (attribute.ActivityHostViewModelType == null)
                return false;

            var hostViewModel = ViewModelFor(new MvxViewModelRequest(attribute.ActivityHostViewModelType));
            ShowActivity(ViewTypeFor(attribute.ActivityHostViewModelType), new MvxViewModelInstanceRequest(hostViewModel));
            Phone.Post(() =>
            {
                if (Phone.Activities.OfType<MvxActivity>().LastOrDefault(a => a.ViewModel == hostViewModel) is { } started)
                    Commit(started);
            });
            return true;
        }

        private FragmentActivity FindHost(Type hostViewModelType)
        {
            if (hostViewModelType == null)
                return (CurrentActivity ?? Phone.TopActivity) as FragmentActivity;
            if (CurrentActivity is MvxActivity current && current.ViewModel?.GetType() == hostViewModelType)
                return current;
            return Phone.Activities.OfType<MvxActivity>().LastOrDefault(a => !a.IsFinishing && a.ViewModel?.GetType() == hostViewModelType);
        }

        private static bool CloseActivity(IMvxViewModel viewModel)
        {
            var activity = Phone.Activities.OfType<MvxActivity>().LastOrDefault(a => a.ViewModel == viewModel);
            activity?.Finish();
            return activity != null;
        }

        /// <summary>
        /// A fragment on the back stack is popped with everything above it; one that was not put on
        /// the back stack is removed.
        /// </summary>
        private static bool CloseFragment(IMvxViewModel viewModel)
        {
            foreach (var activity in Phone.Activities.OfType<FragmentActivity>().Reverse())
            {
                var manager = activity.SupportFragmentManager;
                for (var i = manager.BackStackEntryCount - 1; i >= 0; i--)
                {
                    var name = manager.GetBackStackEntryAt(i).Name;
                    if (name != null && manager.FindFragmentByTag(name) is MvxFragment stacked && stacked.ViewModel == viewModel)
                    {
                        manager.PopBackStack(name, FragmentManager.PopBackStackInclusive);
                        return true;
                    }
                }

                if (manager.Fragments.OfType<MvxFragment>().FirstOrDefault(f => f.ViewModel == viewModel) is { } added)
                {
                    manager.BeginTransaction().Remove(added).Commit();
                    return true;
                }
            }

            return false;
        }

        private void StartActivity(Intent intent)
        {
            var current = CurrentActivity;
            if (current == null)
                intent.AddFlags(ActivityFlags.NewTask);
            (current ?? Application.Context).StartActivity(intent);
        }

        /// <summary>
        /// The instance of an instance request, otherwise a new view model built through the IoC,
        /// prepared and initialized.
        /// </summary>
        private static IMvxViewModel ViewModelFor(MvxViewModelRequest request)
        {
            if (request is MvxViewModelInstanceRequest { ViewModelInstance: { } instance })
                return instance;

            var viewModel = (IMvxViewModel)Mvx.IoCProvider.IoCConstruct(request.ViewModelType);
            viewModel.Prepare();
            _ = viewModel.Initialize();
            return viewModel;
        }

        private Type ViewTypeFor(Type viewModelType)
        {
            viewTypes ??= FindViewTypes();
            return viewTypes.TryGetValue(viewModelType, out var viewType)
                ? viewType
                : throw new KeyNotFoundException($"No view found for {viewModelType.FullName}");
        }

        private Dictionary<Type, Type> FindViewTypes()
        {
            var found = new Dictionary<Type, Type>();
            foreach (var type in viewAssemblies.SelectMany(a => a.GetTypes()).Where(t => t.IsClass && !t.IsAbstract && !t.ContainsGenericParameters))
            {
                for (var current = type.BaseType; current != null; current = current.BaseType)
                {
                    if (current.IsGenericType && current.GetGenericTypeDefinition() is var definition
                        && (definition == typeof(MvxActivity<>) || definition == typeof(MvxFragment<>)))
                    {
                        found.TryAdd(current.GetGenericArguments()[0], type);
                        break;
                    }
                }
            }

            return found;
        }

        private static MvxBasePresentationAttribute PresentationAttribute(Type viewType)
        {
            var attribute = viewType.GetCustomAttributes<MvxBasePresentationAttribute>(true).FirstOrDefault();
            if (attribute != null)
                return attribute;
            if (typeof(Activity).IsAssignableFrom(viewType))
                return new MvxActivityPresentationAttribute();
            // A fragment without a presentation attribute throws in this stub. MvvmCross's
            // presenter instead assumes a fragment presentation in the Content view of the current
            // activity.
            throw new InvalidOperationException($"{viewType.FullName} has no presentation attribute");
        }

        private MvxPresentationAttributeAction ActionFor(MvxBasePresentationAttribute attribute)
            => AttributeTypesToActionsDictionary.TryGetValue(attribute.GetType(), out var action)
                ? action
                : throw new KeyNotFoundException($"No presentation action registered for {attribute.GetType().Name}");
    }

    /// <summary>
    /// What IMvxViewPresenter resolves to: hands Show and Close to the presenter on the main thread,
    /// wherever navigation was called from.
    /// </summary>
    public class MvxAndroidViewDispatcher : IMvxViewPresenter
    {
        private readonly IMvxViewPresenter presenter;

        public MvxAndroidViewDispatcher(IMvxViewPresenter presenter)
        {
            this.presenter = presenter;
        }

        public Task<bool> Show(MvxViewModelRequest request) => OnMainThread(() => presenter.Show(request));

        public Task<bool> Close(IMvxViewModel viewModel) => OnMainThread(() => presenter.Close(viewModel));

        private static async Task<bool> OnMainThread(Func<Task<bool>> work)
        {
            if (Phone.IsMainThread)
                return await work();

            var started = new TaskCompletionSource<Task<bool>>(TaskCreationOptions.RunContinuationsAsynchronously);
            Phone.Post(() =>
            {
                try
                {
                    started.SetResult(work());
                }
                catch (Exception e)
                {
                    started.SetException(e);
                }
            });
            return await await started.Task;
        }
    }
}

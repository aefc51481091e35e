// Stand-in for MvvmCross's Android setup: the steps that build the container, app, bindings and presenter, and its singleton.
using System.Reflection;
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using Microsoft.Extensions.Logging;
using MvvmCross.Base;
using MvvmCross.Binding.Bindings.Target.Construction;
using MvvmCross.IoC;
using MvvmCross.Navigation;
using MvvmCross.Platforms.Android.Presenters;
using MvvmCross.Presenters;
using MvvmCross.ViewModels;
using MvvmCross.Core;

namespace MvvmCross.Platforms.Android.Core
{
    /// <summary>
    /// Initialize runs: a fresh IoC container, the platform services (top activity, main thread
    /// dispatcher, navigation), InitializeFirstChance, the loggers, the app, the binding registry,
    /// the presenter (IMvxAndroidViewPresenter; IMvxViewPresenter hands calls to it on the main
    /// thread), InitializeLastChance; then the state becomes Initialized.
    /// </summary>
    public abstract class MvxAndroidSetup : IMvxSetup
    {
        public event EventHandler<MvxSetupStateEventArgs> StateChanged;

        public MvxSetupState State { get; private set; }

        protected Context ApplicationContext { get; private set; }

        protected virtual IEnumerable<Assembly> AndroidViewAssemblies => new[] { GetType().Assembly };

        internal void PlatformInitialize(Application application) => ApplicationContext = application;

        public void Initialize()
        {
            ChangeState(MvxSetupState.Initializing);
            var ioc = MvxIoCProvider.Initialize();

            var topActivity = new MvxAndroidCurrentTopActivity();
            ((Application)ApplicationContext).RegisterActivityLifecycleCallbacks(topActivity);
            ioc.RegisterSingleton<IMvxAndroidCurrentTopActivity>(topActivity);
            ioc.RegisterSingleton<IMvxMainThreadAsyncDispatcher>(new MvxAndroidMainThreadDispatcher());
            ioc.RegisterSingleton<IMvxNavigationService>(new MvxNavigationService());

            InitializeFirstChance(ioc);

            if (CreateLogProvider() is { } logProvider)
                ioc.RegisterSingleton(logProvider);
            if (CreateLogFactory() is { } logFactory)
                ioc.RegisterSingleton(logFactory);

            var app = CreateApp(ioc);
            ioc.RegisterSingleton(app);
            app.Initialize();

            var registry = new MvxTargetBindingFactoryRegistry();
            FillTargetFactories(registry);
            // Registers default names only for View, TextView and Button, where MvvmCross's
            // Android setup fills in default binding names for many more widget types.
            registry.RegisterDefaultName(typeof(View), "Click");
            registry.RegisterDefaultName(typeof(TextView), "Text");
            registry.RegisterDefaultName(typeof(Button), "Click");
            ioc.RegisterSingleton<IMvxTargetBindingFactoryRegistry>(registry);

            var presenter = CreateViewPresenter();
            presenter.RegisterAttributeTypes();
            ioc.RegisterSingleton<IMvxViewPresenter>(new MvxAndroidViewDispatcher(presenter));
            ioc.RegisterSingleton(presenter);

            InitializeLastChance(ioc);
            ChangeState(MvxSetupState.Initialized);
        }

        protected abstract IMvxApplication CreateApp(IMvxIoCProvider iocProvider);

        protected virtual IMvxAndroidViewPresenter CreateViewPresenter() => new MvxAndroidViewPresenter(AndroidViewAssemblies);

        protected virtual void FillTargetFactories(IMvxTargetBindingFactoryRegistry registry)
        {
        }

        protected virtual void InitializeFirstChance(IMvxIoCProvider iocProvider)
        {
        }

        protected virtual ILoggerProvider CreateLogProvider() => null;

        protected virtual ILoggerFactory CreateLogFactory() => null;

        protected virtual void InitializeLastChance(IMvxIoCProvider iocProvider)
        {
        }

        private void ChangeState(MvxSetupState state)
        {
            State = state;
            StateChanged?.Invoke(this, new MvxSetupStateEventArgs(state));
        }
    }

    public abstract class MvxAndroidSetup<TApplication> : MvxAndroidSetup
        where TApplication : class, IMvxApplication, new()
    {
        protected override IMvxApplication CreateApp(IMvxIoCProvider iocProvider) => iocProvider.IoCConstruct<TApplication>();
    }

    /// <summary>
    /// One per process. A different application object (a new start of the app) gets a new setup
    /// that has not run yet.
    /// </summary>
    public class MvxAndroidSetupSingleton : MvxSetupSingleton
    {
        private static readonly object Sync = new();
        private static MvxAndroidSetupSingleton instance;
        private static Type setupType;
        private Application application;

        internal static void RegisterSetupType(Type type) => setupType = type;

        public static MvxAndroidSetupSingleton EnsureSingletonAvailable(Application application)
        {
            lock (Sync)
            {
                instance ??= new MvxAndroidSetupSingleton();
                // Builds a fresh setup whenever a different application object arrives, whereas
                // MvvmCross keeps the one setup it made for the whole process.
                if (instance.Setup == null || instance.application != application)
                {
                    var setup = (MvxAndroidSetup)Activator.CreateInstance(setupType
                        ?? throw new InvalidOperationException("No setup type registered; the application must derive MvxAndroidApplication<TSetup, TApp>"));
                    setup.PlatformInitialize(application);
                    instance.Setup = setup;
                    instance.application = application;
                }

                return instance;
            }
        }
    }
}

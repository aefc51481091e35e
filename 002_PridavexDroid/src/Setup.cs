/*
 * Configures MvvmCross for the Android app by building the core App for Platform.Android,
 * installing the custom presenter, widening the assemblies searched for view types, adding two
 * custom binding targets and filling the IoC container. Services are registered in two phases.
 * InitializeFirstChance registers platform services, and InitializeLastChance registers services
 * that depend on them. Inside each phase the order matters, because several registrations resolve
 * earlier ones immediately. Logging is silenced by returning null logger implementations.
 */
using Pridavex.Core;
using Pridavex.Core.Infrastructure.Enums;
using Pridavex.Droid.CustomUI.Bindings;
using Pridavex.Droid.Services;
using Pridavex.Droid.Services.Prompt;
using Pridavex.Droid.Views.QRScan;
using MvvmCross;
using MvvmCross.Binding.Bindings.Target.Construction;
using MvvmCross.IoC;
using MvvmCross.Platforms.Android;
using MvvmCross.Platforms.Android.Core;
using MvvmCross.Platforms.Android.Presenters;
using MvvmCross.Plugin.Location;
using MvvmCross.Plugin.Location.Fused;
using MvvmCross.ViewModels;
using System.Collections.Generic;
using System.Reflection;
using Android.Widget;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Pridavex.Core.Services.Interfaces;
using Pridavex.Core.Services.Graphics;
using Pridavex.Core.Services;
using Pridavex.Core.Services.PromptService;

namespace Pridavex.Droid
{
    public class Setup : MvxAndroidSetup<App>
    {
        protected override IMvxApplication CreateApp(IMvxIoCProvider iocProvider)
        {
            return new App(Platform.Android);
        }

        protected override IMvxAndroidViewPresenter CreateViewPresenter()
        {
            return new MvxAppCompatPresenterX(AndroidViewAssemblies);
        }

        /// <summary>
        /// Each read builds a new list. Adding the Material and AppCompat assemblies lets layouts
        /// name FloatingActionButton and AppCompat Toolbar types.
        /// </summary>
        protected override IEnumerable<Assembly> AndroidViewAssemblies
        {
            get
            {
                var all = new List<Assembly>(base.AndroidViewAssemblies);

                all.Add(typeof(Google.Android.Material.FloatingActionButton.FloatingActionButton).Assembly);
                all.Add(typeof(AndroidX.AppCompat.Widget.Toolbar).Assembly);

                return all;
            }
        }

        protected override void FillTargetFactories(IMvxTargetBindingFactoryRegistry registry)
        {
            // These map the binding names "Scanning" on a ScannerView and "Svg" on an ImageView to
            // their target binding classes.
            registry.RegisterCustomBindingFactory<ScannerView>(
                "Scanning",
                (scannerView) => new ScannerViewTargetBinding(scannerView));

            registry.RegisterCustomBindingFactory<ImageView>(
                "Svg",
                imageView => new ResourceSvgPathToImageTargetBinding(imageView));

            base.FillTargetFactories(registry);
        }

        protected override void InitializeFirstChance(IMvxIoCProvider iocProvider)
        {
            base.InitializeFirstChance(iocProvider);

            // RegisterType creates a new instance on each resolve, so the two database services
            // below each receive their own AppFiles.
            iocProvider.RegisterType<IMvxLocationWatcher, MvxAndroidFusedLocationWatcher>();
            iocProvider.RegisterType<ISettingsService, Services.SettingsService>();
            iocProvider.RegisterType<IAppFiles, AppFiles>();
            // The density is truncated to an integer, so a ScaledDensity of 2.625 is passed as 2.
            iocProvider.RegisterSingleton<IImageAdapter>(new AndroidImageAdapter((int)ApplicationContext.Resources.DisplayMetrics.ScaledDensity));
            iocProvider.RegisterSingleton<IHomeRealmDbService>(new HomeRealmDbService(iocProvider.Resolve<IAppFiles>()));
            iocProvider.RegisterSingleton<ISoftTokenDbService>(new SoftTokenDbService(iocProvider.Resolve<IAppFiles>()));
            // The lambda looks up the current top activity on every call rather than at
            // registration, so dialogs attach to whichever activity is showing then.
            iocProvider.RegisterSingleton<IDialogService>(new DialogServiceImpl(() => iocProvider.Resolve<IMvxAndroidCurrentTopActivity>().Activity));
            iocProvider.RegisterSingleton<IToastService>(new ToastServiceImpl(() => iocProvider.Resolve<IMvxAndroidCurrentTopActivity>().Activity));
            // This line must follow the dialog and toast registrations, because both are resolved
            // right away here.
            iocProvider.RegisterSingleton<IPromptService>(new Services.Prompt.PromptService(iocProvider.Resolve<IToastService>(), Mvx.IoCProvider.Resolve<IDialogService>()));
            iocProvider.RegisterSingleton<IStorageService>(new StorageService());
            // The clipboard service is constructed only on its first resolve.
            iocProvider.LazyConstructAndRegisterSingleton<IClipboardService, ClipboardService>();
            iocProvider.RegisterSingleton<INotificationsPermission>(new DroidNotificationsPermission(() => iocProvider.Resolve<IMvxAndroidCurrentTopActivity>().Activity));
        }

        protected override ILoggerProvider CreateLogProvider()
        {
            return NullLoggerProvider.Instance;
        }

        protected override ILoggerFactory CreateLogFactory()
        {
            return NullLoggerFactory.Instance;
        }

        protected override void InitializeLastChance(IMvxIoCProvider iocProvider)
        {
            base.InitializeLastChance(iocProvider);
            // These run after the framework's own late setup. LocationService resolves the
            // location watcher and prompt service registered in InitializeFirstChance.
            iocProvider.RegisterSingleton<IPushService>(new PushService(ApplicationContext, BasePushService.ProductionEnvironment));
            iocProvider.RegisterSingleton<ILocationService>(new LocationService(iocProvider.Resolve<IMvxLocationWatcher>(), Mvx.IoCProvider.Resolve<IPromptService>()));
        }
    }
}

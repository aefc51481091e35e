/*
 * Wires up the core app's services at startup and keeps the platform it was created for in one
 * static property. Initialize registers every service and model interface with the MvvmCross IoC
 * container and then names MainViewModel as the start screen. Interfaces added with RegisterType
 * get a new instance on each resolve. The navigation cache and the cryptography service are single
 * shared instances. ImageService is built only on first request.
 */
using Pridavex.Core.Infrastructure.Enums;
using Pridavex.Core.Interfaces.Cryptography;
using Pridavex.Core.Misc.MvvmCross;
using Pridavex.Core.Services;
using Pridavex.Core.Services.Cryptography;
using Pridavex.Core.Services.Graphics;
using Pridavex.Core.Services.Interfaces;
using MvvmCross;
using MvvmCross.IoC;
using MvvmCross.ViewModels;
using Pridavex.Core.ViewModels;
using Pridavex.Core.ViewModels.TokenGeneration;

namespace Pridavex.Core
{
    public class App : MvxApplication
    {
        #region Properties

        /// <summary>
        /// Static, so every App instance shares it, and the last constructor that takes a platform
        /// sets it; the parameterless constructor leaves it unchanged.
        /// </summary>
        public static Platform Platform { get; private set; }

        #endregion
        
        
        #region Constructor

        public App()
        {
        }


        public App(Platform platform)
        {
            Platform = platform;
        }

        #endregion
        
        
        #region Methods

        public override void Initialize()
        {
            //Register other IOC
            Mvx.IoCProvider.RegisterType<ITokenService, TokenService>();
            Mvx.IoCProvider.RegisterType<ITokenGenerationModel, TokenGenerationModel>();
            Mvx.IoCProvider.RegisterType<IOneTimePasswordProvider, OneTimePasswordProvider>();
            Mvx.IoCProvider.RegisterType<ITOTPAlgorithmTimePeriodService, TOTPAlgorithmTimePeriodService>();
            Mvx.IoCProvider.RegisterType<ITokenValidationService, TokenValidationService>();
            Mvx.IoCProvider.RegisterType<ILoginAccountModel, LoginAccountModel>();
            
            // Ready-made instances registered as singletons, so every resolve returns this same
            // object.
            Mvx.IoCProvider.RegisterSingleton<IMvxNavigationCache>(new MvxNavigationCache());
            Mvx.IoCProvider.RegisterSingleton<ICryptographyService>(new CryptographyService());
            
            // ImageService is not built until something first resolves IImageService; after that
            // the one instance is reused.
            Mvx.IoCProvider.LazyConstructAndRegisterSingleton<IImageService, ImageService>();

            // Registered last, after the services that view models may resolve.
            RegisterAppStart<MainViewModel>();
        }

        #endregion
    }
}

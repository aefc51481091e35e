/*
 * Gives view models a shared parameter, logging, navigation access and a loading overlay state.
 * Prepare stores the navigation parameter. SaveStateToBundle serializes it into the bundle under
 * "TParameter", and ReloadFromBundle reads it back, so the parameter survives state restore. The
 * non-generic variant uses bool as its parameter type.
 */
using Pridavex.Core.Diagnostics;
using System.Threading.Tasks;
using Pridavex.Core.Infrastructure.Helpers;
using Pridavex.Core.Misc.MvvmCross;
using Microsoft.Extensions.Logging;
using MvvmCross;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;

namespace Pridavex.Core.ViewModels
{
    public abstract class BaseViewModel : BaseViewModel<bool>
    {
        protected BaseViewModel()
        {
        }
    }
    
    public abstract class BaseViewModel<TParameter> : MvxViewModel<TParameter>, IBaseViewModel 
    {
        #region Fields

        /// <summary>
        /// Static per closed generic type, so each TParameter gets its own logger instance.
        /// </summary>
        readonly static ILogger Log = CoreLoggerFactory.Default.CreateLogger<BaseViewModel<TParameter>>();

        #endregion

        #region Properties

        public string DisplayTitle { get; set; }

        public TParameter Parameter { get; protected set; }
        /// <summary>
        /// Resolved from the container on every access, not cached.
        /// </summary>
        public IMvxNavigationService NavigationService => Mvx.IoCProvider.Resolve<IMvxNavigationService>();
        public IMvxNavigationCache MvxNavigationCache => Mvx.IoCProvider.Resolve<IMvxNavigationCache>();

        #endregion

        #region Constructor

        protected BaseViewModel()
        {
            Log.LogDebug("Created {viewModelType}", GetType().Name);
        }


        #endregion


        #region Methods

        /// <summary>
        /// For some reasons Parameter is not populated for some ViewModels (especially in Full framework app version after iOS/Android app switch)
        /// </summary>
        /// <param name="parameter"></param>
        public override void Prepare(TParameter parameter)
        {
            Parameter = parameter;
        }


        protected override void SaveStateToBundle(IMvxBundle bundle)
        {
            base.SaveStateToBundle(bundle);

            // For a value type such as bool this check always passes, so the parameter is always
            // saved.
            if (Parameter != null)
                bundle.Data["TParameter"] = SerializeHelper.SerializeObject(Parameter);
        }


        protected override void ReloadFromBundle(IMvxBundle bundle)
        {
            base.ReloadFromBundle(bundle);

            // Without the key, Parameter keeps whatever value it had.
            if (bundle.Data.ContainsKey("TParameter"))
            {
                string strParameter = bundle.Data["TParameter"];
                Parameter = SerializeHelper.DeserializeObject<TParameter>(strParameter);
            }
        }


        /// <summary>
        /// Closing this view model through the navigation service; the returned task carries the
        /// service's result.
        /// </summary>
        public virtual Task<bool> OnBackPressed()
        {
            return NavigationService.Close(this);
        }

        bool showBlockingLoader;
        public virtual bool ShowBlockingLoader
        {
            get => showBlockingLoader;
            set
            {
                SetProperty(ref showBlockingLoader, value);

                // Turning the loader off also clears its message, so a stale message is not shown
                // next time.
                if (!showBlockingLoader)
                {
                    LoadingMessage = string.Empty;
                }
            }
        }

        string loadingMessage;
        public string LoadingMessage
        {
            get => loadingMessage;
            set
            {
                loadingMessage = value;
                RaisePropertyChanged();
            }
        }

        #endregion
    }
}

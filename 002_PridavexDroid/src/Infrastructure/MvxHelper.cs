using MvvmCross;
using MvvmCross.Platforms.Android.Core;
using MvvmCross.Platforms.Android.Views;

namespace Pridavex.Droid.Infrastructure
{
    public static class MvxHelper
    {
        /// <summary>
        /// Finishes the framework setup first when it has not run yet, for example when the app is
        /// woken by a push without an activity.
        /// </summary>
        public static T EnsureResolve<T>() where T : class
        {
            MvxAndroidSetupSingleton.EnsureSingletonAvailable(MvxAndroidApplication.Instance).EnsureInitialized();
            return Mvx.IoCProvider.Resolve<T>();
        }
    }
}

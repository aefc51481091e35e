// Stand-in for MvvmCross's Android application: runs the setup when the app is created.
using Android.App;
using Android.Runtime;
using MvvmCross.Platforms.Android.Core;
using MvvmCross.ViewModels;

namespace MvvmCross.Platforms.Android.Views
{
    public class MvxAndroidApplication : Application
    {
        protected MvxAndroidApplication(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
            Instance = this;
        }

        public static MvxAndroidApplication Instance { get; private set; }
    }

    /// <summary>
    /// OnCreate runs the whole setup synchronously, so everything is registered before the first
    /// activity is constructed.
    /// </summary>
    public class MvxAndroidApplication<TMvxAndroidSetup, TApplication> : MvxAndroidApplication
        where TMvxAndroidSetup : MvxAndroidSetup<TApplication>, new()
        where TApplication : class, IMvxApplication, new()
    {
        protected MvxAndroidApplication(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public override void OnCreate()
        {
            base.OnCreate();
            MvxAndroidSetupSingleton.RegisterSetupType(typeof(TMvxAndroidSetup));
            MvxAndroidSetupSingleton.EnsureSingletonAvailable(this).EnsureInitialized();
        }
    }
}

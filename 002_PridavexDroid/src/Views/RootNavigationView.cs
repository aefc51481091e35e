using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using MvvmCross;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using Pridavex.Core.Infrastructure.Helpers;
using Pridavex.Core.Resources;
using Pridavex.Core.Services.Interfaces;
using Pridavex.Core.ViewModels;
using Pridavex.Droid.Misc.MvvmCross;
using Pridavex.Droid.Services;

namespace Pridavex.Droid.Views
{
    /// <summary>
    /// The launcher: hosts the fragments in its content frame, starts the app, and opens a sign-in
    /// request carried in the intent of a notification.
    /// </summary>
    [Activity(MainLauncher = true, Theme = "@style/AppTheme", LaunchMode = LaunchMode.SingleTop)]
    [MvxActivityPresentation]
    public class RootNavigationView : BaseActivity<RootNavigationViewModel>
    {
        private const int SettingsMenuItemId = 1;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.root_navigation_activity);
            EnqueueStartup(bundle);
            ProcessRequestFromIntent(Intent);
        }

        protected override void OnNewIntent(Intent intent)
        {
            base.OnNewIntent(intent);
            ProcessRequestFromIntent(intent);
        }

        /// <summary>
        /// The request is processed once setup is done, after the start screen is queued.
        /// </summary>
        private static void ProcessRequestFromIntent(Intent intent)
        {
            var content = intent?.GetStringExtra(PridavexFirebaseMessagingService.ContentBundleKey);
            if (string.IsNullOrEmpty(content))
                return;

            intent.RemoveExtra(PridavexFirebaseMessagingService.ContentBundleKey);
            GlobalSetupMonitor.Instance.EnqueuePostSetupTask(() =>
            {
                var auth = SerializeHelper.DeserializeObject<Auth>(content);
                return Mvx.IoCProvider.Resolve<IPushService>().ProcessConfirmationRequest(auth);
            });
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            menu.Add(0, SettingsMenuItemId, 100, Lang.Settings);
            return base.OnCreateOptionsMenu(menu);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == SettingsMenuItemId)
            {
                ViewModel.GoToSettingsCommand.Execute(null);
                return true;
            }

            return base.OnOptionsItemSelected(item);
        }

        /// <summary>
        /// The visible fragment handles back first; the activity's view model only when the
        /// fragment does not.
        /// </summary>
        public override async void OnBackPressed()
        {
            var fragment = SupportFragmentManager.Fragments.LastOrDefault(f => f.IsVisible) as IBaseFragment;
            if (fragment != null && await fragment.OnBackPressed())
                return;

            base.OnBackPressed();
        }
    }
}

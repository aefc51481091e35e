using Android.App;
using Android.Content;
using Android.Views;
using Android.Views.InputMethods;
using MvvmCross;
using MvvmCross.Platforms.Android;

namespace Pridavex.Droid.Infrastructure
{
    public static class AndroidHelper
    {
        public static void HideKeyboard(View view)
        {
            var inputMethodManager = (InputMethodManager)Application.Context.GetSystemService(Context.InputMethodService);
            inputMethodManager?.HideSoftInputFromWindow(view.WindowToken, HideSoftInputFlags.None);
        }

        /// <summary>
        /// The app is in front while one of its activities is the current top activity.
        /// </summary>
        public static bool IsAppInForeground(Context context)
        {
            return Mvx.IoCProvider.TryResolve<IMvxAndroidCurrentTopActivity>(out var topActivity)
                   && topActivity.Activity != null;
        }

        /// <summary>
        /// Turns the screen on for a short while so that an arriving request is seen.
        /// </summary>
        public static void WakeUpLockScreen(string tag)
        {
            const long wakeTimeoutInMs = 5000;

            var powerManager = (Android.OS.PowerManager)Application.Context.GetSystemService(Context.PowerService);
            var wakeLock = powerManager?.NewWakeLock(Android.OS.WakeLockFlags.ScreenBright | Android.OS.WakeLockFlags.AcquireCausesWakeup, tag);
            wakeLock?.Acquire(wakeTimeoutInMs);
        }

        public static NotificationManager GetNotificationManager()
        {
            return NotificationManager.FromContext(Application.Context);
        }
    }
}

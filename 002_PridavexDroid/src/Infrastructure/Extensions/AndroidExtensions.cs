/*
 * Small helpers for activities and views. One runs an action on the UI thread of a live activity
 * and logs its errors, one converts an XColor to an Android colour, and one sets equal padding on
 * all four sides.
 */
using Android.App;
using Android.Views;
using Microsoft.Extensions.Logging;
using Pridavex.Core.Diagnostics;
using Pridavex.Core.Resources.Styles;

namespace Pridavex.Droid.Infrastructure.Extensions
{
    public static class AndroidExtensions
    {
        private static readonly ILogger Log = CoreLoggerFactory.Default.CreateLogger(nameof(AndroidExtensions));

        /// <summary>
        /// Does nothing for a missing or finishing activity; exceptions of the action are logged.
        /// </summary>
        public static void SafeRunOnUiThread(this Activity activity, Action action)
        {
            // This check runs on the calling thread before posting. An activity that starts
            // finishing after the post still runs the action.
            if (activity == null || activity.IsFinishing)
                return;

            activity.RunOnUiThread(() =>
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    // The exception is logged and swallowed, so a failing action does not crash
                    // the UI thread.
                    Log.LogError(e, "Failed on the UI thread");
                }
            });
        }

        /// <summary>
        /// Argb takes alpha first, so the channels are passed in A, R, G, B order.
        /// </summary>
        public static Android.Graphics.Color ToAndroidColor(this XColor color)
            => Android.Graphics.Color.Argb(color.A, color.R, color.G, color.B);

        public static void SetPaddings(this View view, int padding)
            => view.SetPadding(padding, padding, padding, padding);
    }
}

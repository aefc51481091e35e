/*
 * Checks whether Google Play Services can be used on this device and returns true only when it
 * reports success. On any other state it returns false. If the state is one the user can fix, it
 * first shows Play's own error dialog over the current top activity and prefixes the dialog's
 * message with "Push Notifications for ". Any exception while building or showing that dialog is
 * logged and swallowed, and the result is still false.
 */
using System;
using Android.App;
using Android.Gms.Common;
using Pridavex.Core.Diagnostics;
using Microsoft.Extensions.Logging;
using MvvmCross;
using MvvmCross.Platforms.Android;

namespace Pridavex.Droid.Services
{
    public class GooglePlayServices
    {
        private static readonly ILogger Log = CoreLoggerFactory.Default.CreateLogger<GooglePlayServices>();

        /// <summary>
        /// Request code given to the error dialog, so the activity result for that resolution can
        /// be told apart from other requests.
        /// </summary>
        public const int PlayServicesResolutionRequest = 1972;

        public static bool CheckAvailable()
        {
            var googleApiInstance = GoogleApiAvailability.Instance;
            int playServicesAvailabilityState = googleApiInstance.IsGooglePlayServicesAvailable(Application.Context);

            if (playServicesAvailabilityState != ConnectionResult.Success)
            {
                try
                {
                    if (googleApiInstance.IsUserResolvableError(playServicesAvailabilityState))
                    {
                        var currentActivity = Mvx.IoCProvider.Resolve<IMvxAndroidCurrentTopActivity>().Activity;
                        var dialog = googleApiInstance.GetErrorDialog(currentActivity, playServicesAvailabilityState, PlayServicesResolutionRequest);
                        dialog.Show();

                        // The dialog is looked up after Show, when its view hierarchy exists, and
                        // its standard message text view is rewritten in place.
                        var textView = dialog.FindViewById<Android.Widget.TextView>(Android.Resource.Id.Message);
                        textView.Text = "Push Notifications for " + textView.Text;
                    }
                }
                catch (Exception ex)
                {
                    Log.LogError(ex, ex.Message);
                }

                return false;
            }

            return true;
        }
    }
}

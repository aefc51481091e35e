// Stand-in for Firebase Cloud Messaging (messages and tokens come from Phone) and Google Play services availability (always available).
using Android.App;
using Android.Content;
using AndroidX.AppCompat.App;

namespace Firebase.Messaging
{
    public class FirebaseMessagingService : Service
    {
        public FirebaseMessagingService() { }

        public virtual void OnMessageReceived(RemoteMessage message) { }

        public virtual void OnNewToken(string token) { }
    }

    public class RemoteMessage : Java.Lang.Object
    {
        public RemoteMessage(IDictionary<string, string> data, string from = null, string messageId = null)
        {
            Data = data ?? new Dictionary<string, string>();
            From = from;
            MessageId = messageId ?? Guid.NewGuid().ToString("N");
        }

        public IDictionary<string, string> Data { get; }
        public string From { get; }
        public string MessageId { get; }
    }
}

namespace Android.Gms.Common
{
    public static class ConnectionResult
    {
        public const int Success = 0;
    }

    public class GoogleApiAvailability : Java.Lang.Object
    {
        private GoogleApiAvailability() { }

        public static GoogleApiAvailability Instance { get; } = new();

        public int IsGooglePlayServicesAvailable(Context context) => ConnectionResult.Success;

        /// <summary>
        /// Every code counts as not resolvable here, whereas the real class says yes for codes such
        /// as a missing or outdated Play services install.
        /// </summary>
        public bool IsUserResolvableError(int errorCode) => false;

        public Dialog GetErrorDialog(Activity activity, int errorCode, int requestCode)
            => new AlertDialog.Builder(activity).SetMessage($"Google Play services error {errorCode}").Create();
    }
}

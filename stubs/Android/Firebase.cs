// Stand-in for Firebase Cloud Messaging (messages and tokens come from Phone) and Google Play services availability (always available).
using Android.App;
using Android.Content;
using AndroidX.AppCompat.App;

namespace Firebase.Messaging
{
    public class FirebaseMessagingService : Service
    {
        public FirebaseMessagingService() { }

        protected FirebaseMessagingService(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public virtual void OnMessageReceived(RemoteMessage message) { }

        public virtual void OnNewToken(string token) { }
    }

    public class RemoteMessage : Java.Lang.Object
    {
        private readonly Notification notification;

        public RemoteMessage(IDictionary<string, string> data, string from = null, string messageId = null, string title = null, string body = null)
        {
            Data = data ?? new Dictionary<string, string>();
            From = from;
            MessageId = messageId ?? Guid.NewGuid().ToString("N");
            if (title != null || body != null)
                notification = new Notification(title, body);
        }

        public IDictionary<string, string> Data { get; }
        public string From { get; }
        public string MessageId { get; }

        public Notification GetNotification() => notification;

        public class Notification : Java.Lang.Object
        {
            internal Notification(string title, string body)
            {
                Title = title;
                Body = body;
            }

            public string Title { get; }
            public string Body { get; }
        }
    }
}

namespace Android.Gms.Common
{
    public static class ConnectionResult
    {
        public const int Success = 0;
        public const int ServiceMissing = 1;
        public const int ServiceVersionUpdateRequired = 2;
        public const int ServiceDisabled = 3;
    }

    public class GoogleApiAvailability : Java.Lang.Object
    {
        private GoogleApiAvailability() { }

        public static GoogleApiAvailability Instance { get; } = new();

        public int IsGooglePlayServicesAvailable(Context context) => ConnectionResult.Success;

        public bool IsUserResolvableError(int errorCode) => errorCode is ConnectionResult.ServiceMissing or ConnectionResult.ServiceVersionUpdateRequired or ConnectionResult.ServiceDisabled;

        public Dialog GetErrorDialog(Activity activity, int errorCode, int requestCode)
            => new AlertDialog.Builder(activity).SetMessage($"Google Play services error {errorCode}").Create();
    }
}

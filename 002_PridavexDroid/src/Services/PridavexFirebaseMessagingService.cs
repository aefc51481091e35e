/*
 * Receives Firebase Cloud Messaging pushes and turns each one into an in-app confirmation or a
 * notification with approve and deny buttons. OnMessageReceived reads the content and message
 * values from the data payload and queues ProcessPushAsync until global setup has run. That method
 * deserializes the content as Auth, completes the shared PushAwaiter, and then either hands the
 * request to IPushService in the foreground or posts a local notification. The notification
 * buttons broadcast to NotificationResponseBroadcastReceiver, which maps the tapped action to an
 * allow or deny answer for the same push service. New tokens are saved through PushDataStorage
 * after setup.
 */
using Firebase.Messaging;
using System;
using Android.Content;
using System.Linq;
using Pridavex.Core.Diagnostics;
using Pridavex.Core.Infrastructure.Helpers;
using Pridavex.Core.Resources;
using Pridavex.Core.Services;
using Pridavex.Core.Services.Interfaces;
using Pridavex.Core.Services.PromptService;
using Pridavex.Core.ViewModels;
using System.Threading.Tasks;
using AndroidX.Core.App;
using global::Android.App;
using Pridavex.Core;
using Pridavex.Droid.Infrastructure;
using Pridavex.Droid.Misc.MvvmCross;
using Pridavex.Droid.Views;
using Microsoft.Extensions.Logging;
using MvvmCross;
using NotificationPriority = global::Android.App.NotificationPriority;

namespace Pridavex.Droid.Services
{
    /// <summary>
    /// The exported service with the MESSAGING_EVENT intent filter is how Firebase delivers
    /// incoming messages and new tokens to this class.
    /// </summary>
    [Service(Exported = true)]
    [IntentFilter(new[] { "com.google.firebase.MESSAGING_EVENT" })]
    public class PridavexFirebaseMessagingService : FirebaseMessagingService
    {
        private static readonly ILogger Log = CoreLoggerFactory.Default.CreateLogger<PridavexFirebaseMessagingService>();

        // Fixed channel id, so every notification posted here uses the one channel that is created
        // on Android 8 and later.
        private const string NotificationChannelId = "passly_channel_id_01";
        // The notification button intents carry these action strings, and the receiver's switch
        // matches on them, so both sides must read these same constants.
        public const string ConfirmIntentAction = "com.passly.authenticator.YES_ACTION";
        public const string DeclineIntentAction = "com.passly.authenticator.NO_ACTION";

        // Extra keys shared by the notification intents and the receiver. ContentBundleKey is also
        // the key read from the push data payload.
        public const string NotificationIdBundleKey = "notificationId";
        public const string ContentBundleKey = "content";
        private const string MessageBundleKey = "message";

        // Tag passed to AndroidHelper.WakeUpLockScreen when a background push turns the screen on.
        private const string Tag = "PridavexFirebaseMessagingServiceScreenLockTag";

        public override void OnMessageReceived(RemoteMessage message)
        {
            Log.LogDebug("OnMessageReceived");
            base.OnMessageReceived(message);
            // While PushAwaiter reports cancellation, incoming pushes are dropped before any
            // payload is read.
            if (PushAwaiter.IsCanceled)
            {
                return;
            }

            (string, string) pushData = default;

            // Either key may be absent; a missing content key leaves null, which the processor
            // treats as an unknown message.
            if (message.Data.ContainsKey(ContentBundleKey))
            {
                var data = message.Data[ContentBundleKey];
                Log.LogInformation("{key} received", ContentBundleKey);
                Log.LogDebug("Parsed {key}", ContentBundleKey);
                pushData.Item1 = data;
            }

            if (message.Data.ContainsKey(MessageBundleKey))
            {
                var msg = message.Data[MessageBundleKey];
                Log.LogInformation("{key}: {content}", MessageBundleKey, msg);
                Log.LogDebug("Parsed {key}", MessageBundleKey);
                pushData.Item2 = msg;
            }

            // The work waits in GlobalSetupMonitor's post-setup queue because ProcessPushAsync
            // resolves its services from the MvvmCross container. The tuple is a value type, so
            // the lambda keeps the values as they were read here.
            GlobalSetupMonitor.Instance.EnqueuePostSetupTask(() => ProcessPushAsync(pushData, message));
        }

        // Needs both IPushService and IPromptService to resolve; otherwise it only logs an error
        // and the push is not handled. Null or empty content cancels the awaiter. Valid content is
        // processed in the app while it is in the foreground, and otherwise becomes a local
        // notification that also wakes the screen.
        private async Task ProcessPushAsync((string, string) pushData, RemoteMessage remoteMessage)
        {
            if (Mvx.IoCProvider.TryResolve(out IPushService pushService) &&
                Mvx.IoCProvider.TryResolve(out IPromptService promptService))
            {
                if (string.IsNullOrEmpty(pushData.Item1))
                {
                    PushAwaiter.TaskCompletionSource.TrySetCanceled();
                    Log.LogError("Unknown message content from {from}: {id}", remoteMessage.From, remoteMessage.MessageId);
                    return;
                }

                try
                {
                    // A deserialization failure here lands in the catch below and faults the
                    // awaiter.
                    var data = SerializeHelper.DeserializeObject<Auth>(pushData.Item1);

                    // Only the first completion of the source takes effect. If the source was
                    // already cancelled or completed, this call returns false and changes nothing.
                    PushAwaiter.TaskCompletionSource.TrySetResult(true);

                    if (PushAwaiter.IsCanceled)
                    {
                        return;
                    }

                    // The loading indicator stays up until ProcessConfirmationRequest finishes,
                    // because the using scope spans the await.
                    if (AndroidHelper.IsAppInForeground(BaseContext))
                    {
                        using var loading = promptService?.ShowDisposableLoading(Lang.FetchingAccountInfo);
                        await pushService.ProcessConfirmationRequest(data);
                    }
                    else
                    {
                        // The notification id comes from the realm's hash, so two pushes for the
                        // same HomeRealm get the same id. The second Notify then replaces the
                        // first notification, and its pending intents are updated in place.
                        int id = data.HomeRealm.GetHashCode();
                        SendLocalNotification(BaseContext, pushData.Item1, pushData.Item2, id);
                        //show screen if device is locked
                        AndroidHelper.WakeUpLockScreen(Tag);
                    }
                }
                catch (Exception ex)
                {
                    // Has effect only if TrySetResult above has not already completed the source.
                    // A failure after that point is logged but leaves the awaiter successful.
                    PushAwaiter.TaskCompletionSource.TrySetException(ex);
                    Log.LogError(ex, ex.Message);
                }
            }
            else
            {
                // Nothing is retried here; a push that arrives while either service is
                // unregistered is only logged.
                Log.LogError("Unable to resolve {interface1} or {interface2}", nameof(IPushService), nameof(IPromptService));
            }
        }

        // Builds and posts one notification under the given id. Tapping the body opens
        // RootNavigationView with the serialized content. The Deny and Approve buttons broadcast
        // intents that carry the content and the id, which lets the receiver cancel this same
        // notification.
        private void SendLocalNotification(Context context, string serializedContent, string message, int hashCode)
        {
            var notificationManager = AndroidHelper.GetNotificationManager();
            Intent GetNewIntent()
            {
                // A launcher-style intent with ReorderToFront brings an existing
                // RootNavigationView instance forward instead of stacking a new one.
                var eintent = new Intent(context, typeof(RootNavigationView));
                eintent.SetAction(Intent.ActionMain);
                eintent.AddCategory(Intent.CategoryLauncher);
                eintent.SetFlags(ActivityFlags.NewTask | ActivityFlags.ReorderToFront);
                eintent.PutExtra(ContentBundleKey, serializedContent);

                return eintent;
            }

            void SetupNotificationChannel()
            {
                // Max importance lets the notification appear as a heads-up alert on Android 8 and
                // later.
                var channel = new NotificationChannel(NotificationChannelId, "Authenticator Push Notifications", NotificationImportance.Max);
                channel.EnableLights(true);
                channel.LightColor = Android.Graphics.Color.Red;
                // The pattern alternates off and on times in milliseconds, starting with an off
                // delay. Nine entries of 500 give five pauses and four half-second buzzes.
                channel.SetVibrationPattern(new[] { 500L, 500L, 500L, 500L, 500L, 500L, 500L, 500L, 500L });
                channel.EnableVibration(true);
                notificationManager.CreateNotificationChannel(channel);
            }

            Intent GetActionIntent(string intentAction)
            {
                // Explicit intent to the receiver in this file, so only that class handles the
                // button taps.
                var confirmIntent = new Intent(context, typeof(NotificationResponseBroadcastReceiver));
                confirmIntent.PutExtra(ContentBundleKey, serializedContent);
                confirmIntent.PutExtra(NotificationIdBundleKey, hashCode);
                confirmIntent.SetAction(intentAction);

                return confirmIntent;
            }

            PendingIntent GetBroadcastIntent(Intent actionIntent)
            {
                // Both action intents share the notification's id as request code and differ only
                // by action, so Android keeps them as separate pending intents; UpdateCurrent
                // refreshes their extras for the newest push of the same realm only.
                return PendingIntent.GetBroadcast(
                    this,
                    hashCode,
                    actionIntent,
                    PendingIntentFlags.UpdateCurrent | PendingIntentFlags.Mutable
                );
            }

            var newEventIntent = GetNewIntent();
            // Notification channels exist only from Android 8 (API 26). Older versions rely on the
            // builder's priority set below.
            if (Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.O)
            {
                SetupNotificationChannel();
            }
            var notificationCompatBuilder = new NotificationCompat.Builder(context, NotificationChannelId);
            var pendingIntentFlags = PendingIntentFlags.UpdateCurrent | PendingIntentFlags.Mutable;
            // SetAutoCancel removes the notification when its body is tapped. Max priority covers
            // pre-channel devices, and Public visibility shows the full content on the lock
            // screen.
            notificationCompatBuilder
                .SetAutoCancel(true)
                .SetSmallIcon(Resource.Mipmap.icon)
                .SetPriority((int)NotificationPriority.Max)
                .SetContentText(message)
                .SetVisibility((int)NotificationVisibility.Public)
                .SetSound(Android.Provider.Settings.System.DefaultNotificationUri)
                .SetStyle(new NotificationCompat.BigTextStyle().BigText(message))
                .SetContentIntent(
                    PendingIntent.GetActivity(
                        context,
                        hashCode,
                        newEventIntent,
                        pendingIntentFlags)
                );

            // Actions appear in the order they are added, so Deny is shown before Approve.
            var denyIntent = GetActionIntent(DeclineIntentAction);
            var denyActionIntent = GetBroadcastIntent(denyIntent);
            notificationCompatBuilder.AddAction(new NotificationCompat.Action(Resource.Drawable.icon_delete, new Java.Lang.String(Lang.Deny), denyActionIntent));

            var confirmIntent = GetActionIntent(ConfirmIntentAction);
            var confirmActionIntent = GetBroadcastIntent(confirmIntent);
            notificationCompatBuilder.AddAction(new NotificationCompat.Action(Resource.Drawable.icon_confirm, new Java.Lang.String(Lang.Approve), confirmActionIntent));

            notificationManager.Notify(hashCode, notificationCompatBuilder.Build());
        }

        // Called when Firebase issues a new registration token. Storing it waits for global setup
        // because IStorageService is resolved from the container.
        public override void OnNewToken(string token)
        {
            base.OnNewToken(token);
            GlobalSetupMonitor.Instance.EnqueuePostSetupTask(() =>
            {
                var pushDataStorage = new PushDataStorage(Mvx.IoCProvider.Resolve<IStorageService>());
                pushDataStorage.SzToken = token;
                return Task.CompletedTask;
            });
        }
    }

    /// <summary>
    /// Handles taps on the notification's Deny and Approve buttons. It clears the notification,
    /// then queues the answer for processing after global setup.
    /// </summary>
    [BroadcastReceiver(Name = "com.jalvonia.authenticator.NotificationResponseBroadcastReceiver")]
    public class NotificationResponseBroadcastReceiver : BroadcastReceiver
    {
        private static readonly ILogger Log = CoreLoggerFactory.Default.CreateLogger<NotificationResponseBroadcastReceiver>();

        public override void OnReceive(Context context, Intent intent)
        {
            try
            {
                // A missing id reads as 0, so Cancel then targets notification id 0.
                var notificationId = intent.GetIntExtra(PridavexFirebaseMessagingService.NotificationIdBundleKey, 0);

                NotificationManagerCompat.From(context).Cancel(notificationId);

                var action = intent.Action;
                var intentContent = intent.GetStringExtra(PridavexFirebaseMessagingService.ContentBundleKey);

                // Without content there is nothing to answer, so the tap only dismisses the
                // notification.
                if (intentContent == null)
                {
                    return;
                }

                GlobalSetupMonitor.Instance.EnqueuePostSetupTask(() =>
                {
                    return ProceedLoginRequestAsync((action, intentContent));
                });
            }
            catch (Exception ex)
            {
                Log.LogError(ex, ex.Message);
            }
        }

        /// <summary>
        /// Deserializes the stored content as Auth again and sends it with the answer chosen by the
        /// tapped action.
        /// </summary>
        private static async Task ProceedLoginRequestAsync((string intentAction, string intentContent) intentDataTuple)
        {
            var pushService = Mvx.IoCProvider.Resolve<IPushService>();
            var data = SerializeHelper.DeserializeObject<Auth>(intentDataTuple.intentContent);
            // ConfirmIntentAction gives Allow and DeclineIntentAction gives Deny. Any other action
            // produces a null answer, which is passed on unchanged.
            var response = intentDataTuple.intentAction switch
            {
                PridavexFirebaseMessagingService.ConfirmIntentAction => new AuthAnswer(AuthAnswer.Answer.Allow),
                PridavexFirebaseMessagingService.DeclineIntentAction => new AuthAnswer(AuthAnswer.Answer.Deny),
                _ => null
            };
            await pushService.ProcessConfirmationRequest(data, response);
        }
    }
}

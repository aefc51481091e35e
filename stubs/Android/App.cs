// Stand-in for Android.App: activities, the application and its lifecycle callbacks, services, dialogs, notifications, pending intents, component attributes.
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.StandIn;
using Android.Views;
using Android.Widget;

namespace Android.App
{
    internal enum ActivityState
    {
        Initialized,
        Created,
        Started,
        Resumed,
        Paused,
        Stopped,
        Destroyed
    }

    /// <summary>
    /// A screen. The base lifecycle methods report to the application's lifecycle callbacks, as on a phone.
    /// </summary>
    public class Activity : ContextWrapper
    {
        private Window window;
        private bool menuPending;

        public Activity() : base((Context)null) { }

        internal ActivityState State { get; set; }

        public Intent Intent { get; set; }

        public string Title { get; set; }

        public bool IsFinishing { get; private set; }

        /// <summary>
        /// Always false in this stub; on Android it is true while the activity is being destroyed
        /// to be recreated for a configuration change.
        /// </summary>
        public bool IsChangingConfigurations => false;

        public Application Application => Phone.Application;

        public Window Window => window ??= new Window(this);

        public virtual MenuInflater MenuInflater => new MenuInflater(this);

        public LayoutInflater LayoutInflater => LayoutInflater.From(this);

        /// <summary>
        /// The options menu as last built from OnCreateOptionsMenu/OnPrepareOptionsMenu.
        /// </summary>
        public IMenu OptionsMenu { get; private set; }

        protected virtual void OnCreate(Bundle savedInstanceState) => Phone.Application?.Dispatch(c => c.OnActivityCreated(this, savedInstanceState));

        protected virtual void OnStart() => Phone.Application?.Dispatch(c => c.OnActivityStarted(this));

        protected virtual void OnResume() => Phone.Application?.Dispatch(c => c.OnActivityResumed(this));

        protected virtual void OnPause() => Phone.Application?.Dispatch(c => c.OnActivityPaused(this));

        protected virtual void OnStop() => Phone.Application?.Dispatch(c => c.OnActivityStopped(this));

        protected virtual void OnDestroy() => Phone.Application?.Dispatch(c => c.OnActivityDestroyed(this));

        protected virtual void OnNewIntent(Intent intent) { }

        /// <summary>
        /// Inflates into the content frame without going through SetContentView(View).
        /// </summary>
        public virtual void SetContentView(int layoutResID)
        {
            Window.Content.RemoveAllViews();
            LayoutInflater.Inflate(layoutResID, Window.Content, true);
        }

        public virtual void SetContentView(View view)
        {
            Window.Content.RemoveAllViews();
            if (view != null)
                Window.Content.AddView(view);
        }

        public T FindViewById<T>(int id) where T : View => Window.DecorView.FindViewById<T>(id);

        /// <summary>
        /// Runs at once on the main thread, otherwise queues to it.
        /// </summary>
        public void RunOnUiThread(Action action) => Phone.RunOrPost(action);

        public virtual void Finish()
        {
            if (IsFinishing)
                return;
            IsFinishing = true;
            Phone.Post(() => ActivityManager.Finish(this));
        }

        public virtual void OnBackPressed() => Finish();

        public virtual bool OnCreateOptionsMenu(IMenu menu) => true;

        public virtual bool OnPrepareOptionsMenu(IMenu menu) => true;

        public virtual bool OnOptionsItemSelected(IMenuItem item) => false;

        /// <summary>
        /// The menu is built again on the main thread.
        /// </summary>
        public void InvalidateOptionsMenu()
        {
            lock (this)
            {
                if (menuPending)
                    return;
                menuPending = true;
            }
            Phone.Post(() =>
            {
                lock (this)
                    menuPending = false;
                if (State != ActivityState.Destroyed)
                    BuildOptionsMenu();
            });
        }

        private void BuildOptionsMenu()
        {
            var menu = new MenuBuilder(this);
            var inflater = MenuInflater;
            if (OnCreateOptionsMenu(menu))
                CreateChildMenus(menu, inflater);
            OnPrepareOptionsMenu(menu);
            PrepareChildMenus(menu);
            OptionsMenu = menu;
        }

        internal bool PerformOptionsItemSelected(IMenuItem item) => OnOptionsItemSelected(item) || ChildItemSelected(item);

        internal virtual void CreateChildMenus(IMenu menu, MenuInflater inflater) { }

        internal virtual void PrepareChildMenus(IMenu menu) { }

        internal virtual bool ChildItemSelected(IMenuItem item) => false;

        internal virtual void OnStateChanged() { }

        internal void PerformCreate(Intent intent)
        {
            Intent = intent;
            Attach(PhoneContext.Instance);
            State = ActivityState.Created;
            // Android passes the saved Bundle when it recreates an activity; this stub always
            // passes null.
            OnCreate(null);
            OnStateChanged();
        }

        internal void PerformStart()
        {
            OnStart();
            State = ActivityState.Started;
            OnStateChanged();
        }

        internal void PerformResume()
        {
            OnResume();
            State = ActivityState.Resumed;
            OnStateChanged();
            InvalidateOptionsMenu();
        }

        internal void PerformPause()
        {
            State = ActivityState.Paused;
            OnStateChanged();
            OnPause();
        }

        internal void PerformStop()
        {
            State = ActivityState.Stopped;
            OnStateChanged();
            OnStop();
        }

        internal void PerformDestroy()
        {
            State = ActivityState.Destroyed;
            OnStateChanged();
            OnDestroy();
            foreach (var dialog in Phone.Dialogs.Where(d => d.Context == this))
                dialog.Dismiss();
        }

        internal void PerformNewIntent(Intent intent) => OnNewIntent(intent);
    }

    public class Application : ContextWrapper
    {
        private readonly List<IActivityLifecycleCallbacks> callbacks = new();

        public Application() : base((Context)null) => Phone.Application = this;

        protected Application(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
            => Phone.Application = this;

        /// <summary>
        /// The running application, or a bare phone context before one exists.
        /// </summary>
        public static Context Context => (Context)Phone.Application ?? PhoneContext.Instance;

        public virtual void OnCreate() { }

        public virtual void OnTerminate() { }

        public void RegisterActivityLifecycleCallbacks(IActivityLifecycleCallbacks callback)
        {
            lock (callbacks)
                callbacks.Add(callback);
        }

        public void UnregisterActivityLifecycleCallbacks(IActivityLifecycleCallbacks callback)
        {
            lock (callbacks)
                callbacks.Remove(callback);
        }

        internal void Dispatch(Action<IActivityLifecycleCallbacks> call)
        {
            IActivityLifecycleCallbacks[] all;
            lock (callbacks)
                all = callbacks.ToArray();
            foreach (var callback in all)
                call(callback);
        }

        public interface IActivityLifecycleCallbacks
        {
            void OnActivityCreated(Activity activity, Bundle savedInstanceState);
            void OnActivityDestroyed(Activity activity);
            void OnActivityPaused(Activity activity);
            void OnActivityResumed(Activity activity);
            void OnActivitySaveInstanceState(Activity activity, Bundle outState);
            void OnActivityStarted(Activity activity);
            void OnActivityStopped(Activity activity);
        }
    }

    public class Service : ContextWrapper
    {
        public Service() : base((Context)null) { }

        public virtual void OnCreate() { }
    }

    /// <summary>
    /// A window over the activity. While shown it is listed in Phone.Dialogs.
    /// </summary>
    public class Dialog : Java.Lang.Object, IDialogInterface
    {
        private bool created;
        private Window window;

        public Dialog(Context context) : this(context, 0) { }

        /// <summary>
        /// The theme id is ignored here; on Android it sets the theme of the dialog's context.
        /// </summary>
        public Dialog(Context context, int themeResId) => Context = context;

        public Context Context { get; }

        public Window Window => window ??= new Window(Context);

        public bool IsShowing { get; private set; }

        public string Title { get; private set; }

        public bool Cancelable { get; private set; } = true;

        public event EventHandler DismissEvent;
        public event EventHandler CancelEvent;

        protected virtual void OnCreate(Bundle savedInstanceState) { }

        public virtual void SetTitle(string title) => Title = title;

        public void SetCancelable(bool flag) => Cancelable = flag;

        public virtual void SetContentView(View view)
        {
            Window.Content.RemoveAllViews();
            if (view != null)
                Window.Content.AddView(view);
        }

        public T FindViewById<T>(int id) where T : View => Window.DecorView.FindViewById<T>(id);

        public virtual void Show() => Phone.RunOrPost(() =>
        {
            if (IsShowing)
                return;
            if (!created)
            {
                created = true;
                OnCreate(null);
            }
            IsShowing = true;
            Phone.AddWindow(this);
        });

        public virtual void Dismiss() => Phone.RunOrPost(() =>
        {
            if (!IsShowing)
                return;
            IsShowing = false;
            Phone.RemoveWindow(this);
            DismissEvent?.Invoke(this, EventArgs.Empty);
        });

        public virtual void Cancel() => Phone.RunOrPost(() =>
        {
            if (!IsShowing)
                return;
            CancelEvent?.Invoke(this, EventArgs.Empty);
            Dismiss();
        });
    }

    public enum NotificationImportance
    {
        Max = 5
    }

    public enum NotificationPriority
    {
        Max = 2
    }

    public enum NotificationVisibility
    {
        Public = 1
    }

    /// <summary>
    /// Posted notifications are listed in Phone.Notifications, the newest last.
    /// </summary>
    public sealed class NotificationManager : Java.Lang.Object
    {
        internal static readonly NotificationManager Current = new();

        private NotificationManager() { }

        public static NotificationManager FromContext(Context context) => Current;

        /// <summary>
        /// Does nothing in this stub; on Android it registers the channel with the system.
        /// </summary>
        public void CreateNotificationChannel(NotificationChannel channel)
        {
        }

        public void Notify(int id, Notification notification) => Phone.PostNotification(id, notification);

        public void Cancel(int id) => Phone.CancelNotification(id);

        public void CancelAll() => Phone.CancelNotification(null);
    }

    public class NotificationChannel : Java.Lang.Object
    {
        /// <summary>
        /// The importance is dropped here; Android keeps it on the channel.
        /// </summary>
        public NotificationChannel(string id, string name, NotificationImportance importance)
        {
            Id = id;
            Name = name;
        }

        public string Id { get; }
        public string Name { get; }
        public int LightColor { get; set; }

        /// <summary>
        /// EnableLights, EnableVibration and SetVibrationPattern have empty bodies here; on Android
        /// each sets that channel setting.
        /// </summary>
        public void EnableLights(bool lights) { }

        public void EnableVibration(bool vibration) { }

        public void SetVibrationPattern(long[] pattern) { }
    }

    /// <summary>
    /// What a posted notification shows and what tapping its body or actions fires.
    /// </summary>
    public sealed class Notification : Java.Lang.Object
    {
        internal Notification() { }

        public int Id { get; internal set; }
        public string ContentTitle { get; internal set; }
        public string ContentText { get; internal set; }
        public bool AutoCancel { get; internal set; }
        public PendingIntent ContentIntent { get; internal set; }
        public IReadOnlyList<AndroidX.Core.App.NotificationCompat.Action> Actions { get; internal set; } = Array.Empty<AndroidX.Core.App.NotificationCompat.Action>();
    }

    [Flags]
    public enum PendingIntentFlags
    {
        Mutable = 0x02000000,
        UpdateCurrent = 0x08000000
    }

    /// <summary>
    /// An intent to fire later. Intents that differ only in extras share one pending intent per request code;
    /// UpdateCurrent gives it the newest extras.
    /// </summary>
    public sealed class PendingIntent : Java.Lang.Object
    {
        private static readonly Dictionary<string, PendingIntent> Issued = new();

        private PendingIntent(bool broadcast, Intent intent)
        {
            IsBroadcast = broadcast;
            Intent = intent;
        }

        public bool IsBroadcast { get; }

        /// <summary>
        /// A copy of the intent as it will be delivered.
        /// </summary>
        public Intent Intent { get; }

        public static PendingIntent GetBroadcast(Context context, int requestCode, Intent intent, PendingIntentFlags flags)
            => Get(true, requestCode, intent, flags);

        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags)
            => Get(false, requestCode, intent, flags);

        /// <summary>
        /// No check is made that a mutability flag is among the flags, whereas recent Android
        /// releases throw IllegalArgumentException for apps targeting them when neither Mutable nor
        /// Immutable is set.
        /// </summary>
        private static PendingIntent Get(bool broadcast, int requestCode, Intent intent, PendingIntentFlags flags)
        {
            var key = $"{broadcast}|{requestCode}|{intent.FilterKey}";
            lock (Issued)
            {
                if (Issued.TryGetValue(key, out var existing))
                {
                    if ((flags & PendingIntentFlags.UpdateCurrent) != 0)
                        existing.Intent.ReplaceExtras(intent);
                    return existing;
                }
                return Issued[key] = new PendingIntent(broadcast, new Intent(intent));
            }
        }

        internal static void Clear()
        {
            lock (Issued)
                Issued.Clear();
        }

        /// <summary>
        /// Delivers the intent to its receiver, or starts its activity, on the main thread.
        /// </summary>
        public void Send()
        {
            if (IsBroadcast)
                ActivityManager.Broadcast(new Intent(Intent));
            else
                ActivityManager.Start(new Intent(Intent));
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public LaunchMode LaunchMode { get; set; }
        public ScreenOrientation ScreenOrientation { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Assembly, AllowMultiple = false)]
    public sealed class ApplicationAttribute : Attribute
    {
        public bool LargeHeap { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public sealed class ServiceAttribute : Attribute
    {
        public bool Exported { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions) => Actions = actions;

        public string[] Actions { get; }
    }
}

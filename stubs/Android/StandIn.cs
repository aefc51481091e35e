// Stand-in for the phone itself: the side of the platform the device program drives (Android.StandIn.Phone) and its main loop and activity manager.
using System.Collections.Concurrent;
using System.Reflection;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Locations;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using AndroidX.SwipeRefreshLayout.Widget;
using Firebase.Messaging;
using Google.Android.Material.Snackbar;

namespace Android.StandIn
{
    /// <summary>
    /// The phone the app runs on. Setup: DataFolder, FirebaseToken, Location, then Start. Everything the app
    /// touches runs on one main thread; the input methods run there and return when done.
    /// </summary>
    public static class Phone
    {
        private static readonly object Sync = new();
        private static readonly List<object> Windows = new();
        private static readonly List<Notification> PostedNotifications = new();
        private static readonly List<Exception> Failures = new();
        private static string dataFolder;
        private static Location location;
        private static Type launcherType;

        // ---------------------------------------------------------------- setup

        /// <summary>
        /// The app's private storage (files, shared_prefs). Created when set.
        /// </summary>
        public static string DataFolder
        {
            get
            {
                lock (Sync)
                    return dataFolder ??= Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "pridavex-phone")).FullName;
            }
            set
            {
                lock (Sync)
                    dataFolder = Directory.CreateDirectory(value).FullName;
                SharedPreferencesFile.Forget();
            }
        }

        public static string PackageName { get; set; } = "com.pridavex.authenticator";
        public static string VersionName { get; set; } = "1.0";
        public static int SdkVersion { get; set; } = 34;
        public static int ScreenWidth { get; set; } = 1080;
        public static int ScreenHeight { get; set; } = 1920;
        public static float Density { get; set; } = 2.75f;
        public static float ScaledDensity { get; set; } = 2.75f;

        /// <summary>
        /// The Firebase registration token; Start delivers it to the app's messaging service once per data folder.
        /// </summary>
        public static string FirebaseToken { get; set; }

        /// <summary>
        /// The position the phone reports; setting it raises LocationChanged.
        /// </summary>
        public static Location Location
        {
            get => location;
            set
            {
                location = value;
                LocationChanged?.Invoke(value);
            }
        }

        public static event Action<Location> LocationChanged;

        /// <summary>
        /// Hands the stand-in the app's resource table: the nested classes (Layout, Id, Menu, Drawable,
        /// Dimension, ...) of the given Resource class, and the folder holding layout/, menu/, values/.
        /// The folder defaults to "Resources" beside the class's assembly. Start does this by itself when the
        /// app assembly has a Resource class.
        /// </summary>
        public static void UseResources(Type resourceClass, string resourcesFolder = null) => ResourceTable.Use(resourceClass, resourcesFolder);

        /// <summary>
        /// The entry name of a resource id ("content_frame"), or null.
        /// </summary>
        public static string ResourceName(int id) => ResourceTable.Name(id);

        // ---------------------------------------------------------------- main thread

        public static bool IsMainThread => MainLoop.IsCurrent;

        /// <summary>
        /// Queues work to the main thread.
        /// </summary>
        public static void Post(Action action) => MainLoop.Post(action);

        /// <summary>
        /// Runs on the main thread and waits for it; inline when already there. Exceptions reach the caller.
        /// The input methods below (Tap, Type, PressBack, ...) report the app's exceptions to Errors instead.
        /// </summary>
        public static void RunOnMainThread(Action action) => MainLoop.Run(() =>
        {
            action();
            return 0;
        });

        public static T RunOnMainThread<T>(Func<T> func) => MainLoop.Run(func);

        /// <summary>
        /// A person's input: runs on the main thread; an exception from the app is a crash, reported to Errors.
        /// </summary>
        private static T Input<T>(Func<T> func, T failed = default)
        {
            try
            {
                return RunOnMainThread(func);
            }
            catch (Exception e)
            {
                ReportError(e);
                return failed;
            }
        }

        private static void Input(Action action) => Input(() =>
        {
            action();
            return true;
        });

        internal static void RunOrPost(Action action)
        {
            if (IsMainThread)
                action();
            else
                Post(action);
        }

        /// <summary>
        /// Waits until the main thread has nothing queued and nothing running. False on timeout (default 10 s).
        /// </summary>
        public static bool WaitUntilIdle(TimeSpan? timeout = null) => MainLoop.WaitIdle(timeout ?? TimeSpan.FromSeconds(10));

        /// <summary>
        /// Exceptions that escaped work on the main thread (a crash on a phone).
        /// </summary>
        public static IReadOnlyList<Exception> Errors
        {
            get { lock (Failures) return Failures.ToArray(); }
        }

        public static event Action<Exception> UnhandledException;

        internal static void ReportError(Exception e)
        {
            lock (Failures)
                Failures.Add(e);
            UnhandledException?.Invoke(e);
        }

        // ---------------------------------------------------------------- the app

        public static Application Application { get; internal set; }

        /// <summary>
        /// Starts the app as a phone does: the [Application] class is created and its OnCreate runs on the
        /// main thread, then the MainLauncher activity is started; once idle, a new FirebaseToken is delivered.
        /// </summary>
        public static void Start(Assembly app)
        {
            var types = app.GetTypes();
            if (!ResourceTable.Loaded && types.FirstOrDefault(t => t.Name == "Resource" && t.GetNestedType("Layout") != null) is { } resource)
                UseResources(resource);
            var appType = types.FirstOrDefault(t => !t.IsAbstract && typeof(Application).IsAssignableFrom(t) && t.IsDefined(typeof(ApplicationAttribute), false));
            launcherType = types.FirstOrDefault(t => !t.IsAbstract && typeof(Activity).IsAssignableFrom(t)
                && t.GetCustomAttribute<ActivityAttribute>(false)?.MainLauncher == true);
            RunOnMainThread(() =>
            {
                var application = appType == null ? new Application() : (Application)CreateComponent(appType);
                Application = application;
                application.OnCreate();
            });
            if (launcherType != null)
                StartActivity(launcherType);
            WaitUntilIdle();
            if (FirebaseToken != null)
            {
                var marker = Path.Combine(DataFolder, "firebase_token");
                if (!File.Exists(marker) || File.ReadAllText(marker) != FirebaseToken)
                {
                    DeliverNewToken(FirebaseToken);
                    File.WriteAllText(marker, FirebaseToken);
                }
            }
        }

        /// <summary>
        /// Starts an activity the way the launcher icon does (main action, launcher category, new task).
        /// </summary>
        public static void StartActivity(Type activityType)
        {
            var intent = new Intent(Android.App.Application.Context, activityType)
                .SetAction(Intent.ActionMain).AddCategory(Intent.CategoryLauncher).SetFlags(ActivityFlags.NewTask);
            ActivityManager.Start(intent);
        }

        /// <summary>
        /// The activity stack, bottom first (finished activities are removed).
        /// </summary>
        public static IReadOnlyList<Activity> Activities => ActivityManager.Snapshot();

        public static Activity TopActivity => Activities.LastOrDefault();

        /// <summary>
        /// True while the top activity is started (visible).
        /// </summary>
        public static bool IsInForeground => TopActivity?.State is ActivityState.Started or ActivityState.Resumed or ActivityState.Paused;

        /// <summary>
        /// The back key: cancels the top activity's last dialog if cancelable (a dialog that is not cancelable
        /// takes the key and stays), otherwise the top activity's OnBackPressed.
        /// </summary>
        public static void PressBack() => Input(() =>
        {
            var dialog = Dialogs.LastOrDefault(d => d.Context == TopActivity || d.Context is not Activity);
            if (dialog != null)
            {
                if (dialog.Cancelable)
                    dialog.Cancel();
                return;
            }
            TopActivity?.OnBackPressed();
        });

        /// <summary>
        /// The top activity's options menu as last built (its visible items are what the toolbar shows).
        /// </summary>
        public static IMenu OptionsMenu => TopActivity?.OptionsMenu;

        public static void SelectMenuItem(IMenuItem item) => Input(() => TopActivity?.PerformOptionsItemSelected(item));

        /// <summary>
        /// The home key: the top activity is paused and stopped.
        /// </summary>
        public static void MoveToBackground() => Input(ActivityManager.Background);

        /// <summary>
        /// Back to the app: the top activity restarts, or the launcher activity starts when none is left.
        /// </summary>
        public static void MoveToForeground() => Input(() =>
        {
            if (!ActivityManager.Foreground() && launcherType != null)
                StartActivity(launcherType);
        });

        // ---------------------------------------------------------------- touch and typing

        /// <summary>
        /// A tap (down, up) at the view's centre.
        /// </summary>
        public static void Tap(View view) => Tap(view, view.Width / 2f, view.Height / 2f);

        /// <summary>
        /// A tap at a point in the view's coordinates. A view that does not take the down passes it to its
        /// parent; the up goes to the view that took the down. The view must be shown.
        /// </summary>
        public static void Tap(View view, float x, float y)
        {
            if (!RunOnMainThread(() => view.IsShown))
                throw new InvalidOperationException($"{view.GetType().Name} #{ResourceName(view.Id)} is not shown");
            TapShown(view, x, y);
        }

        private static void TapShown(View view, float x, float y) => Input(() =>
        {
            var target = Touch(view, x, y, MotionEventActions.Down, true);
            if (target != null)
                Touch(target, x + Offset(view).X - Offset(target).X, y + Offset(view).Y - Offset(target).Y, MotionEventActions.Up, false);
        });

        /// <summary>
        /// Types into a text field: focus, then the text replaces what was there.
        /// </summary>
        public static void Type(TextView view, string text) => Input(() =>
        {
            view.RequestFocus();
            view.Text = text;
        });

        /// <summary>
        /// Swipes a list row fully (left by default) through the first ItemTouchHelper that swipes that way.
        /// What the swipe draws under the row is in the row holder's SwipeCanvas, in the list's coordinates:
        /// tap the list at a drawn button's region to press it.
        /// </summary>
        public static bool Swipe(RecyclerView list, int position, int direction = ItemTouchHelper.Left)
            => Input(() => list.TouchHelpers.ToList().Any(h => h.Swipe(position, direction)));

        /// <summary>
        /// Drags a row: the row's drag handle (the first shown view in it with a touch listener) is pressed, or
        /// the row long-pressed when that starts a drag; the row moves towards the target and is dropped.
        /// Returns the position it ended at, -1 when no drag started.
        /// </summary>
        public static int Drag(RecyclerView list, int from, int to) => Input(() =>
        {
            var holder = list.FindViewHolderForAdapterPosition(from);
            if (holder == null)
                return -1;
            var handle = FindTouchHandle(holder.ItemView);
            if (handle != null)
                Touch(handle, handle.Width / 2f, handle.Height / 2f, MotionEventActions.Down, false);
            var helper = list.TouchHelpers.FirstOrDefault(h => h.IsDragging) ?? list.TouchHelpers.FirstOrDefault(h => h.LongPressDrag(from));
            var end = helper?.DragTo(to) ?? -1;
            if (handle != null)
                Touch(handle, handle.Width / 2f, handle.Height / 2f, MotionEventActions.Up, false);
            return end;
        }, -1);

        /// <summary>
        /// Pulls a swipe-refresh layout down.
        /// </summary>
        public static void Refresh(SwipeRefreshLayout layout) => Input(layout.Pull);

        private static (float X, float Y) Offset(View view) => view.ScreenOffset();

        private static View Touch(View view, float x, float y, MotionEventActions action, bool bubble)
        {
            for (var target = view; target != null; target = bubble ? target.Parent : null)
            {
                var (sx, sy) = Offset(view);
                var (tx, ty) = Offset(target);
                var e = MotionEvent.Obtain(0, 0, action, sx + x, sy + y, 0);
                e.OffsetLocation(-tx, -ty);
                if (target.DispatchTouchEvent(e))
                    return target;
            }
            return null;
        }

        private static View FindTouchHandle(View view)
        {
            if (view.Visibility != ViewStates.Visible)
                return null;
            if (view.HandlesTouch)
                return view;
            if (view is ViewGroup group)
                for (int i = 0; i < group.ChildCount; i++)
                    if (FindTouchHandle(group.GetChildAt(i)) is { } found)
                        return found;
            return null;
        }

        // ---------------------------------------------------------------- what the phone shows

        /// <summary>
        /// Dialogs showing, the topmost last.
        /// </summary>
        public static IReadOnlyList<Dialog> Dialogs
        {
            get { lock (Sync) return Windows.OfType<Dialog>().ToArray(); }
        }

        /// <summary>
        /// Every toast shown since start or Reset.
        /// </summary>
        public static IReadOnlyList<Toast> Toasts
        {
            get { lock (Sync) return Windows.OfType<Toast>().ToArray(); }
        }

        /// <summary>
        /// Snackbars shown and not yet gone.
        /// </summary>
        public static IReadOnlyList<Snackbar> Snackbars
        {
            get { lock (Sync) return Windows.OfType<Snackbar>().Where(s => s.IsShown).ToArray(); }
        }

        internal static void AddWindow(object window)
        {
            lock (Sync)
            {
                Windows.Remove(window);
                Windows.Add(window);
            }
        }

        internal static void RemoveWindow(object window)
        {
            lock (Sync)
                Windows.Remove(window);
        }

        /// <summary>
        /// Notifications in the shade, the newest last.
        /// </summary>
        public static IReadOnlyList<Notification> Notifications
        {
            get { lock (Sync) return PostedNotifications.ToArray(); }
        }

        internal static void PostNotification(int id, Notification notification)
        {
            notification.Id = id;
            lock (Sync)
            {
                PostedNotifications.RemoveAll(n => n.Id == id);
                PostedNotifications.Add(notification);
            }
        }

        internal static void CancelNotification(int? id)
        {
            lock (Sync)
                PostedNotifications.RemoveAll(n => id == null || n.Id == id);
        }

        /// <summary>
        /// Taps a notification's body (actionTitle null; an auto-cancel notification goes away) or the action
        /// button with that title; its pending intent is sent.
        /// </summary>
        public static void TapNotification(Notification notification, string actionTitle = null)
        {
            if (actionTitle == null)
            {
                Input(() =>
                {
                    if (notification.AutoCancel)
                        CancelNotification(notification.Id);
                    notification.ContentIntent?.Send();
                });
                return;
            }
            var action = notification.Actions.FirstOrDefault(a => string.Equals(a.Title, actionTitle, StringComparison.OrdinalIgnoreCase))
                ?? throw new ArgumentException($"The notification has no action '{actionTitle}'");
            Input(() => action.ActionIntent?.Send());
        }

        /// <summary>
        /// The clipboard's text.
        /// </summary>
        public static string ClipboardText { get; set; }

        // ---------------------------------------------------------------- Firebase

        /// <summary>
        /// Firebase delivers a message: a new instance of the app's FirebaseMessagingService gets
        /// OnMessageReceived on a background thread; returns when it has returned.
        /// </summary>
        public static void DeliverPush(IDictionary<string, string> data, string from = null)
            => RunService(s => s.OnMessageReceived(new RemoteMessage(new Dictionary<string, string>(data), from)));

        /// <summary>
        /// Firebase reports a new registration token to the app's messaging service.
        /// </summary>
        public static void DeliverNewToken(string token) => RunService(s => s.OnNewToken(token));

        private static void RunService(Action<FirebaseMessagingService> call)
        {
            var type = AppDomain.CurrentDomain.GetAssemblies()
                .Where(a => a.GetReferencedAssemblies().Any(r => r.Name == typeof(Phone).Assembly.GetName().Name))
                .SelectMany(a => a.GetTypes())
                .FirstOrDefault(t => !t.IsAbstract && t.IsSubclassOf(typeof(FirebaseMessagingService)))
                ?? throw new InvalidOperationException("The app has no FirebaseMessagingService");
            Task.Run(() =>
            {
                try
                {
                    var service = (FirebaseMessagingService)CreateComponent(type);
                    service.Attach(PhoneContext.Instance);
                    service.OnCreate();
                    call(service);
                }
                catch (Exception e)
                {
                    ReportError(e);
                }
            }).Wait();
        }

        // ---------------------------------------------------------------- system services and reset

        internal static Java.Lang.Object GetSystemService(string name, Context context) => name switch
        {
            Context.ClipboardService => SystemServices.Clipboard,
            Context.PowerService => SystemServices.Power,
            Context.InputMethodService => SystemServices.InputMethods,
            _ => null
        };

        /// <summary>
        /// Creates a component class the way the platform does: through its (IntPtr, JniHandleOwnership)
        /// constructor when it has one, otherwise its parameterless one.
        /// </summary>
        internal static object CreateComponent(Type type)
        {
            var jni = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null,
                new[] { typeof(IntPtr), typeof(Android.Runtime.JniHandleOwnership) }, null);
            return jni != null
                ? jni.Invoke(new object[] { IntPtr.Zero, Android.Runtime.JniHandleOwnership.DoNotTransfer })
                : Activator.CreateInstance(type, true);
        }

        /// <summary>
        /// Forgets the app, its activities, windows, notifications, pending intents, clipboard and errors, so
        /// another app run can start in the same process (the main thread and resource table stay).
        /// </summary>
        public static void Reset()
        {
            WaitUntilIdle();
            ActivityManager.Clear();
            lock (Sync)
            {
                Windows.Clear();
                PostedNotifications.Clear();
            }
            lock (Failures)
                Failures.Clear();
            PendingIntent.Clear();
            SharedPreferencesFile.Forget();
            ClipboardText = null;
            Application = null;
            launcherType = null;
        }

        private static class SystemServices
        {
            public static readonly ClipboardManager Clipboard = (ClipboardManager)Activator.CreateInstance(typeof(ClipboardManager), true);
            public static readonly OS.PowerManager Power = (OS.PowerManager)Activator.CreateInstance(typeof(OS.PowerManager), true);
            public static readonly Android.Views.InputMethods.InputMethodManager InputMethods =
                (Android.Views.InputMethods.InputMethodManager)Activator.CreateInstance(typeof(Android.Views.InputMethods.InputMethodManager), true);
        }
    }

    /// <summary>
    /// The context behind applications, services and activities.
    /// </summary>
    internal sealed class PhoneContext : Context
    {
        internal static readonly PhoneContext Instance = new();
    }

    /// <summary>
    /// The main thread: one thread running queued work in order, with a synchronization context so awaits
    /// started on it come back to it.
    /// </summary>
    internal static class MainLoop
    {
        private static readonly BlockingCollection<Action> Queue = new();
        private static readonly Thread Thread;
        private static int pending;

        static MainLoop()
        {
            Thread = new Thread(Run) { IsBackground = true, Name = "main" };
            Thread.Start();
        }

        public static bool IsCurrent => Thread.CurrentThread == Thread;

        public static void Post(Action action)
        {
            Interlocked.Increment(ref pending);
            Queue.Add(action);
        }

        public static T Run<T>(Func<T> func)
        {
            if (IsCurrent)
                return func();
            var done = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            Post(() =>
            {
                try
                {
                    done.SetResult(func());
                }
                catch (Exception e)
                {
                    done.SetException(e);
                }
            });
            return done.Task.GetAwaiter().GetResult();
        }

        public static bool WaitIdle(TimeSpan timeout)
        {
            if (IsCurrent)
                return Volatile.Read(ref pending) == 0;
            var until = DateTime.UtcNow + timeout;
            var quietChecks = 0;
            while (DateTime.UtcNow < until)
            {
                quietChecks = Volatile.Read(ref pending) == 0 ? quietChecks + 1 : 0;
                if (quietChecks >= 3)
                    return true;
                Thread.Sleep(10);
            }
            return false;
        }

        private static void Run()
        {
            SynchronizationContext.SetSynchronizationContext(new MainContext());
            foreach (var action in Queue.GetConsumingEnumerable())
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    Phone.ReportError(e);
                }
                finally
                {
                    Interlocked.Decrement(ref pending);
                }
            }
        }

        private sealed class MainContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => MainLoop.Post(() => d(state));

            public override void Send(SendOrPostCallback d, object state) => Run(() =>
            {
                d(state);
                return 0;
            });

            public override SynchronizationContext CreateCopy() => this;
        }
    }

    /// <summary>
    /// The activity stack and its lifecycle transitions, run on the main thread.
    /// </summary>
    internal static class ActivityManager
    {
        private static readonly List<Activity> Stack = new();

        private static Activity Top => Stack.LastOrDefault();

        public static IReadOnlyList<Activity> Snapshot()
        {
            lock (Stack)
                return Stack.ToArray();
        }

        public static void Clear()
        {
            lock (Stack)
                Stack.Clear();
        }

        public static void Start(Intent intent) => Phone.Post(() => Launch(intent));

        /// <summary>
        /// Delivers an explicit broadcast to a new instance of the receiver class on the main thread.
        /// </summary>
        public static void Broadcast(Intent intent) => Phone.Post(() =>
        {
            if (intent.ComponentType == null)
                return;
            var receiver = (BroadcastReceiver)Phone.CreateComponent(intent.ComponentType);
            receiver.OnReceive(Android.App.Application.Context, intent);
        });

        private static void Launch(Intent intent)
        {
            var type = intent.ComponentType ?? throw new InvalidOperationException("No activity named by the intent");
            var flags = intent.Flags;
            var mode = type.GetCustomAttribute<ActivityAttribute>(true)?.LaunchMode ?? LaunchMode.Multiple;
            var singleTop = mode == LaunchMode.SingleTop || (flags & ActivityFlags.SingleTop) != 0;
            var existing = Stack.LastOrDefault(a => a.GetType() == type && !a.IsFinishing);
            if (existing != null && ((flags & ActivityFlags.ReorderToFront) != 0
                || (singleTop && existing == Top)))
            {
                BringToFront(existing, intent);
                return;
            }
            var previous = Top;
            if (previous?.State == ActivityState.Resumed)
                previous.PerformPause();
            var activity = (Activity)Activator.CreateInstance(type, true);
            lock (Stack)
                Stack.Add(activity);
            activity.PerformCreate(intent);
            if (!activity.IsFinishing)
                Show(activity);
            if (previous?.State == ActivityState.Paused)
                previous.PerformStop();
        }

        private static void BringToFront(Activity activity, Intent intent)
        {
            var previous = Top;
            if (activity == previous)
            {
                var resumed = activity.State == ActivityState.Resumed;
                if (resumed)
                    activity.PerformPause();
                activity.PerformNewIntent(intent);
                Show(activity);
                return;
            }
            if (previous?.State == ActivityState.Resumed)
                previous.PerformPause();
            lock (Stack)
            {
                Stack.Remove(activity);
                Stack.Add(activity);
            }
            activity.PerformNewIntent(intent);
            Show(activity);
            if (previous?.State == ActivityState.Paused)
                previous.PerformStop();
        }

        private static void Show(Activity activity)
        {
            if (activity.State is ActivityState.Created or ActivityState.Stopped)
                activity.PerformStart();
            if (activity.State is ActivityState.Started or ActivityState.Paused)
                activity.PerformResume();
        }

        private static void Hide(Activity activity)
        {
            if (activity.State == ActivityState.Resumed)
                activity.PerformPause();
            if (activity.State is ActivityState.Started or ActivityState.Paused)
                activity.PerformStop();
        }

        public static void Finish(Activity activity)
        {
            if (activity.State == ActivityState.Destroyed || !Stack.Contains(activity))
                return;
            var wasVisibleTop = activity == Top && activity.State is ActivityState.Started or ActivityState.Resumed or ActivityState.Paused;
            if (activity.State == ActivityState.Resumed)
                activity.PerformPause();
            lock (Stack)
                Stack.Remove(activity);
            if (wasVisibleTop && Top != null)
                Show(Top);
            Hide(activity);
            activity.PerformDestroy();
        }

        public static void Background()
        {
            if (Top != null)
                Hide(Top);
        }

        public static bool Foreground()
        {
            if (Top == null)
                return false;
            Show(Top);
            return true;
        }
    }

    /// <summary>
    /// The app's resources: ids by kind and name from the Resource class, files under the resources folder,
    /// values (dimen, string, color) from values/*.xml.
    /// </summary>
    internal static class ResourceTable
    {
        private static readonly Dictionary<string, Dictionary<string, int>> ByKind = new();
        private static readonly Dictionary<int, (string Kind, string Name)> ById = new();
        private static readonly Dictionary<string, string> Values = new();
        private static string folder;

        public static bool Loaded => folder != null;

        public static void Use(Type resourceClass, string resourcesFolder)
        {
            lock (ById)
            {
                folder = resourcesFolder ?? Path.Combine(Path.GetDirectoryName(resourceClass.Assembly.Location) ?? AppContext.BaseDirectory, "Resources");
                ByKind.Clear();
                ById.Clear();
                Values.Clear();
                foreach (var nested in resourceClass.GetNestedTypes())
                {
                    var kind = nested.Name switch
                    {
                        "Animation" => "anim",
                        "Attribute" => "attr",
                        "Dimension" => "dimen",
                        "Boolean" => "bool",
                        _ => nested.Name.ToLowerInvariant()
                    };
                    var names = ByKind[kind] = new Dictionary<string, int>();
                    foreach (var field in nested.GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => f.FieldType == typeof(int)))
                    {
                        var id = (int)field.GetValue(null);
                        names[field.Name] = id;
                        ById.TryAdd(id, (kind, field.Name));
                    }
                }
                var values = Path.Combine(folder, "values");
                if (Directory.Exists(values))
                    foreach (var file in Directory.GetFiles(values, "*.xml"))
                        foreach (var element in System.Xml.Linq.XDocument.Load(file).Root.Elements())
                            if (element.Attribute("name")?.Value is { } name)
                                Values[$"{element.Name.LocalName}/{name}"] = element.Value.Trim();
            }
        }

        public static string Name(int id)
        {
            lock (ById)
                if (ById.TryGetValue(id, out var entry))
                    return entry.Name;
            return typeof(Android.Resource).GetNestedTypes().SelectMany(t => t.GetFields())
                .FirstOrDefault(f => f.IsLiteral && (int)f.GetRawConstantValue() == id)?.Name.ToLowerInvariant();
        }

        public static string File(string kind, int id)
        {
            lock (ById)
            {
                if (folder == null)
                    throw new InvalidOperationException("No resource table: call Phone.UseResources first");
                if (!ById.TryGetValue(id, out var entry) || entry.Kind != kind)
                    throw new Android.Content.Res.Resources.NotFoundException($"Resource ID #0x{id:x} is no {kind}");
                return Path.Combine(folder, kind, entry.Name + ".xml");
            }
        }

        /// <summary>
        /// The id a reference names: @+id/x, @id/x, @android:id/x, @layout/x, @drawable/x, ...; 0 when unknown.
        /// </summary>
        public static int Resolve(string reference)
        {
            if (string.IsNullOrEmpty(reference) || reference[0] != '@')
                return 0;
            var body = reference.TrimStart('@', '+');
            var slash = body.IndexOf('/');
            if (slash < 0)
                return 0;
            var kind = body[..slash];
            var name = body[(slash + 1)..];
            if (kind.StartsWith("android:"))
            {
                var nested = typeof(Android.Resource).GetNestedTypes().FirstOrDefault(t => t.Name.Equals(kind[8..], StringComparison.OrdinalIgnoreCase));
                var field = nested?.GetFields().FirstOrDefault(f => f.Name.Equals(name.Replace("_", ""), StringComparison.OrdinalIgnoreCase));
                return field == null ? 0 : (int)field.GetRawConstantValue();
            }
            lock (ById)
                return ByKind.TryGetValue(kind, out var names) && names.TryGetValue(name, out var id) ? id : 0;
        }

        /// <summary>
        /// A literal, or the value of a @string/@dimen/@color reference.
        /// </summary>
        public static string Text(string value)
        {
            if (value == null || !value.StartsWith("@") || value.StartsWith("@+"))
                return value;
            lock (ById)
                return Values.TryGetValue(value.Substring(1), out var resolved) ? resolved : value;
        }

        public static string Value(string kind, int id)
        {
            lock (ById)
                return ById.TryGetValue(id, out var entry) && Values.TryGetValue($"{kind}/{entry.Name}", out var value) ? value : null;
        }

        /// <summary>
        /// A dimension in pixels: "16dp", "14sp", "3px" or "@dimen/x".
        /// </summary>
        public static float Dimension(string value)
        {
            value = Text(value)?.Trim();
            if (string.IsNullOrEmpty(value))
                return 0;
            var unit = value.TrimStart('-', '.', '0', '1', '2', '3', '4', '5', '6', '7', '8', '9');
            if (!float.TryParse(value[..^unit.Length], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var number))
                return 0;
            return unit switch
            {
                "dp" or "dip" => number * Phone.Density,
                "sp" => number * Phone.ScaledDensity,
                _ => number
            };
        }

        public static float Dimension(int id) => Dimension(Value("dimen", id));

        public static int Color(int id)
        {
            var value = Value("color", id);
            return value != null && value.StartsWith("#")
                ? (int)Convert.ToUInt32(value.Length == 7 ? "FF" + value[1..] : value[1..], 16)
                : 0;
        }
    }

    /// <summary>
    /// A shared preferences file in Android's XML format under the data folder's shared_prefs.
    /// </summary>
    internal sealed class SharedPreferencesFile : ISharedPreferences, ISharedPreferencesEditor
    {
        private static readonly Dictionary<string, SharedPreferencesFile> Open = new();
        private readonly string path;
        private readonly Dictionary<string, object> values = new();
        private readonly Dictionary<string, object> edits = new();

        private SharedPreferencesFile(string path)
        {
            this.path = path;
            if (!System.IO.File.Exists(path))
                return;
            foreach (var e in System.Xml.Linq.XDocument.Load(path).Root.Elements())
            {
                var name = e.Attribute("name")?.Value;
                var raw = e.Attribute("value")?.Value;
                values[name] = e.Name.LocalName switch
                {
                    "boolean" => bool.Parse(raw),
                    _ => e.Value
                };
            }
        }

        public static SharedPreferencesFile Get(string name)
        {
            lock (Open)
            {
                var path = Path.Combine(Phone.DataFolder, "shared_prefs", name + ".xml");
                if (!Open.TryGetValue(path, out var file))
                    Open[path] = file = new SharedPreferencesFile(path);
                return file;
            }
        }

        public static void Forget()
        {
            lock (Open)
                Open.Clear();
        }

        public bool GetBoolean(string key, bool defValue) => Read(key, defValue);

        private T Read<T>(string key, T defValue)
        {
            lock (values)
                return values.TryGetValue(key, out var value) && value is T typed ? typed : defValue;
        }

        public ISharedPreferencesEditor Edit() => this;

        public ISharedPreferencesEditor PutBoolean(string key, bool value) => Put(key, value);

        private ISharedPreferencesEditor Put(string key, object value)
        {
            lock (values)
                edits[key] = value;
            return this;
        }

        public void Apply() => Commit();

        public bool Commit()
        {
            lock (values)
            {
                foreach (var (key, value) in edits)
                    values[key] = value;
                edits.Clear();
                var root = new System.Xml.Linq.XElement("map", values.Select(v => v.Value switch
                {
                    bool b => new System.Xml.Linq.XElement("boolean", new System.Xml.Linq.XAttribute("name", v.Key), new System.Xml.Linq.XAttribute("value", b ? "true" : "false")),
                    _ => new System.Xml.Linq.XElement("string", new System.Xml.Linq.XAttribute("name", v.Key), v.Value)
                }));
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                root.Save(path);
            }
            return true;
        }
    }
}

// Stand-in for Android.Content (contexts, intents, receivers, preferences, clipboard), Android.Content.Res and Android.Content.PM.
using Android.App;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using Android.StandIn;
using Android.Util;

namespace Android.Content
{
    /// <summary>
    /// Everything a context offers comes from the phone: resources, data folder, system services.
    /// </summary>
    public abstract class Context : Java.Lang.Object
    {
        public const string ClipboardService = "clipboard";
        public const string InputMethodService = "input_method";
        public const string PowerService = "power";

        protected Context() { }

        protected Context(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public virtual Resources Resources => Resources.Current;

        public virtual Resources.Theme Theme => Resources.Current.DefaultTheme;

        public virtual PackageManager PackageManager => PackageManager.Current;

        public virtual string PackageName => Phone.PackageName;

        /// <summary>
        /// The files folder inside the phone's data folder.
        /// </summary>
        public virtual Java.IO.File FilesDir
        {
            get
            {
                var file = new Java.IO.File(Path.Combine(Phone.DataFolder, "files"));
                file.Mkdirs();
                return file;
            }
        }

        public virtual Java.Lang.Object GetSystemService(string name) => Phone.GetSystemService(name, this);

        /// <summary>
        /// The activity manager creates the activity the intent names on the main thread.
        /// </summary>
        public virtual void StartActivity(Intent intent) => ActivityManager.Start(intent);

        /// <summary>
        /// The array holds no values in this stub, whereas Android fills it from the theme's
        /// attributes.
        /// </summary>
        public TypedArray ObtainStyledAttributes(int[] attrs) => new TypedArray(attrs.Length);
    }

    public class ContextWrapper : Context
    {
        private Context baseContext;

        public ContextWrapper(Context context) => baseContext = context;

        protected ContextWrapper(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { }

        /// <summary>
        /// When no base context was attached, this stub falls back to PhoneContext.Instance,
        /// whereas Android's getBaseContext gives null.
        /// </summary>
        public Context BaseContext => baseContext ??= PhoneContext.Instance;

        /// <summary>
        /// A second attach just replaces the base here; Android throws IllegalStateException when a
        /// base context is already set.
        /// </summary>
        protected virtual void AttachBaseContext(Context @base) => baseContext = @base;

        internal void Attach(Context @base) => AttachBaseContext(@base);
    }

    [Flags]
    public enum ActivityFlags
    {
        SingleTop = 0x20000000,
        NewTask = 0x10000000,
        ReorderToFront = 0x00020000
    }

    /// <summary>
    /// An explicit intent: the component type, an action, categories, flags and string/int extras.
    /// </summary>
    public class Intent : Java.Lang.Object
    {
        public const string ActionMain = "android.intent.action.MAIN";
        public const string CategoryLauncher = "android.intent.category.LAUNCHER";

        private Bundle extras = new();
        private readonly List<string> categories = new();

        /// <summary>
        /// The package context is ignored in this stub; Android takes the package name for the
        /// component from it.
        /// </summary>
        public Intent(Context packageContext, Type type) => ComponentType = type;

        public Intent(Intent original)
        {
            ComponentType = original.ComponentType;
            Action = original.Action;
            Flags = original.Flags;
            categories.AddRange(original.categories);
            extras = new Bundle(original.extras);
        }

        /// <summary>
        /// The activity, receiver or service class the intent is addressed to.
        /// </summary>
        public Type ComponentType { get; set; }

        public string Action { get; set; }

        public ActivityFlags Flags { get; set; }

        public Intent SetAction(string action)
        {
            Action = action;
            return this;
        }

        public Intent AddCategory(string category)
        {
            if (!categories.Contains(category))
                categories.Add(category);
            return this;
        }

        public Intent SetFlags(ActivityFlags flags)
        {
            Flags = flags;
            return this;
        }

        public Intent AddFlags(ActivityFlags flags)
        {
            Flags |= flags;
            return this;
        }

        public Intent PutExtra(string name, string value)
        {
            extras.PutString(name, value);
            return this;
        }

        public Intent PutExtra(string name, int value)
        {
            extras.PutInt(name, value);
            return this;
        }

        public void RemoveExtra(string name) => extras.Remove(name);

        public string GetStringExtra(string name) => extras.GetString(name);

        public int GetIntExtra(string name, int defaultValue) => extras.GetInt(name, defaultValue);

        internal void ReplaceExtras(Intent other) => extras = new Bundle(other.extras);

        /// <summary>
        /// Intents that differ only in extras are the same for pending intents.
        /// </summary>
        internal string FilterKey => $"{ComponentType?.FullName}|{Action}|{string.Join(",", categories.OrderBy(c => c))}";
    }

    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        protected BroadcastReceiver() { }

        public abstract void OnReceive(Context context, Intent intent);
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public sealed class BroadcastReceiverAttribute : Attribute
    {
        public string Name { get; set; }
    }

    public interface IDialogInterface
    {
    }

    public interface IDialogInterfaceOnClickListener
    {
        void OnClick(IDialogInterface dialog, int which);
    }

    public enum DialogButtonType
    {
        Negative = -2,
        Positive = -1
    }

    public class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which) => Which = which;

        public int Which { get; }
    }

    public interface ISharedPreferences
    {
        bool GetBoolean(string key, bool defValue);
        ISharedPreferencesEditor Edit();
    }

    public interface ISharedPreferencesEditor
    {
        ISharedPreferencesEditor PutBoolean(string key, bool value);
        void Apply();
    }

    /// <summary>
    /// The clip is the phone's clipboard text.
    /// </summary>
    public sealed class ClipboardManager : Java.Lang.Object
    {
        internal ClipboardManager() { }

        public ClipData PrimaryClip
        {
            // Each read builds a new one-item clip with an empty label, so a label or any items
            // after the first that were set are lost, whereas Android hands back the clip that was
            // set.
            get => Phone.ClipboardText == null ? null : ClipData.NewPlainText("", Phone.ClipboardText);
            set => Phone.ClipboardText = value?.ItemCount > 0 ? value.GetItemAt(0).Text : null;
        }
    }

    public sealed class ClipData : Java.Lang.Object
    {
        private readonly List<Item> items = new();

        private ClipData(string label) => Label = label;

        public string Label { get; }

        public int ItemCount => items.Count;

        public static ClipData NewPlainText(string label, string text)
        {
            var clip = new ClipData(label);
            clip.items.Add(new Item(text));
            return clip;
        }

        public Item GetItemAt(int index) => items[index];

        public sealed class Item : Java.Lang.Object
        {
            public Item(string text) => Text = text;

            public string Text { get; }
        }
    }
}

namespace Android.Content.Res
{
    /// <summary>
    /// Screen metrics from the phone; dimensions and strings from the app's resource table.
    /// </summary>
    public class Resources : Java.Lang.Object
    {
        internal static readonly Resources Current = new();

        internal readonly Theme DefaultTheme = new();

        public DisplayMetrics DisplayMetrics => new()
        {
            Density = Phone.Density,
            ScaledDensity = Phone.ScaledDensity
        };

        public int GetDimensionPixelSize(int id)
        {
            var value = ResourceTable.Dimension(id);
            // A negative dimension comes out as 1 in this stub, whereas Android rounds it away
            // from zero and keeps the sign, giving at least -1.
            return value == 0 ? 0 : Math.Max(1, (int)(value + 0.5f));
        }

        public sealed class Theme : Java.Lang.Object { }

        public class NotFoundException : Exception
        {
            public NotFoundException(string message) : base(message) { }
        }
    }

    public sealed class TypedArray : Java.Lang.Object
    {
        internal TypedArray(int length) => Length = length;

        public int Length { get; }

        /// <summary>
        /// Theme attributes are not resolved, so the default comes back.
        /// </summary>
        public int GetResourceId(int index, int defValue) => defValue;

        public void Recycle() { }
    }
}

namespace Android.Content.PM
{
    public enum ScreenOrientation
    {
        Portrait = 1
    }

    public enum LaunchMode
    {
        Multiple = 0,
        SingleTop = 1
    }

    [Flags]
    public enum PackageInfoFlags
    {
    }

    public class PackageManager : Java.Lang.Object
    {
        internal static readonly PackageManager Current = new();

        /// <summary>
        /// Any package name gives an info here, unlike Android, which throws NameNotFoundException
        /// for a package that is not installed.
        /// </summary>
        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
            => new() { PackageName = packageName, VersionName = Phone.VersionName };
    }

    public class PackageInfo : Java.Lang.Object
    {
        public string PackageName { get; set; }
        public string VersionName { get; set; }
    }
}

// Stand-in for Android.OS, Android.Runtime, Android.Util, Android.Preferences, Android.Provider, Android.Net, Android.Locations and Android.Resource.
using Android.Content;
using Android.StandIn;

namespace Android.OS
{
    /// <summary>
    /// Key-value state handed between components.
    /// </summary>
    public sealed class Bundle : Java.Lang.Object
    {
        internal readonly Dictionary<string, object> Values = new();

        public Bundle() { }

        public Bundle(Bundle source)
        {
            if (source != null)
                foreach (var pair in source.Values)
                    Values[pair.Key] = pair.Value;
        }

        public void PutString(string key, string value) => Values[key] = value;

        public string GetString(string key) => Values.TryGetValue(key, out var v) ? v as string : null;

        public void PutInt(string key, int value) => Values[key] = value;

        public int GetInt(string key, int defaultValue = 0) => Values.TryGetValue(key, out var v) && v is int i ? i : defaultValue;

        public void Remove(string key) => Values.Remove(key);
    }

    public enum BuildVersionCodes
    {
        O = 26
    }

    public static class Build
    {
        public static string Model => "Stand-in Phone";

        public static class VERSION
        {
            public static BuildVersionCodes SdkInt => (BuildVersionCodes)Phone.SdkVersion;

            /// <summary>
            /// Reports 13 for every level below 34, while Android reports the release that matches
            /// its own level.
            /// </summary>
            public static string Release => Phone.SdkVersion >= 34 ? "14" : "13";
        }
    }

    public interface IBinder { }

    internal sealed class WindowToken : Java.Lang.Object, IBinder { }

    [Flags]
    public enum WakeLockFlags
    {
        ScreenBright = 10,
        AcquireCausesWakeup = 0x10000000
    }

    /// <summary>
    /// Wake locks are accepted and held only as a flag; the stand-in screen is always on.
    /// </summary>
    public sealed class PowerManager : Java.Lang.Object
    {
        internal PowerManager() { }

        public WakeLock NewWakeLock(WakeLockFlags levelAndFlags, string tag) => new WakeLock(tag);

        public sealed class WakeLock : Java.Lang.Object
        {
            internal WakeLock(string tag) => Tag = tag;

            public string Tag { get; }

            /// <summary>
            /// Does nothing here. On Android it takes the lock, which is released by itself after
            /// the given number of milliseconds.
            /// </summary>
            public void Acquire(long timeout) { }
        }
    }
}

namespace Android.Runtime
{
    public enum JniHandleOwnership
    {
        DoNotTransfer = 0
    }

    /// <summary>
    /// Names the Java class a managed type stands for.
    /// </summary>
    [AttributeUsage(AttributeTargets.All, AllowMultiple = false)]
    public sealed class RegisterAttribute : Attribute
    {
        public RegisterAttribute(string name) => Name = name;

        public string Name { get; }
    }
}

namespace Android.Util
{
    /// <summary>
    /// The attributes an XML element carried; names are given without their namespace prefix.
    /// </summary>
    public interface IAttributeSet
    {
        /// <summary>
        /// A null namespace matches the name in any namespace.
        /// </summary>
        string GetAttributeValue(string namespaceUri, string name);
    }

    public enum ComplexUnitType
    {
        Dip = 1,
        Sp = 2
    }

    public class DisplayMetrics : Java.Lang.Object
    {
        public float Density { get; set; }
        public float ScaledDensity { get; set; }
    }
}

namespace Android.Preferences
{
    public static class PreferenceManager
    {
        /// <summary>
        /// The app's default preferences file in the data folder's shared_prefs.
        /// </summary>
        public static ISharedPreferences GetDefaultSharedPreferences(Context context)
            => SharedPreferencesFile.Get(Phone.PackageName + "_preferences");
    }
}

namespace Android.Net
{
    public class Uri : Java.Lang.Object
    {
        private readonly string value;

        private Uri(string value) => this.value = value;

        /// <summary>
        /// Null is kept as is here, while Android's Uri.parse throws NullPointerException for null.
        /// </summary>
        public static Uri Parse(string uriString) => new Uri(uriString);

        public override string ToString() => value;
    }
}

namespace Android.Provider
{
    public static class Settings
    {
        public static class System
        {
            public static global::Android.Net.Uri DefaultNotificationUri { get; } =
                global::Android.Net.Uri.Parse("content://settings/system/notification_sound");
        }
    }
}

namespace Android.Locations
{
    /// <summary>
    /// A position reading; setting Altitude or Accuracy marks it present.
    /// </summary>
    public class Location : Java.Lang.Object
    {
        private double altitude;
        private float accuracy;

        public Location(string provider) => Provider = provider;

        public string Provider { get; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public bool HasAltitude { get; private set; }
        public bool HasAccuracy { get; private set; }

        public double Altitude
        {
            get => altitude;
            set { altitude = value; HasAltitude = true; }
        }

        public float Accuracy
        {
            get => accuracy;
            set { accuracy = value; HasAccuracy = true; }
        }
    }
}

namespace Android
{
    /// <summary>
    /// Framework resource ids.
    /// </summary>
    public sealed class Resource
    {
        public static class Id
        {
            public const int Content = 16908290;
            public const int Home = 16908332;
            public const int List = 16908298;
            public const int Message = 16908299;
            public const int Text1 = 16908308;
            public const int Title = 16908310;
            public const int Button1 = 16908313;
            public const int Button2 = 16908314;
            public const int Button3 = 16908315;
        }

        public static class Layout
        {
            public const int SimpleListItem1 = 17367043;
            public const int SelectDialogItem = 17367057;
        }

        public static class Attribute
        {
            public const int ProgressBarStyleHorizontal = 16842872;
            public const int SelectableItemBackground = 16843534;
        }
    }
}

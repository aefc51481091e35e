// Stand-in for MvvmCross's base helpers, converters and location plugin types.
using System.Globalization;

namespace MvvmCross.Base
{
    public class MvxValueEventArgs<T> : EventArgs
    {
        public MvxValueEventArgs(T value)
        {
            Value = value;
        }

        public T Value { get; }
    }

    /// <summary>
    /// Runs an action on the platform's UI thread.
    /// </summary>
    public interface IMvxMainThreadAsyncDispatcher
    {
        Task ExecuteOnMainThreadAsync(Action action, bool maskExceptions = true);
    }
}

namespace MvvmCross.Converters
{
    public interface IMvxValueConverter
    {
        object Convert(object value, Type targetType, object parameter, CultureInfo culture);
        object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);
    }
}

namespace MvvmCross.Plugin.Location
{
    public interface IMvxLocationWatcher
    {
        void Start(MvxLocationOptions options, Action<MvxGeoLocation> success, Action<MvxLocationError> error);
        void Stop();
        MvxGeoLocation LastSeenLocation { get; }
    }

    public class MvxGeoLocation
    {
        public MvxCoordinates Coordinates { get; set; } = new();
    }

    public class MvxCoordinates
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public double? Altitude { get; set; }
        public double? Accuracy { get; set; }
    }

    /// <summary>
    /// Empty in this stub; the plugin's options carry settings such as accuracy and the time
    /// between updates.
    /// </summary>
    public class MvxLocationOptions
    {
    }

    /// <summary>
    /// Also empty here, unlike the plugin's error, which carries an error code.
    /// </summary>
    public class MvxLocationError
    {
    }
}

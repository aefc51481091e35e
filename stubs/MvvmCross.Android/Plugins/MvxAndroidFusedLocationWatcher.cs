// Stand-in for MvvmCross's fused location plugin: the watcher reads the phone's location.
using Android.StandIn;

namespace MvvmCross.Plugin.Location.Fused
{
    /// <summary>
    /// While started, the phone's current location and every later one go to the success callback.
    /// </summary>
    public class MvxAndroidFusedLocationWatcher : IMvxLocationWatcher
    {
        private Action<MvxGeoLocation> success;

        public MvxGeoLocation LastSeenLocation { get; private set; }

        public void Start(MvxLocationOptions options, Action<MvxGeoLocation> success, Action<MvxLocationError> error)
        {
            Stop();
            this.success = success;
            Phone.LocationChanged += OnLocationChanged;
            if (Phone.Location != null)
                OnLocationChanged(Phone.Location);
        }

        public void Stop()
        {
            Phone.LocationChanged -= OnLocationChanged;
            success = null;
        }

        private void OnLocationChanged(global::Android.Locations.Location location)
        {
            if (location == null)
                return;

            LastSeenLocation = new MvxGeoLocation
            {
                Coordinates = new MvxCoordinates
                {
                    Latitude = location.Latitude,
                    Longitude = location.Longitude,
                    Altitude = location.HasAltitude ? location.Altitude : null,
                    Accuracy = location.HasAccuracy ? location.Accuracy : null
                }
            };
            success?.Invoke(LastSeenLocation);
        }
    }
}

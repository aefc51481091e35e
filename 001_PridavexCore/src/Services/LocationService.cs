/*
 * Asks for location permission and, once it is granted, takes a single location fix through the
 * MvvmCross watcher. TrackLocationAsync checks the always-permission status first, then requests
 * while-in-use, and if both are denied offers to open the app's settings. TrackLocation starts the
 * watcher, OnLocation stops it after the first reading, and callers read that reading back with
 * GetLastSeenLocation.
 */
using System;
using System.Threading.Tasks;
using MvvmCross.Plugin.Location;
using Pridavex.Core.Services.Interfaces;
using Pridavex.Core.Services.PromptService;
using Microsoft.Maui.ApplicationModel;

namespace Pridavex.Core.Services
{
    public class LocationService : ILocationService
    {
        private readonly IMvxLocationWatcher watcher;
        private readonly IPromptService promptService;

        public LocationService(IMvxLocationWatcher watcher, IPromptService promptService)
        {
            this.watcher = watcher;
            this.promptService = promptService;
        }

        public async Task TrackLocationAsync() {
            var status = await Permissions.CheckStatusAsync<Permissions.LocationAlways>();
            if (status == PermissionStatus.Granted)
            {
                TrackLocation();
                return;
            }
            // Only the while-in-use permission is requested; the always status is only checked.
            status = await Permissions.RequestAsync<Permissions.LocationWhenInUse>();

            if (status == PermissionStatus.Granted) {
                TrackLocation();
                return;
            }

            if (await promptService.ShowConfirmDialogAsync(
            "Your location may be used to verify the login request.",
            "Access Needed",
            "Settings",
            "Cancel"))
            {
                // Opening settings is a UI action, so it is marshalled to the main thread.
                MainThread.BeginInvokeOnMainThread(AppInfo.ShowSettingsUI);
            }
        }

        public MvxGeoLocation GetLastSeenLocation()
        {
            return watcher.LastSeenLocation;
        }

        public void TrackLocation()
        {
            var options = new MvxLocationOptions();
            watcher.Start(options, OnLocation, OnError);
        }

        private void OnLocation(MvxGeoLocation location)
        {
            // Stopping on the first callback makes each TrackLocation call yield one reading.
            watcher.Stop();
        }

        private void OnError(MvxLocationError error)
        {

        }
    }
}

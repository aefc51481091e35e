/*
 * Stores boolean settings in the app's default shared preferences. A key that was never set reads
 * as false, and Apply saves changes to disk in the background.
 */
using Xamarin.Essentials;
using Pridavex.Core.Services.Interfaces;
using Android.Preferences;
using Android.App;

namespace Pridavex.Droid.Services
{
    public class SettingsService : ISettingsService
    {
        public bool GetValue(string key)
        {
            var preferences = PreferenceManager.GetDefaultSharedPreferences(Application.Context);
            return preferences.GetBoolean(key, false);
        }

        public void SetValue(string key, bool value)
        {
            var preferences = PreferenceManager.GetDefaultSharedPreferences(Application.Context);
            var editor = preferences.Edit();
            editor.PutBoolean(key, value);
            editor.Apply();
        }
    }
}

using Android.App;
using Microsoft.Maui.ApplicationModel;
using Pridavex.Core.Services;

namespace Pridavex.Droid.Services
{
    /// <summary>
    /// Asks for the permission to post notifications while an activity is in front.
    /// </summary>
    public class DroidNotificationsPermission : INotificationsPermission
    {
        private readonly Func<Activity> topActivityFunc;

        public DroidNotificationsPermission(Func<Activity> getTopActivity)
        {
            topActivityFunc = getTopActivity;
        }

        public Task<PermissionStatus> RequestAsync()
        {
            return topActivityFunc() == null
                ? Permissions.CheckStatusAsync<Permissions.PostNotifications>()
                : Permissions.RequestAsync<Permissions.PostNotifications>();
        }
    }
}

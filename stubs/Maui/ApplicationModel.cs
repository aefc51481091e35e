// Stand-in for Microsoft.Maui.ApplicationModel on the device that plays the phone: permissions are
// granted, main-thread work runs on the calling thread and the settings screen is not shown.
namespace Microsoft.Maui.ApplicationModel
{
    public enum PermissionStatus
    {
        Unknown,
        Granted
    }

    public static class Permissions
    {
        public abstract class BasePermission
        {
        }

        public class Camera : BasePermission
        {
        }

        public class LocationAlways : BasePermission
        {
        }

        public class LocationWhenInUse : BasePermission
        {
        }

        public class StorageWrite : BasePermission
        {
        }

        public class PostNotifications : BasePermission
        {
        }

        public static Task<PermissionStatus> CheckStatusAsync<TPermission>() where TPermission : BasePermission, new()
            => Task.FromResult(PermissionStatus.Granted);

        public static Task<PermissionStatus> RequestAsync<TPermission>() where TPermission : BasePermission, new()
            => Task.FromResult(PermissionStatus.Granted);
    }

    public static class MainThread
    {
        public static void BeginInvokeOnMainThread(Action action) => action();
    }

    public static class AppInfo
    {
        public static void ShowSettingsUI()
        {
        }
    }
}

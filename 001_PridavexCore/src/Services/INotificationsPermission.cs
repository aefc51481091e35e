/*
 * Asks for notification permission and returns the resulting MAUI permission status.
 */
using Microsoft.Maui.ApplicationModel;

namespace Pridavex.Core.Services;

public interface INotificationsPermission
{
	Task<PermissionStatus> RequestAsync();
}

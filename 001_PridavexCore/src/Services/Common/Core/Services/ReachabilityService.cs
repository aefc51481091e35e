using System.Net.NetworkInformation;
using Pridavex.Core.Resources;

namespace Pridavex.Core.Services.Common.Core.Services;

/// <summary>
/// Connectivity check made before server calls, and the user-facing text of each network status.
/// </summary>
public static class ReachabilityService
{
	/// <summary>
	/// Success when any network interface is up, the loopback one included, so a server on this
	/// machine is reachable without an outside network; otherwise NotReachable.
	/// </summary>
	public static Task<NetworkStatus> CheckInternetConnectionStatusAsync()
	{
		var isUp = NetworkInterface.GetAllNetworkInterfaces()
			.Any(x => x.OperationalStatus == OperationalStatus.Up);

		return Task.FromResult(isUp ? NetworkStatus.Success : NetworkStatus.NotReachable);
	}

	/// <summary>
	/// Success has no message; UnAuthorised reads as access denied and every other failure as the
	/// service being unavailable.
	/// </summary>
	public static string GetErrorMessage(this NetworkStatus status)
	{
		return status switch
		{
			NetworkStatus.Success => string.Empty,
			NetworkStatus.UnAuthorised => Lang.AccessDenied,
			_ => Lang.ServiceUnavailableError,
		};
	}
}

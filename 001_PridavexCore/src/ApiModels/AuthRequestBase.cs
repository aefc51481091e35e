/*
 * Device and location facts shared by auth requests. Location values are kept as strings, so any
 * parsing or formatting is up to the code that reads them.
 */
namespace Pridavex.Core.ApiModels;

public abstract class AuthRequestBase
{
	public string? OsVersion { get; set; }

	public string? ModelName { get; set; }

	public bool Rooted { get; set; }

	public bool DeviceEncrypted  { get; set; }

	public bool DeviceLockEnabled { get; set; }

	public string? LocationTime { get; set; }

	public string? Longitude { get; set; }

	public string? Latitude { get; set; }

	public string? Altitude { get; set; }

	public string? LocationAccuracy { get; set; }

	public string? AppVersion { get; set; }

	public string? Environment { get; set; }
}

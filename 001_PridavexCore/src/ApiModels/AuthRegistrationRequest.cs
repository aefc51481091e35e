/*
 * Registration body carrying the device facts from AuthRequestBase. Only Allowed, AuthId and
 * Reason have fixed JSON names; the rest serialize under their property names.
 */
using Newtonsoft.Json;

namespace Pridavex.Core.ApiModels;

public class AuthRegistrationRequest : AuthRequestBase
{
	public string? PushToken { get; set; }
	public string? PublicKey { get; set; }
	public string? NativePushDeviceId { get; set; }
	public int MobileOperatingSystem { get; set; }

	[JsonProperty("allowed")]
	public string? Allowed { get; set; }

	[JsonProperty("authId")]
	public string? AuthId { get; set; }

	[JsonProperty("reason")]
	public string? Reason { get; set; }
}

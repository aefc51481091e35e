// Stand-in sign-in server: the device details the app posts when it registers and inside each answer.
using Newtonsoft.Json;

namespace Pridavex.AuthServer.Models;

/// <summary>
/// Body of the registration POST, and the signed payload of an answer (which also fills
/// allowed, authId and reason).
/// </summary>
public class AuthRegistrationRequest
{
    public string OsVersion { get; set; }
    public string ModelName { get; set; }
    public bool Rooted { get; set; }
    public bool DeviceEncrypted { get; set; }
    public bool DeviceLockEnabled { get; set; }
    public string LocationTime { get; set; }
    public string Longitude { get; set; }
    public string Latitude { get; set; }
    public string Altitude { get; set; }
    public string LocationAccuracy { get; set; }
    public string AppVersion { get; set; }
    public string Environment { get; set; }

    public string PushToken { get; set; }
    public string PublicKey { get; set; }
    public string NativePushDeviceId { get; set; }
    public int MobileOperatingSystem { get; set; }

    [JsonProperty("allowed")]
    public string Allowed { get; set; }

    [JsonProperty("authId")]
    public string AuthId { get; set; }

    [JsonProperty("reason")]
    public string Reason { get; set; }
}

// Stand-in sign-in server: an account made on the admin side and, once scanned, its registered device.
using Pridavex.AuthServer.Models;

namespace Pridavex.AuthServer;

public class AccountRecord
{
    public string AccountHash { get; init; }
    public string UserName { get; init; }
    public string Issuer { get; init; }

    /// <summary>
    /// Base32 TOTP secret carried by the link.
    /// </summary>
    public string Secret { get; init; }

    public string RegistrationId { get; init; }
    public string GcmId { get; init; }

    /// <summary>
    /// The otpauth://totp/ link with reg= and hr= that the app scans.
    /// </summary>
    public string Link { get; init; }

    public bool Registered { get; set; }
    public DateTimeOffset? RegisteredAt { get; set; }
    public string Environment { get; set; }

    /// <summary>
    /// Device public key: Base64 of the SubjectPublicKeyInfo DER.
    /// </summary>
    public string DevicePublicKey { get; set; }

    /// <summary>
    /// The Firebase token (NativePushDeviceId) pushes would go to.
    /// </summary>
    public string FirebaseToken { get; set; }

    public string PushToken { get; set; }

    /// <summary>
    /// The whole registration body as the device sent it.
    /// </summary>
    public AuthRegistrationRequest Registration { get; set; }
}

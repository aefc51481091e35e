// Stand-in sign-in server: a sign-in request waiting for the device's answer.
using Pridavex.AuthServer.Models;

namespace Pridavex.AuthServer;

public class SignInRequestRecord
{
    /// <summary>
    /// How long a request can be answered, matching the app's own three-minute countdown.
    /// </summary>
    public static readonly TimeSpan Lifetime = TimeSpan.FromMinutes(3);

    public string AuthId { get; init; }
    public string AccountHash { get; init; }
    public DateTimeOffset CreatedAt { get; init; }
    public DateTimeOffset Expiry => CreatedAt + Lifetime;

    /// <summary>
    /// True for the request queued by a device registration.
    /// </summary>
    public bool IsActivation { get; init; }

    public RequestorInfoModel Info { get; init; }

    /// <summary>
    /// The push message content: {"authId":..,"homeRealm":..}.
    /// </summary>
    public string PushContent { get; init; }

    /// <summary>
    /// The Firebase token the push would go to.
    /// </summary>
    public string FirebaseToken { get; init; }

    public AnswerRecord Answer { get; set; }

    public bool IsExpired(DateTimeOffset now) => now >= Expiry;
}

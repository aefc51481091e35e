// Stand-in sign-in server: a device's verified answer to a sign-in request.
using Pridavex.AuthServer.Models;

namespace Pridavex.AuthServer;

public class AnswerRecord
{
    public string AuthId { get; init; }
    public string AccountHash { get; init; }

    /// <summary>
    /// The allowed value as sent ("True"/"False").
    /// </summary>
    public string Allowed { get; init; }

    public bool IsAllowed { get; init; }

    /// <summary>
    /// "true" for allow, "deny" or "fraud" otherwise.
    /// </summary>
    public string Reason { get; init; }

    public DateTimeOffset ReceivedAt { get; init; }

    /// <summary>
    /// The decrypted, signature-checked payload.
    /// </summary>
    public AuthRegistrationRequest Payload { get; init; }
}

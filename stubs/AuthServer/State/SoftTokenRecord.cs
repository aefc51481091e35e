// Stand-in sign-in server: a provisioned soft token waiting for activation.
namespace Pridavex.AuthServer;

public class SoftTokenRecord
{
    public string Serial { get; init; }
    public string Pin { get; init; }

    /// <summary>
    /// HOTP seed as 48 hex characters (24 bytes); the activation value carries this text.
    /// </summary>
    public string Seed { get; init; }

    public bool Activated { get; set; }
}

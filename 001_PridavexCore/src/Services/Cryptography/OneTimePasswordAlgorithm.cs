namespace Pridavex.Core.Services.Cryptography;

public enum OneTimePasswordAlgorithm
{
    /// <summary>
    /// The Sha1 hash algorithm.
    /// </summary>
    Sha1,
    /// <summary>
    /// The Sha256 hash algorithm.
    /// </summary>
    Sha256,
    /// <summary>
    /// The Sha512 hash algorithm.
    /// </summary>
    Sha512
}

namespace Pridavex.Core.Services.Cryptography;

/// <summary>
/// Represents the Compression Algorithm.
/// </summary>
/// <remarks>Currently only "DEF" is specified in the documentation, see https://datatracker.ietf.org/doc/html/rfc7516#section-4.1.3 </remarks>
public enum JweCompression
{
    /// <summary>
    /// DEFLATE
    /// </summary>
    DEF
}

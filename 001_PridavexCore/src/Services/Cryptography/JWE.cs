using Pridavex.Core.Interfaces.Cryptography;

namespace Pridavex.Core.Services.Cryptography;

/// <summary>
/// Compact JWS and JWE through jose-jwt. Keys are RSAKeyBase instances whose Raw is an RSA; the own
/// algorithm enums map to the jose-jwt ones by member name.
/// </summary>
public static class JWE
{
    /// <summary>
    /// Decrypts a JWE or verifies a JWS and returns its payload.
    /// </summary>
    public static string Decode(string token, object key)
        => Jose.JWT.Decode(token, RawKey(key));

    /// <summary>
    /// Signs the payload as a compact JWS.
    /// </summary>
    public static string Encode(string payload, object key, JwsAlgorithm algorithm)
        => Jose.JWT.Encode(payload, RawKey(key), Map<Jose.JwsAlgorithm>(algorithm));

    /// <summary>
    /// Encrypts the payload as a compact JWE, compressed first when a compression is given.
    /// </summary>
    public static string Encode(string payload, object key, JweAlgorithm alg, JweEncryption enc, JweCompression? compression = null)
        => Jose.JWT.Encode(
            payload,
            RawKey(key),
            Map<Jose.JweAlgorithm>(alg),
            Map<Jose.JweEncryption>(enc),
            compression.HasValue ? Map<Jose.JweCompression>(compression.Value) : null);

    private static object RawKey(object key) => ((RSAKeyBase)key).Raw;

    private static T Map<T>(Enum value) where T : struct, Enum
        => Enum.Parse<T>(value.ToString());
}

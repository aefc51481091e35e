namespace Pridavex.Core.Services.Cryptography;

/// <summary>
/// See https://tools.ietf.org/html/draft-ietf-jose-json-web-algorithms-18 for more information.
/// </summary>
public enum JweAlgorithm
{
    /// <summary>
    /// RSAES-PKCS1-v1_5
    /// </summary>
    RSA1_5,

    /// <summary>
    /// RSAES OAEP
    /// </summary>
    RSA_OAEP,

    /// <summary>
    /// RSAES OAEP with SHA 256
    /// </summary>
    RSA_OAEP_256,

    /// <summary>
    /// Direct encryption with a shared key.
    /// </summary>
    DIR,

    /// <summary>
    /// AES Key Wrap using 128 bit key 
    /// </summary>
    A128KW,

    /// <summary>
    /// AES Key Wrap using 192 bit key 
    /// </summary>
    A192KW,

    /// <summary>
    /// AES Key Wrap using 256 bit key 
    /// </summary>
    A256KW,

    /// <summary>
    /// Elliptic Curve Diffie-Hellman key agreement using
    /// the concatenation key derivation function NIST SP800-56A.
    /// </summary>
    ECDH_ES,

    /// <summary>
    /// ECDH-ES using the concatenation key derivation function NIST SP800-56A
    /// around AES Key Wrap with 128 bit key.
    /// </summary>
    ECDH_ES_A128KW,

    /// <summary>
    /// ECDH-ES using the concatenation key derivation function NIST SP800-56A
    /// around AES Key Wrap with 192 bit key.
    /// </summary>
    ECDH_ES_A192KW,

    /// <summary>
    /// ECDH-ES using the concatenation key derivation function NIST SP800-56A
    /// around AES Key Wrap with 256 bit key.
    /// </summary>
    ECDH_ES_A256KW,

    /// <summary>
    /// PBES2 with SHA-256 and "A128KW" wrapping
    /// </summary>
    PBES2_HS256_A128KW,

    /// <summary>
    /// PBES2 with SHA-384 and "A192KW" wrapping
    /// </summary>
    PBES2_HS384_A192KW,

    /// <summary>
    /// PBES2 with SHA-512 and "A256KW" wrapping
    /// </summary>
    PBES2_HS512_A256KW,

    /// <summary>
    /// Key wrapping with AES GCM using 128 bit key
    /// </summary>
    A128GCMKW,

    /// <summary>
    /// Key wrapping with AES GCM using 192 bit key
    /// </summary>
    A192GCMKW,

    /// <summary>
    /// Key wrapping with AES GCM using 256 bit key
    /// </summary>
    A256GCMKW
}

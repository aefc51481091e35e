namespace Pridavex.Core.Services.Cryptography;

// https://tools.ietf.org/html/draft-ietf-jose-json-web-algorithms-18
public enum JweEncryption
{
    /// <summary>
    /// AES_128_CBC_HMAC_SHA_256 authenticated encryption algorithm,
    /// as defined in RFC 7518 Section 5.2.3
    /// </summary>
    A128CBC_HS256,
    A192CBC_HS384,
    A256CBC_HS512,
    A128GCM,
    A192GCM,
    A256GCM
}

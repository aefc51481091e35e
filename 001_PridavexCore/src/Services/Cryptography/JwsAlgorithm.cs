/*
 * JWS signature algorithms: HMAC, RSA, RSA-PSS and ECDSA with SHA-2, plus none.
 */
namespace Pridavex.Core.Services.Cryptography;

public enum JwsAlgorithm
{
    none,
    HS256,
    HS384,
    HS512,
    RS256,
    RS384,
    RS512,
    PS256,
    PS384,
    PS512,
    ES256,
    ES384,
    ES512
}

// Stand-in sign-in server: the JWS/JWE work on request details and answers, and the shared key string format.
using System.Security.Cryptography;
using System.Text;
using Jose;
using Newtonsoft.Json;

namespace Pridavex.AuthServer;

/// <summary>
/// Public key string = Base64 of the SubjectPublicKeyInfo DER; private key string = Base64 of the
/// PKCS#8 DER.
/// </summary>
public static class PayloadCrypto
{
    public static string ToPublicKeyString(RSA key) => Convert.ToBase64String(key.ExportSubjectPublicKeyInfo());

    public static RSA FromPublicKeyString(string publicKey)
    {
        var rsa = RSA.Create();
        rsa.ImportSubjectPublicKeyInfo(Convert.FromBase64String(publicKey), out _);
        return rsa;
    }

    public static RSA FromPrivateKeyString(string privateKey)
    {
        var rsa = RSA.Create();
        rsa.ImportPkcs8PrivateKey(Convert.FromBase64String(privateKey), out _);
        return rsa;
    }

    /// <summary>
    /// Signs the info JSON (RS256, server key), wraps the JWS as base64url inside a JSON string,
    /// and encrypts that to the device key (RSA-OAEP, A256GCM, DEF).
    /// </summary>
    public static string SealRequestDetails(string infoJson, RSA serverKey, string devicePublicKey)
    {
        var jws = JWT.Encode(infoJson, serverKey, JwsAlgorithm.RS256);
        var wrapped = JsonConvert.SerializeObject(ToBase64Url(Encoding.UTF8.GetBytes(jws)));
        using var deviceKey = FromPublicKeyString(devicePublicKey);
        return JWT.Encode(wrapped, deviceKey, JweAlgorithm.RSA_OAEP, JweEncryption.A256GCM, JweCompression.DEF);
    }

    /// <summary>
    /// Decrypts an answer with the server key and checks the inner JWS with the device key;
    /// returns the signed JSON. Throws when either step fails.
    /// </summary>
    public static string OpenAnswer(string compactJwe, RSA serverKey, string devicePublicKey)
    {
        var jws = JWT.Decode(compactJwe, serverKey);
        using var deviceKey = FromPublicKeyString(devicePublicKey);
        return JWT.Decode(jws, deviceKey);
    }

    public static string ToBase64Url(byte[] input)
        => Convert.ToBase64String(input).TrimEnd('=').Replace('+', '-').Replace('/', '_');
}

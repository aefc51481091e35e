using System.Security.Cryptography;
using Pridavex.Core.Interfaces.Cryptography;

namespace Pridavex.Core.Services.Cryptography;

/// <summary>
/// Creates RSA keys from their stored strings or anew, and random identifiers.
/// </summary>
public class CryptographyService : ICryptographyService
{
    private const string IdentifierCharacters = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";

    /// <summary>
    /// A random string of letters and digits with the given length.
    /// </summary>
    public string GenerateRandomIdentifier(int length)
        => RandomNumberGenerator.GetString(IdentifierCharacters, length);

    /// <summary>
    /// Reads a private key from standard Base64 of its PKCS#8 DER.
    /// </summary>
    public RSAKeyBase CreatePrivateKeyInstance(string privateKey)
    {
        var rsa = RSA.Create();
        rsa.ImportPkcs8PrivateKey(Convert.FromBase64String(privateKey), out _);
        return new RSAKey(rsa, hasPrivateKey: true);
    }

    /// <summary>
    /// Reads a public key from standard Base64 of its X.509 SubjectPublicKeyInfo DER.
    /// </summary>
    public RSAKeyBase CreatePublicKeyInstance(string publicKey)
    {
        var rsa = RSA.Create();
        rsa.ImportSubjectPublicKeyInfo(Convert.FromBase64String(publicKey), out _);
        return new RSAKey(rsa, hasPrivateKey: false);
    }

    /// <summary>
    /// A new key pair with the given size in bits.
    /// </summary>
    public RSAKeyBase GenerateKey(int keySize)
        => new RSAKey(RSA.Create(keySize), hasPrivateKey: true);
}

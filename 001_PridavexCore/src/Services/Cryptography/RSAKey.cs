using System.Security.Cryptography;
using Pridavex.Core.Interfaces.Cryptography;

namespace Pridavex.Core.Services.Cryptography;

/// <summary>
/// An RSA key over System.Security.Cryptography.RSA. Exported strings are standard Base64 of the
/// X.509 SubjectPublicKeyInfo DER (public) and of the PKCS#8 DER (private).
/// </summary>
public class RSAKey : RSAKeyBase
{
    private readonly RSA rsa;
    private readonly bool hasPrivateKey;

    /// <summary>
    /// Takes ownership of the RSA instance, which is disposed with this key.
    /// </summary>
    public RSAKey(RSA rsa, bool hasPrivateKey)
    {
        this.rsa = rsa;
        this.hasPrivateKey = hasPrivateKey;
    }

    /// <summary>
    /// The wrapped System.Security.Cryptography.RSA.
    /// </summary>
    public override object Raw => rsa;

    /// <summary>
    /// OAEP with SHA-1 when withOaepPadding is true, otherwise PKCS#1 v1.5.
    /// </summary>
    public override byte[] Encrypt(byte[] data, bool withOaepPadding)
        => rsa.Encrypt(data, GetPadding(withOaepPadding));

    /// <summary>
    /// OAEP with SHA-1 when withOaepPadding is true, otherwise PKCS#1 v1.5.
    /// </summary>
    public override byte[] Decrypt(byte[] data, bool withOaepPadding)
        => rsa.Decrypt(data, GetPadding(withOaepPadding));

    /// <summary>
    /// Sets the public key string, and the private one when this key holds it.
    /// </summary>
    protected override void Export()
    {
        SetPublicKey(Convert.ToBase64String(rsa.ExportSubjectPublicKeyInfo()));

        if (hasPrivateKey)
        {
            SetPrivateKey(Convert.ToBase64String(rsa.ExportPkcs8PrivateKey()));
        }
    }

    protected override void DisposeInternal(bool disposing)
    {
        if (disposing)
        {
            rsa.Dispose();
        }
    }

    private static RSAEncryptionPadding GetPadding(bool withOaepPadding)
        => withOaepPadding ? RSAEncryptionPadding.OaepSHA1 : RSAEncryptionPadding.Pkcs1;
}

namespace Pridavex.Core.Services.Cryptography;

public interface IJwsAlgorithm
{
    /// <param name="data">The data to sign.</param>
    /// <param name="key">The key, of type <see cref="Byte[]"/>, <see cref="RSAKeyBase"/>.</param>
    /// <returns>The resulting signature.</returns>
    byte[] Sign(byte[] data, object key);

    bool Verify(byte[] data, byte[] signature, object key);
}

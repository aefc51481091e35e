namespace Pridavex.Core.Services.Cryptography;

/// <summary>
/// Offers the interface of a key managment provider.
/// </summary>
public interface IKeyManagement
{
    /// <summary>
    /// Generates a new cek and uses the specified wrapping key to either wrap or encrypt the cek.
    /// </summary>
    /// <param name="keySizeBits">The number of bits of the cek.</param>
    /// <param name="key">The wrapping key.</param>
    /// <param name="header">Additional header parameters.</param>
    /// <returns>Returns an array consisting of at least two elements: 0 -&gt; cek, 1 -&gt; wrapped key. Depending on the scheme, a third element might exist.</returns>
    byte[][] WrapNewKey(int keySizeBits, object key, IDictionary<string, object> header);

    /// <summary>
    /// Unwraps or decrypts a received cek with the given wrapping key.
    /// </summary>
    /// <param name="wrappedKey">Either the wrapped key or the initialization vector (iv) + wrapped key + tag.</param>
    /// <param name="key">The wrapping key.</param>
    /// <param name="keyBitLength">The bit length.</param>
    /// <param name="header">Additional header parameters.</param>
    /// <returns>The unwrapped or decrypted key, the cek.</returns>
    byte[] Unwrap(byte[] wrappedKey, object key, int keyBitLength, IDictionary<string, object> header);
}

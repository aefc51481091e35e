namespace Pridavex.Core.Services.Cryptography;

public interface IJweAlgorithm
{
    /// <summary>
    /// Encrypts a specific plaintext with a random
    /// generated AES key.
    /// </summary>
    /// <param name="plainText">The plain text to encrypt.</param>
    /// <param name="aad">The additional authentication data.</param>
    /// <param name="iv">The initialization vector, or nonce.</param>
    /// <returns>Returns an array consisting of three elements: 0 -&gt; cipher text, 1 -&gt; master key, 2 -&gt; authentication tag.</returns>
    byte[][] Encrypt(byte[] plainText, byte[] aad, byte[] iv);

    /// <summary>
    /// Decrypts a cipher text with initialization vector and authentication tag.
    /// </summary>
    /// <param name="cipherText">The plain text to encrypt.</param>
    /// <param name="aad">The additional authentication data.</param>
    /// <param name="key">The master key.</param>
    /// <param name="iv">The initialization vector, or nonce.</param>
    /// <param name="tag">Authentication tag.</param>
    byte[] Decrypt(byte[] cipherText, byte[] aad, byte[] key, byte[] iv, byte[] tag);

    int KeySize { get; }
}

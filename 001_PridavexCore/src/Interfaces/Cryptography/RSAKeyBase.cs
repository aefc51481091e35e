/*
 * Abstract RSA key whose subclasses supply the raw key, encryption, decryption and an Export step.
 * Export stores the text forms of the keys through SetPublicKey and SetPrivateKey. ToPublicKey and
 * ToPrivateKey run Export before each read, so they return whatever the latest Export stored.
 * Static helpers convert between bytes and base64url text, and disposal runs DisposeInternal at
 * most once.
 */
using System;
using System.Text;

namespace Pridavex.Core.Interfaces.Cryptography;


public abstract class RSAKeyBase : IAsymmetricKey, IDisposable
{
    public abstract object Raw { get; }

    public abstract byte[] Decrypt(byte[] data, bool withOaepPadding);
    public abstract byte[] Encrypt(byte[] data, bool withOaepPadding);

    protected abstract void Export();
    public string ToPublicKey()
    {
        Export();
        return publicKey;
    }


    public string ToPrivateKey()
    {
        Export();
        return privateKey;
    }

    /// <summary>
    /// Restores '=' padding up to a multiple of four and swaps '-' and '_' back to '+' and '/', so
    /// "AQ" becomes "AQ==" and decodes to the single byte 1.
    /// </summary>
    public static byte[] FromBase64Url(string input)
    {
        var padding = input.Length % 4 == 0 ? 0 : 4 - input.Length % 4;
        var builder = new StringBuilder(input, input.Length + padding);
        builder.Append(string.Empty.PadRight(padding, '='));

        builder.Replace('-', '+');
        builder.Replace('_', '/');

        return Convert.FromBase64String(builder.ToString());
    }

    /// <summary>
    /// Inverse of FromBase64Url: the byte 1 encodes as "AQ==", loses its padding and yields "AQ".
    /// </summary>
    public static string ToBase64Url(byte[] input)
    {
        var builder = new StringBuilder(Convert.ToBase64String(input).TrimEnd('='));
        builder.Replace('+', '-');
        builder.Replace('/', '_');

        return builder.ToString();
    }

    protected void SetPublicKey(string key)
    {
        this.publicKey = key;
    }

    protected void SetPrivateKey(string key)
    {
        this.privateKey = key;
    }

    private string privateKey;
    private string publicKey;

    #region IDisposable Support
    private bool disposedValue = false;

    protected virtual void DisposeInternal(bool disposing)
    {
    }

    /// <summary>
    /// disposedValue turns repeat calls into no-ops, so subclass cleanup in DisposeInternal runs
    /// once.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if (!disposedValue)
        {
            DisposeInternal(disposing);

            disposedValue = true;
        }
    }

    public void Dispose()
    {
        Dispose(true);
    }
    #endregion
}

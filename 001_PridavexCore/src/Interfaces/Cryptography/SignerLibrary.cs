/*
 * Process-wide, mutable map from string keys to signature formatter factories, shared by every
 * caller.
 */
namespace Pridavex.Core.Interfaces.Cryptography;

public static class SignerLibrary
{
    private static readonly Dictionary<string, ISignatureFormatterFactory> factories = new();

    public static Dictionary<string, ISignatureFormatterFactory> Factories
    {
        get
        {
            return factories;
        }
    }
}

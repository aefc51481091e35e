/*
 * Turns objects into JSON text and parses JSON into a given type.
 */
namespace Pridavex.Core.Services.Cryptography;

public interface IJsonMapper
{
    string Serialize(Object data);

    T Parse<T>(string json);
}

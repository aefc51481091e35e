namespace Pridavex.Core.Helpers;

using System.Text;
using System.Xml.Serialization;

/// <summary>
/// XML serialization of values to and from UTF-8 bytes, as kept in secure storage.
/// </summary>
public static class ObjectSerializerHelper
{
    /// <summary>
    /// Serializes the value as type T; for T = object a string is written as an anyType element.
    /// </summary>
    public static byte[] XmlSerializeToByte<T>(T value)
    {
        var serializer = new XmlSerializer(typeof(T));
        using var stream = new MemoryStream();
        using (var writer = new StreamWriter(stream, new UTF8Encoding(false)))
        {
            serializer.Serialize(writer, value);
        }

        return stream.ToArray();
    }

    public static T XmlDeserializeFromBytes<T>(byte[] data)
    {
        var serializer = new XmlSerializer(typeof(T));
        using var reader = new StreamReader(new MemoryStream(data), Encoding.UTF8);
        return (T)serializer.Deserialize(reader);
    }
}

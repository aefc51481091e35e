/*
 * Wraps the Newtonsoft JsonSerializer for reading JSON from strings or streams and writing objects
 * to strings, with optional TypeNameHandling. The string overloads turn the text into a UTF-8
 * MemoryStream and pass it to the stream overloads. The stream overloads dispose the stream they
 * are given. ToByteArray likewise copies its input and then disposes it.
 */
using Newtonsoft.Json;
using System.Text;

namespace Pridavex.Core.Infrastructure.Helpers
{
	public static class SerializeHelper
	{
		/// <exception cref="Newtonsoft.Json.JsonSerializationException" />
		public static T DeserializeObject<T>(string jObject, TypeNameHandling? typeHandling = null)
		{
			return DeserializeObject<T>(GenerateStreamFromString(jObject), typeHandling);
		}

		/// <exception cref="Newtonsoft.Json.JsonSerializationException" />
		public static T DeserializeObject<T>(Stream jObject, TypeNameHandling? typeHandling = null)
		{
			// The caller's stream is disposed here, so it cannot be used again after the call.
			using (jObject)
			{
				using (var reader = new StreamReader(jObject))
				{
					using (var jsonReader = new JsonTextReader(reader))
					{
						var ser = new JsonSerializer();

						// Only an explicit value changes the serializer; null keeps the default
						// TypeNameHandling.None.
						if (typeHandling != null)
						{
							ser.TypeNameHandling = (TypeNameHandling)typeHandling;
						}

						return ser.Deserialize<T>(jsonReader);
					}
				}
			}
		}

		/// <exception cref="Newtonsoft.Json.JsonSerializationException" />
		public static object DeserializeObject(string jObject, Type type, TypeNameHandling? typeHandling = null)
		{
			return DeserializeObject(GenerateStreamFromString(jObject), type, typeHandling);
		}

		/// <exception cref="Newtonsoft.Json.JsonSerializationException" />
		public static object DeserializeObject(Stream jObject, Type type, TypeNameHandling? typeHandling = null)
		{
			// Disposes the passed stream, just as the generic overload does.
			using (jObject)
			{
				using (var reader = new StreamReader(jObject))
				{
					using (var jsonReader = new JsonTextReader(reader))
					{
						var ser = new JsonSerializer();

						if (typeHandling != null)
						{
							// A null argument leaves the serializer's default type name handling
							// in place.
							ser.TypeNameHandling = (TypeNameHandling)typeHandling;
						}

						return ser.Deserialize(jsonReader, type);
					}
				}
			}
		}
		public static string SerializeObject(object obj, TypeNameHandling? typeHandling = null)
		{
			using (var stringWriter = new StringWriter())
			{
				var serializer = new JsonSerializer();

				if (typeHandling != null)
				{
					serializer.TypeNameHandling = (TypeNameHandling)typeHandling;
				}

				serializer.Serialize(stringWriter, obj);

				return stringWriter.GetStringBuilder().ToString();
			}
		}
		public static Stream GenerateStreamFromString(string s)
		{
			MemoryStream stream = new(Encoding.UTF8.GetBytes(s));
			// A new MemoryStream already starts at position 0; setting it again makes reads start
			// from the first byte.
			stream.Position = 0;

			return stream;
		}
		public static byte[] ToByteArray(Stream inputStream)
		{
			using (inputStream)
			{
				using (MemoryStream memoryStream = new())
				{
					// Copies from the current position to the end, so a partly read stream yields
					// only its remaining bytes.
					inputStream.CopyTo(memoryStream);
					memoryStream.Flush();

					return memoryStream.ToArray();
				}
			}
		}
	}
}

/*
 * String helpers: one strips all whitespace and treats null as empty, the other turns hex text
 * into bytes.
 */
using System.Globalization;
using System.Text.RegularExpressions;

namespace Pridavex.Core.Infrastructure.Extensions;

public static class StringExt
{
	public static string RemoveSpaces(this string? input)
	{
		var result = Regex.Replace(input ?? string.Empty, @"\s+", "");

		return result;
	}

	public static byte[] CastHexStringToByteArray(this string hexString)
	{
		if (string.IsNullOrEmpty(hexString))
		{
			return [];
		}

		// Two characters make one byte, and an odd trailing character is ignored; e.g. "abc" gives
		// the single byte 0xAB.
		var bytes = new byte[hexString.Length / 2];

		for (var i = 0; i < bytes.Length; i++)
		{
			var hex = hexString.Substring(i * 2, 2);

			bytes[i] = byte.Parse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
		}

		return bytes;
	}
}

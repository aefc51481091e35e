/*
 * Converts a Unix time in milliseconds, given as text, to a local DateTime; null, non-numeric or
 * out-of-range input returns false with a default value instead of throwing.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;

namespace Pridavex.Core.Infrastructure.Extensions;

public static class DateTimeEx
{
	public static DateTime UnixEpoch = new(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

	public static bool TryParseUnitxTimeToLocal(string secondsMilliseconds, [NotNullWhen(true)]out DateTime parsed)
	{
		try
		{
			parsed = UnixEpoch.AddMilliseconds(long.Parse(secondsMilliseconds, CultureInfo.InvariantCulture)).ToLocalTime();
			return true;
		}
		catch
		{
			parsed = default;
			return false;
		}
	}
}

/*
 * Requestor details deserialized from JSON. Setting the Timestamp value also fills DisplayDateTime
 * with a local, en-US formatted date. If the value is not a millisecond Unix time, DisplayDateTime
 * is empty text instead.
 */
using System.Diagnostics.CodeAnalysis;
using Pridavex.Core.Infrastructure.Extensions;
using Newtonsoft.Json;

namespace Pridavex.Core.ApiModels;

public class RequestorInfoModel
{
	/// <summary>
	/// Combines the hashes of the account, company, user and both location fields with XOR; a null
	/// field, or a null Location, adds zero.
	/// </summary>
	public override int GetHashCode()
	{
		unchecked
		{
			return (AccontHash != null ? AccontHash.GetHashCode() : 0) ^
				   (CompanyName != null ? CompanyName.GetHashCode() : 0) ^
				   (UserName != null ? UserName.GetHashCode() : 0) ^
				   (Location?.Ip != null ? Location.Ip.GetHashCode() : 0) ^
				   (Location?.FriendlyLocation != null ? Location.FriendlyLocation.GetHashCode() : 0);
		}
	}

	[JsonProperty("account")]
	public string? AccontHash { get; set; }

	[JsonProperty("CompanyName")]
	public string? CompanyName { get; set; }

	private string? unixTime;

	[JsonProperty("Username")]
	public string? UserName { get; set; }

	[JsonProperty("Location")]
	public LocationModel? Location { get; set; }
	public string? DisplayDateTime { get; set; }

	[JsonProperty("Timestamp")]
	public string? UnixTime
	{
		get => unixTime;
		set
		{
			unixTime = value;
			// DisplayDateTime is recomputed on every set, so it tracks the latest timestamp; e.g.
			// "0" in a UTC zone gives "12:00 AM - January 1, 1970".
			DisplayDateTime = GetDateTimeString(unixTime);
		}
	}

	[JsonProperty("AppIcon")]
	public string? IconUrl { get; set; }

	[SuppressMessage("ReSharper", "StringLiteralTypo")]
	private string GetDateTimeString(string? sec)
	{
		if (DateTimeEx.TryParseUnitxTimeToLocal(sec, out var parsed))
		{
			var formatter = parsed
				.ToString("h:mm tt - MMMM d, yyyy", new System.Globalization.CultureInfo("en-US"));

			return formatter;
		}
		else
		{
			return string.Empty;
		}
	}
}

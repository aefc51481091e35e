/*
 * IP address and readable place name of a requestor, as nested in RequestorInfoModel.
 */
namespace Pridavex.Core.ApiModels;

public class LocationModel
{
	public string? Ip { get; set; }

	public string? FriendlyLocation { get; set; }
}

/*
 * Holds an account hash together with its service key and GCM id.
 */
namespace Pridavex.Core.ApiModels;

public class GCMInfoModel
{
	public string? AccountHash { get; set; }
	public string? ServiceKey { get; set; }
	public string? GcmId { get; set; }
}

/*
 * Pairs an auth id with an optional expiry time.
 */
namespace Pridavex.Core.ApiModels;

public class PushRequestInfoModel
{
	public string? AuthId { get; set; }
	public DateTimeOffset? Expiry { get; set; }
}

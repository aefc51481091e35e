/*
 * Issuer kinds, with None as the default zero value.
 */
namespace Pridavex.Core.Infrastructure.Enums;

public enum Issuer
{
	None,
	AuthAnvilSoftToken,
	AuthAnvilOnDemand,
	Other
}
